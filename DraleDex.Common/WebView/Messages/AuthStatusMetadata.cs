/*
 * Auth status payload; Status must be set at creation, and Error is left out of the JSON when
 * null.
 */
using Newtonsoft.Json;

namespace DraleDex.Common.WebView.Messages;

public class AuthStatusMetadata
{
    [JsonProperty("status")]
    public required string Status { get; set; }

    [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
    public string Error { get; set; }
}
