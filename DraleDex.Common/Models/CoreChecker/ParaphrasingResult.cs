using Newtonsoft.Json;
using System.Collections.Generic;

namespace DraleDex.Common.Models.CoreChecker;

/// <summary>
/// Represents the result of a paraphrasing operation.
/// </summary>
public class ParaphrasingResult
{
    /// <summary>
    /// Gets the list of paraphrased suggestions.
    /// </summary>
    [JsonProperty("suggestions")]
    public List<Suggestion> Suggestions { get; init; } = new();
    
    /// <summary>
    /// Gets the trace ID for tracking this request.
    /// </summary>
    [JsonProperty("traceId")]
    public string TraceId { get; init; } = string.Empty;
}
