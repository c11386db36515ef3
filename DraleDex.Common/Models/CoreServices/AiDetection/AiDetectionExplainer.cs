using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace DraleDex.Common.Models.CoreServices.AiDetection;

/// <summary>
/// Represents the explainability information for an AI detection result.
/// Maps to the JSON structure:
/// {
///   "categories": ["PATTERN_MATCH"],
///   "ai_phrases": [{"phrase": "comprehensive approach", "start_span": 124, "end_span": 148}]
/// }
/// </summary>
public class AiDetectionExplainer
{
    /// <summary>
    /// Gets or sets the categories indicating the types of patterns used to determine AI content.
    /// E.g. "PATTERN_MATCH" indicates that the AI content was identified by matching certain patterns.
    /// </summary>
    [JsonProperty("categories")]
    public List<string> Categories { get; set; } = new();

    /// <summary>
    /// Gets or sets the collection of phrases with their positions identified as AI-generated.
    /// </summary>
    [JsonProperty("ai_phrases")]
    public List<AiDetectionPhrase> AiPhrases { get; set; } = new();

    /// <summary>
    /// Gets or sets the additional JSON data for this explainer instance.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JToken>? AdditionalData { get; set; }
}
