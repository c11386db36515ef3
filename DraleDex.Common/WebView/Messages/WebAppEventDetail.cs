/*
 * Incoming event shape: Detail holds a mandatory name plus untyped JObject metadata, and the
 * envelope pairs it with an event string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraleDex.Common.WebView.Messages;

public class WebAppEventDetail
{
    /// <summary>
    /// Required.Always makes Json.NET throw when "name" is missing or null.
    /// </summary>
    [JsonProperty("name", Required = Required.Always)]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("metadata")]
    public JObject Metadata { get; set; }
}

public class WebAppEventEnvelope
{
    [JsonProperty("event")]
    public string Event { get; set; } = string.Empty;

    [JsonProperty("detail")]
    public WebAppEventDetail Detail { get; set; }
}
