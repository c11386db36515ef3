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
using System.Net;
using System.Net.Http;
using System.Text;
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

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, "translator/translate");
            request.Content = new StringContent(requestContent, Encoding.UTF8, "application/json");
            request.Headers.Add("qb-product", "TRANSLATOR");
            request.Headers.Add("platform-type", "windows-app");

            var response = await _httpClient.SendAsync(request, cancellationToken);

            if (response.StatusCode == HttpStatusCode.RequestTimeout)
            {
                Logger.Error($"Translation API request timed out. Request JSON = {requestContent}");
                return (null, ApiResults.RequestTimeoutOccurred, "Translation API request timed out.");
            }
            if (!response.IsSuccessStatusCode)
            {
                Logger.Error($"Translation API returned error status code: {response.StatusCode}. Request JSON = {requestContent}");
                return (null, ApiResults.ErrorOccurred, $"Translation API returned error status code: {response.StatusCode}");
            }

            var responseContent = await response.Content.ReadAsStringAsync(cancellationToken);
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
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (TaskCanceledException ex)
        {
            Logger.Error(ex, "TaskCanceledException occurred during translation.");
            return (null, ApiResults.RequestTimeoutOccurred, "Translation request timed out.");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error occurred while calling the translation API.");
            return (null, ApiResults.ErrorOccurred, "Error occurred while calling the translation API.");
        }
    }
}
