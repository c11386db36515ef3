/*
 * Posts a text to the translator endpoint of the "CoreServices" client and returns the reply's data: each
 * source sentence with its translation, the model id and the languages. Like the other core services it
 * reports every outcome as a status (HTTP 408 and client time-outs as RequestTimeoutOccurred) instead of
 * throwing, except a cancellation through the caller's token, which throws OperationCanceledException.
 */
using static DraleDex.Common.Constants;
using DraleDex.Common.Models.CoreServices.Translation;
using Newtonsoft.Json;
using NLog;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Galvavio.CoreServices;

public class TranslationService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly HttpClient _httpClient;

    public TranslationService(IHttpClientFactory httpClientFactory)
    {
        _httpClient = httpClientFactory.CreateClient("CoreServices");
    }

    public async Task<(TranslateData? Data, ApiResults Result, string Message)> TranslateAsync(
        string text,
        string sourceLanguage,
        string targetLanguage,
        CancellationToken cancellationToken = default)
    {
        var requestContent = JsonConvert.SerializeObject(new { text, sourceLang = sourceLanguage, targetLang = targetLanguage });

        return await CoreServicesRequest.PostAsync<(TranslateData?, ApiResults, string)>(_httpClient, Logger, "translator/translate", "TRANSLATOR", requestContent,
            ("Translation", "translation", "Translation", "translation"),
            responseContent =>
            {
                var translateResponse = JsonConvert.DeserializeObject<TranslateResponse>(responseContent);
                if (translateResponse?.Data?.TranslatedSentences is not { Count: > 0 })
                {
                    Logger.Error($"Invalid response structure received from translation API. Response = {responseContent}");
                    return (null, ApiResults.ErrorOccurred, "Invalid response structure received from translation API.");
                }
                if (translateResponse.Data.TimedOut)
                {
                    return (null, ApiResults.RequestTimeoutOccurred, "Translation timed out on the server.");
                }

                return (translateResponse.Data, ApiResults.Ok, "Success");
            },
            (result, message) => (null, result, message), cancellationToken);
    }
}
