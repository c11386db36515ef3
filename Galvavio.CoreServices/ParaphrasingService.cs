/*
 * Posts one sentence to a remote paraphraser endpoint and reduces the reply to a single rewritten
 * sentence plus a status. ParaphraseAsync builds a fixed JSON body around the caller's sentence,
 * language, mode and dialect. It sends the body through the HttpClient taken once in the
 * constructor, then walks the reply's data array to the mode-specific list of alternatives. Every
 * outcome, thrown exceptions included, comes back as a tuple rather than an exception, and each
 * failure is logged first.
 */
using static DraleDex.Common.Constants;
using DraleDex.Common.Models.CoreServices.Paraphrasing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Galvavio.CoreServices;

public class ParaphrasingService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly HttpClient _httpClient;

    public ParaphrasingService(IHttpClientFactory httpClientFactory)
    {
        // The request path is relative, so it resolves against this named client's BaseAddress;
        // without one, SendAsync throws InvalidOperationException, which the general catch turns
        // into Fail.
        _httpClient = httpClientFactory.CreateClient("CoreServices");
    }

    /// <summary>
    /// The modelName element always equals paraphrasedSentence.ModelId; on every non-success path
    /// both are null.
    /// </summary>
    public async Task<(ParaphrasedSentence? paraphrasedSentence, string? modelName, ApiResults result, string message)> ParaphraseAsync(
        string sentence,
        string sourceLang,
        int mode,
        string enDialect)
    {
        // Newtonsoft serializes the anonymous type's member names as JSON keys exactly as written,
        // so renaming a member changes the wire format.
        var requestData = new
        {
            autoflip = -1,
            autoflip_ai_reorder = false,
            autoflip_rephrase = false,
            sourceLanguage = sourceLang,
            paraphrasingMode = mode,
            wordCount = -1,
            text = sentence,
            language_black_list = Array.Empty<string>(),
            num_beams = 4,
            auto_paraphrasing = true,
            isearch_v2 = false,
            dialect = enDialect,
            requestType = "v2",
            chatgptMode = "v2",
            selectedMetonyms = "",
            selectedSynonyms = ""
        };

        var requestContent = JsonConvert.SerializeObject(requestData);
        // The mode is sent twice, in the URL path and as paraphrasingMode in the body.
        var responseRequestUrl = $"paraphraser/single-paraphrase/{mode}";

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, responseRequestUrl);
            request.Content = new StringContent(requestContent, Encoding.UTF8, "application/json");
            // Add required headers using the standard HttpRequestMessage
            request.Headers.Add("qb-product", "PARAPHRASER");
            request.Headers.Add("platform-type", "windows-app");

            // No cancellation token is passed, so only HttpClient.Timeout can abort the call,
            // which surfaces as the TaskCanceledException caught below.
            var response = await _httpClient.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                var resultString = await response.Content.ReadAsStringAsync();
                // JObject.Parse throws on non-JSON text or a top-level array, which ends in the
                // general catch as Fail.
                var jsonResponse = JObject.Parse(resultString);

                if (jsonResponse["data"] is JArray { Count: > 0 } data)
                {
                    var first = data.First;
                    // Reply keys are one-based while mode is zero-based; for example, mode 0 reads
                    // "paras_1" and mode 2 reads "paras_3".
                    var modeKey = $"paras_{mode + 1}";
                    if (first[modeKey] is JArray parasArray && parasArray.Count > 0)
                    {
                        var firstElement = parasArray.First;
                        var paraphrasedSentence = new ParaphrasedSentence
                        {
                            OriginalSentence = first["sent"]?.ToString(),
                            ParaphrasedText = firstElement["alt"]?.ToString()
                        };

                        // Even with a well-formed reply, a missing or empty "alt" on the first
                        // alternative counts as Fail, not Success.
                        if (string.IsNullOrEmpty(paraphrasedSentence.ParaphrasedText))
                        {
                            Logger.Error($"Paraphraser API returned an empty alternative. Request = {request} / Response = {resultString}");
                            return (null, null, ApiResults.Fail, "Paraphraser API returned empty paraphrased text.");
                        }

                        // Tries "modelID" first, then "MODEL_ID"; if neither key is present,
                        // ModelId is null but the result is still Success.
                        paraphrasedSentence.ModelId = first["modelID"]?.ToString() ?? first["MODEL_ID"]?.ToString();
                        return (paraphrasedSentence, paraphrasedSentence.ModelId, ApiResults.Success, "Success");
                    }
                    Logger.Error($"Invalid response structure: missing '{modeKey}' array. Request = {request} / Response = {resultString}");
                    return (null, null, ApiResults.Fail, $"Invalid response structure: missing '{modeKey}' array.");
                }
                else
                {
                    Logger.Error($"Invalid response structure: missing data array. Request = {request} / Request JSON = {requestContent} / Response = {resultString}");
                    return (null, null, ApiResults.Fail, "Invalid response structure received from paraphraser API.");
                }
            }
            else if (response.StatusCode == HttpStatusCode.RequestTimeout)
            {
                // Only an HTTP 408 from the server maps to Timeout; every other non-success status
                // becomes Fail.
                Logger.Error($"Paraphraser API request timed out. Request = {request} / Request JSON = {requestContent}");
                return (null, null, ApiResults.Timeout, "Paraphraser API request timed out.");
            }
            else
            {
                Logger.Error($"Paraphraser API returned error status code: {response.StatusCode}. Request = {request} / Request JSON = {requestContent}");
                return (null, null, ApiResults.Fail, $"Paraphraser API returned error status code: {response.StatusCode}");
            }
        }
        catch (TaskCanceledException ex)
        {
            // Client-side timeouts land here, so they report Timeout just like a server 408.
            Logger.Error(ex, "TaskCanceledException occurred during paraphrasing.");
            return (null, null, ApiResults.Timeout, "Paraphrase request timed out.");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error occurred while calling the paraphraser API.");
            return (null, null, ApiResults.Fail, "Error occurred while calling the paraphraser API.");
        }
    }
}
