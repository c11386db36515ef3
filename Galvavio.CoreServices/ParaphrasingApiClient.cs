/*
 * Posts one text to the paraphraser endpoint of the "CoreServices" client and returns every alternative the
 * reply holds for the chosen mode. It sends the same body and headers as ParaphrasingService, its older form,
 * but keeps all alternatives and honours the caller's cancellation token: a cancelled call throws
 * OperationCanceledException, while every other outcome comes back as a ParaphrasingApiResponse.
 */
using static DraleDex.Common.Constants;
using DraleDex.Common.Models.CoreServices.Paraphrasing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Galvavio.CoreServices;

public class ParaphrasingApiClient
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly HttpClient _httpClient;

    public ParaphrasingApiClient(IHttpClientFactory httpClientFactory)
    {
        _httpClient = httpClientFactory.CreateClient("CoreServices");
    }

    public async Task<ParaphrasingApiResponse> ParaphraseAsync(
        string text,
        string sourceLanguage,
        int modeId,
        string dialect,
        CancellationToken cancellationToken)
    {
        var requestData = new
        {
            autoflip = -1,
            autoflip_ai_reorder = false,
            autoflip_rephrase = false,
            sourceLanguage,
            paraphrasingMode = modeId,
            wordCount = -1,
            text,
            language_black_list = Array.Empty<string>(),
            num_beams = 4,
            auto_paraphrasing = true,
            isearch_v2 = false,
            dialect,
            requestType = "v2",
            chatgptMode = "v2",
            selectedMetonyms = "",
            selectedSynonyms = ""
        };
        var requestContent = JsonConvert.SerializeObject(requestData);

        return await CoreServicesRequest.PostAsync(_httpClient, Logger, $"paraphraser/single-paraphrase/{modeId}", "PARAPHRASER", requestContent,
            ("Paraphraser", "paraphrasing", "Paraphrase", "paraphraser"),
            resultString =>
            {
                var jsonResponse = JObject.Parse(resultString);
                // Reply keys are one-based while the mode id is zero-based ("paras_1" for mode 0).
                var modeKey = $"paras_{modeId + 1}";
                if (jsonResponse["data"] is not JArray { Count: > 0 } data || data.First[modeKey] is not JArray { Count: > 0 } paras)
                {
                    Logger.Error($"Invalid response structure: missing data or '{modeKey}' array. Response = {resultString}");
                    return ParaphrasingApiResponse.Failed(ApiResults.Fail, "Invalid response structure received from paraphraser API.");
                }

                var alternatives = paras
                    .Select(para => para["alt"]?.ToString())
                    .Where(alt => !string.IsNullOrEmpty(alt))
                    .ToList();
                if (alternatives.Count == 0)
                {
                    Logger.Error($"Paraphraser API returned no alternative. Response = {resultString}");
                    return ParaphrasingApiResponse.Failed(ApiResults.Fail, "Paraphraser API returned empty paraphrased text.");
                }

                var first = data.First;
                return ParaphrasingApiResponse.Succeeded(new ParaphrasedSentence
                {
                    OriginalSentence = first["sent"]?.ToString(),
                    ParaphrasedText = alternatives[0],
                    Alternatives = alternatives,
                    ModelId = first["modelID"]?.ToString() ?? first["MODEL_ID"]?.ToString()
                });
            },
            ParaphrasingApiResponse.Failed, cancellationToken);
    }
}
