/*
 * Defines the JSON shape of an initial message payload with optional text, file attachments and
 * tools. Optional properties that are null are left out of the output, while Url must be set when
 * the object is created and is always written.
 */
using Newtonsoft.Json;

namespace DraleDex.ViewModels.Messages
{
    public class InitialPayloadMetadata
    {
        [JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)]
        public string? Text { get; set; }

        [JsonProperty("files", NullValueHandling = NullValueHandling.Ignore)]
        public List<FileAttachmentPayload>? Files { get; set; }

        [JsonProperty("tools", NullValueHandling = NullValueHandling.Ignore)]
        public ToolsPayload? Tools { get; set; }
    }

    public class FileAttachmentPayload
    {
        [JsonProperty("url")]
        public required string Url { get; set; }

        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string? Name { get; set; }

        [JsonProperty("mimeType", NullValueHandling = NullValueHandling.Ignore)]
        public string? MimeType { get; set; }
    }

    public class ToolsPayload
    {
    }
}
