/*
 * Maps a JavaScript error's name, message and stack from JSON; each starts empty but may be set to
 * null.
 */
using Newtonsoft.Json;

namespace DraleDex.Common.Models.CoreChecker.Exception;

public class JsError
{
    [JsonProperty("name")]
    public string? Name { get; init; } = string.Empty;

    [JsonProperty("message")]
    public string? Message { get; init; } = string.Empty;

    [JsonProperty("stack")]
    public string? Stack { get; init; } = string.Empty;
}
