/*
 * Posts a text to the AI detection endpoint of the "CoreServices" client and returns the detection (scores
 * per text and per chunk) with the model id. Every outcome comes back as an AiDetectionServiceResult; on a
 * failure its Detection is null and Result says why (HTTP 408 and time-outs as RequestTimeoutOccurred).
 * A cancellation through the caller's token throws OperationCanceledException.
 */
using static DraleDex.Common.Constants;
using DraleDex.Common.Models.CoreServices.AiDetection;
using Newtonsoft.Json;
using NLog;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Galvavio.CoreServices;

public class AiDetectionService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly HttpClient _httpClient;

    public AiDetectionService(IHttpClientFactory httpClientFactory)
    {
        _httpClient = httpClientFactory.CreateClient("CoreServices");
    }

    public async Task<AiDetectionServiceResult> DetectAiAsync(string text, CancellationToken cancellationToken = default)
    {
        var requestContent = JsonConvert.SerializeObject(new { text });

        return await CoreServicesRequest.PostAsync(_httpClient, Logger, "ai-detector/detect", "AI_DETECTOR", requestContent,
            ("AI detection", "AI detection", "AI detection", "AI detection"),
            responseContent =>
            {
                var detectionResponse = JsonConvert.DeserializeObject<AiDetectionResponse>(responseContent);
                if (detectionResponse?.Data is { TimedOut: true })
                {
                    return Failed(ApiResults.RequestTimeoutOccurred, "AI detection timed out on the server.");
                }
                if (detectionResponse?.Data?.Value is not { } detection)
                {
                    Logger.Error($"Invalid response structure received from AI detection API. Response = {responseContent}");
                    return Failed(ApiResults.ErrorOccurred, detectionResponse?.Message ?? "Invalid response structure received from AI detection API.");
                }

                return new AiDetectionServiceResult(detection, detection.ModelId ?? string.Empty, ApiResults.Ok, "Success");
            },
            Failed, cancellationToken);
    }

    private static AiDetectionServiceResult Failed(ApiResults result, string message) =>
        new(null!, string.Empty, result, message);
}
