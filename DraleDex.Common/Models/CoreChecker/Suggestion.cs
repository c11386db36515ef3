using Newtonsoft.Json;

namespace DraleDex.Common.Models.CoreChecker;

/// <summary>
/// Represents a paraphrasing suggestion with the transformed text and associated model identifier.
/// </summary>
public class Suggestion
{
    /// <summary>
    /// Gets the paraphrased text content.
    /// </summary>
    [JsonProperty("text")]
    public string Text { get; init; } = string.Empty;
    
    /// <summary>
    /// Gets the model identifier that generated this suggestion.
    /// </summary>
    [JsonProperty("modelId")]
    public string ModelId { get; init; } = string.Empty;
}
