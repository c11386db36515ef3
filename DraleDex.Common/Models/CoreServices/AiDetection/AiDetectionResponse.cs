using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraleDex.Common.Models.CoreServices.AiDetection;

/// <summary>
/// Represents the response structure from the AI detection API endpoint.
/// ```json
/// {
///   "message": "Successful request",
///   "traceID": "bd61707c322a632c",
///   "code": "SUCCESS",
///   "data": {
///     "aiScore": 87.87,
///     "humanParaphrasedScore": 0.0,
///     "aiParaphrasedScore": 0.1,
///     "id": "DETECTION_ID_PLACEHOLDER",
///     "modelID": "MODEL_ID_PLACEHOLDER",
///     "modelVersion": "v2",
///     "explainer": {
///       "categories": [
///         "PATTERN_MATCH"
///       ],
/// ```
/// </summary>
public class AiDetectionResponse
{
    /// <summary>
    /// Gets or sets the message from the API.
    /// Will be "Access denied ..." if API key is invalid.
    /// </summary>
    [JsonProperty("message")]
    public string? Message { get; set; }

    /// <summary>
    /// Gets or sets the trace id of the request. Provide this when reporting issues.
    /// </summary>
    [JsonProperty("traceID")]
    public string? TraceId { get; set; }

    /// <summary>
    /// Gets or sets the response code - any code other than "SUCCESS" indicates an error response.
    /// </summary>
    [JsonProperty("code")]
    public string? Code { get; set; }

    /// <summary>
    /// Gets or sets the detection result data, only present when the request succeeded.
    /// </summary>
    [JsonProperty("data")]
    public AiDetectionData? Data { get; set; }

    /// <summary>
    /// Gets or sets the response status code.
    /// </summary>
    [JsonProperty("status")]
    public int Status { get; set; }

    /// <summary>
    /// Gets or sets the flags associated with the response. Currently unused by the API.
    /// </summary>
    [JsonProperty("flags")]
    public JToken? Flags { get; set; }
}
