/*
 * Outgoing event serialized as {"name","metadata"}; Metadata is typed object, so Json.NET writes
 * whichever payload instance it holds.
 */
using Newtonsoft.Json;

namespace DraleDex.Common.WebView.Messages;

public class AppEventMessage
{
    public AppEventMessage(string name, object metadata)
    {
        Name = name;
        Metadata = metadata;
    }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("metadata")]
    public object Metadata { get; set; }
}
