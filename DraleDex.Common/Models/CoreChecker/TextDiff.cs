/*
 * One character-level diff chunk: its value, count, and nullable added and removed flags that stay
 * null when absent.
 */
using System.Text.Json.Serialization;

namespace DraleDex.Common.Models.CoreChecker;

public class TextDiff
{
    [JsonPropertyName("count")]
    public int Count { get; set; }

    [JsonPropertyName("removed")]
    public bool? Removed { get; set; }

    [JsonPropertyName("added")]
    public bool? Added { get; set; }

    [JsonPropertyName("value")]
    public string Value { get; set; } = null!;
}
