namespace DraleDex.Common.Models.CoreServices.AiDetection;

/// <summary>
/// Represents the result of an AI detection request to the API.
/// 
/// Corresponds to the JSON structure:
/// <code>
/// {
///   "message": "Successful request",
///   "traceID": "deee71a8eecdede8",
///   "code": "SUCCESS",
///   "data": {
///     "aiScore": 49.2,
///     "humanParaphrasedScore": 0.3,
///     "aiParaphrasedScore": 0.6,
///     "id": "DETECTION_ID_PLACEHOLDER",
///     "modelID": "MODEL_ID_PLACEHOLDER",
///     "modelVersion": "v2",
///     "explainer": {
///       "categories": ["PATTERN_MATCH"],
///       "ai_phrases": [{"phrase": "important to ensure", "start_span": 865, "end_span": 867}]
///     }
///   },
///   "status": 200,
///   "flags": null
/// }
/// </code>
/// </summary>
/// <param name="Detection">The detection result containing the AI detection scores and chunk analysis.</param>
/// <param name="ModelId">The identifier of the AI detection model used for this request.</param>
/// <param name="Result">The result type of the API request.</param>
/// <param name="Message">A message describing the result of the API request, typically used for error messages.</param>
public sealed record AiDetectionServiceResult(AiDetectionResult Detection, string ModelId, Constants.ApiResults Result, string Message);
