/*
 * Splits a suggestion into the unchanged text before it, the changed part and the unchanged text
 * after it, tagged with a type.
 */
namespace DraleDex.Common.Models.ErrorCard;

/// <summary>
/// Represents a suggestion image to display in the prompt card.
/// </summary>
public class SuggestionDisplay
{
    public SuggestionType Type { get; set; }
    public string CommonPrefix { get; set; } = string.Empty;
    public string Change { get; set; } = string.Empty;
    public string CommonSuffix { get; set; } = string.Empty;
}
