/*
 * Holds one phrase-level change between a source text and a target text, each with start and end
 * offsets, plus whether the change is optional.
 */
using System.Text.Json.Serialization;

namespace DraleDex.Common.Models.CoreChecker;

public class PhraseDiff
{
    /// <summary>
    /// Keys use System.Text.Json attributes, and each is the camelCase form of its property name.
    /// </summary>
    [JsonPropertyName("sourceText")]
    public string SourceText { get; set; } = null!;

    [JsonPropertyName("sourceStart")]
    public int SourceStart { get; set; }

    [JsonPropertyName("sourceEnd")]
    public int SourceEnd { get; set; }

    [JsonPropertyName("targetText")]
    public string TargetText { get; set; } = null!;

    [JsonPropertyName("targetStart")]
    public int TargetStart { get; set; }

    [JsonPropertyName("targetEnd")]
    public int TargetEnd { get; set; }

    [JsonPropertyName("isOptional")]
    public bool IsOptional { get; set; }
}
