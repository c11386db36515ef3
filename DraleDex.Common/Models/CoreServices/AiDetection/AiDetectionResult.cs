using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace DraleDex.Common.Models.CoreServices.AiDetection;

public class AiDetectionResult
{
    /// <summary>
    /// Gets or sets the AI detection score as a percentage value (0-100)
    /// representing how AI-like the text is.
    /// The higher the score, the more the text is considered AI content; the lower the score, the more human-like the text is considered.
    /// </summary>
    [JsonProperty("aiScore")]
    public double AiScore { get; set; }

    /// <summary>
    /// Gets or sets the human paraphrased score as a percentage value (0-100)
    /// representing how well the text was detected as human-paraphrased.
    /// </summary>
    [JsonProperty("humanParaphrasedScore")]
    public double HumanParaphrasedScore { get; set; }

    /// <summary>
    /// Gets or sets the AI paraphrased score as a percentage value (0-100)
    /// representing how well the text was detected as AI-paraphrased.
    /// </summary>
    [JsonProperty("aiParaphrasedScore")]
    public double AiParaphrasedScore { get; set; }

    /// <summary>
    /// Gets or sets the detection ID of the request.
    /// </summary>
    [JsonProperty("id")]
    public string? Id { get; set; }

    /// <summary>
    /// Gets or sets the ID of the model used for detection.
    /// </summary>
    [JsonProperty("modelID")]
    public string? ModelId { get; set; }

    /// <summary>
    /// Gets or sets the version of the model used for detection.
    /// </summary>
    [JsonProperty("modelVersion")]
    public string? ModelVersion { get; set; }

    /// <summary>
    /// Gets or sets the additional JSON data for this result instance.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, JToken>? AdditionalData { get; set; }

    /// <summary>
    /// Gets or sets the collection of chunks containing AI detection results for the input text.
    /// </summary>
    [JsonProperty("chunks")]
    public List<AiDetectionChunk> Chunks { get; set; } = new();
}
