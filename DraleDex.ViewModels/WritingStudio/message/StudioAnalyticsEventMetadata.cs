using Newtonsoft.Json;
using System.Collections.Generic;

namespace DraleDex.ViewModels.WritingStudio.message
{
    /// <summary>
    /// Analytics event params posted by the web editor.
    /// type identifies the analytics backend;
    /// eventProperties is the event payload forwarded to the tracker.
    /// </summary>
    public class StudioAnalyticsEventMetadata
    {
        [JsonProperty("analyticsEvent")]
        public bool AnalyticsEvent { get; set; }
        [JsonProperty("fromWebApp")]
        public bool FromWebApp { get; set; }

        public bool IsValid => AnalyticsEvent && !string.IsNullOrEmpty(Type);

        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;

        [JsonProperty("eventProperties")]
        public Dictionary<string, object> EventProperties { get; set; } = new();
    }
}
