using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace DraleDex.Common.Models.CoreServices.AiDetection;

/// <summary>
/// Represents a phrase identified as AI-generated with its span positions.
/// </summary>
public class AiDetectionPhrase
{
    /// <summary>
    /// Gets or sets the phrase that was identified as AI-generated.
    /// </summary>
    [JsonProperty("phrase")]
    public string Phrase { get; set; } = null!;

    /// <summary>
    /// Gets or sets the start position (in words) of the span where this phrase was found.
    /// </summary>
    /// <example>
    /// If there are 4 words before the span that was checked, then start_span is 4.
    /// </example>
    [JsonProperty("start_span")]
    public int StartSpan { get; set; }

    /// <summary>
    /// Gets or sets the end position (in words) of the span where this phrase was found.
    /// </summary>
    /// <example>
    /// If the checked span has 4 words, then end_span is 8.
    /// </example>
    [JsonProperty("end_span")]
    public int EndSpan { get; set; }

    /// <summary>
    /// Gets or sets the additional JSON data for this phrase instance.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JToken>? AdditionalData { get; set; }
}
