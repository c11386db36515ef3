/*
 * One suggested replacement value for a core checker error, read from JSON.
 */
using Newtonsoft.Json;

namespace DraleDex.Common.Models.CoreChecker;

public class Fix
{
    [JsonProperty("value")]
    public string Value { get; set; } = null!;
}
