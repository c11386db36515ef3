/*
 * Deserialized analytics metadata with camelCase JSON keys; nullable Premium and Authenticated
 * keep a missing key apart from an explicit false.
 */
using Newtonsoft.Json;

namespace DraleDex.Common.WebView.Messages;

public class AnalyticsEventMetadata
{
    [JsonProperty("analyticsEvent")]
    public bool AnalyticsEvent { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; } = string.Empty;

    [JsonProperty("fromWebApp")]
    public bool FromWebApp { get; set; }

    [JsonProperty("theme")]
    public string Theme { get; set; }

    [JsonProperty("premium")]
    public bool? Premium { get; set; }

    [JsonProperty("authenticated")]
    public bool? Authenticated { get; set; }

    [JsonProperty("appMode")]
    public string AppMode { get; set; }

    [JsonProperty("fullUrl")]
    public string FullUrl { get; set; }

    [JsonProperty("product")]
    public string Product { get; set; }

    [JsonProperty("page")]
    public string Page { get; set; }

    /// <summary>
    /// Requires both the analyticsEvent flag and a non-empty type, e.g. {"analyticsEvent":true}
    /// alone is invalid because Type keeps its empty default.
    /// </summary>
    public bool IsValid => AnalyticsEvent && !string.IsNullOrEmpty(Type);
}
