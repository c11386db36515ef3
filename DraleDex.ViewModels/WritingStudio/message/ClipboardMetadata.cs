/*
 * Carries the clipboard reply sent back to the web editor; the JsonProperty attributes fix its
 * JSON names as key, clipboardData and clipboardHtml for Newtonsoft serialization.
 */
using Newtonsoft.Json;

namespace DraleDex.ViewModels.WritingStudio.message
{
    public class ClipboardMetadata
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("clipboardData")]
        public string ClipboardData { get; set; }

        [JsonProperty("clipboardHtml")]
        public string ClipboardHtml { get; set; }

        public ClipboardMetadata(string key, string clipboardData, string clipboardHtml)
        {
            Key = key;
            ClipboardData = clipboardData;
            ClipboardHtml = clipboardHtml;
        }
    }
}
