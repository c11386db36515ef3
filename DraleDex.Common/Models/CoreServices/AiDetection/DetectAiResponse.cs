/*
 * Maps the AI-text detection reply. The data carries a timed-out flag and wraps a result, and each
 * chunk gives a span of the text with its type, AI, human and paraphrase scores and an optional
 * explainer.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraleDex.Common.Models.CoreServices.AiDetection;

public class AiDetectionData
{
    [JsonProperty("timedOut")]
    public bool TimedOut { get; set; }

    [JsonProperty("value")]
    public AiDetectionResult? Value { get; set; }
}

public class AiDetectionChunk
{
    [JsonProperty("text")]
    public string? Text { get; set; }

    [JsonProperty("startSpan")]
    public int StartSpan { get; set; }

    [JsonProperty("endSpan")]
    public int EndSpan { get; set; }

    [JsonProperty("type")]
    public string? Type { get; set; }

    [JsonProperty("aiScore")]
    public double AiScore { get; set; }

    /// <summary>
    /// Only this score is nullable, so a missing humanScore stays null while the other missing
    /// scores read as 0.
    /// </summary>
    [JsonProperty("humanScore")]
    public double? HumanScore { get; set; }

    [JsonProperty("humanParaphrasedScore")]
    public double HumanParaphrasedScore { get; set; }

    [JsonProperty("aiParaphrasedScore")]
    public double AiParaphrasedScore { get; set; }

    [JsonProperty("explainer")]
    public AiDetectionExplainer? Explainer { get; set; }

    /// <summary>
    /// Collects any JSON fields not mapped above by name instead of dropping them.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JToken>? AdditionalData { get; set; }
}
