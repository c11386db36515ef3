/*
 * Sends text to a remote language-detection endpoint and returns the detected language together
 * with an ApiResults status and a message, catching its own exceptions and reporting them as a
 * status instead. The request is posted as JSON with a single Text property. A result counts as a
 * success only when the reply is a 2xx and its body carries a non-null Data.Language. A 408 reply
 * or a TaskCanceledException is reported as RequestTimeoutOccurred, and every other failure is
 * reported as ErrorOccurred with a null language.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using static DraleDex.Common.Constants;
using DraleDex.Common.Models.CoreServices.LanguageDetection;
using NLog;
using Newtonsoft.Json;

namespace Galvavio.CoreServices.Helpers
{
    public class LanguageDetectionService
    {
        private readonly HttpClient _httpClient;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public LanguageDetectionService(IHttpClientFactory httpClientFactory)
        {
            // The named "CoreServices" client is created once per service instance, so its base
            // address and handlers come from that named registration.
            _httpClient = httpClientFactory.CreateClient("CoreServices");
        }

        public async Task<(string? Language, ApiResults Status, string Message)> DetectLanguageAsync(string text)
        {
            var request = new { Text = text };
            
            try
            {
                var serializedRequest = JsonConvert.SerializeObject(request);
                // A relative path, so it is resolved against the named client's base address.
                using var httpReq = new HttpRequestMessage(HttpMethod.Post, "utils/detect-language");
                
                httpReq.Content = new StringContent(serializedRequest, Encoding.UTF8, "application/json");
                
                var response = await _httpClient.SendAsync(httpReq);
                
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var apiResponse = JsonConvert.DeserializeObject<DetectLanguageResponse>(responseContent);
                    
                    // The property pattern needs apiResponse, its Data and Data.Language all to be
                    // non-null, so a missing object at any level falls through to the
                    // invalid-structure branch, which logs the raw body.
                    if (apiResponse is { Data.Language: not null })
                    {
                        return (apiResponse.Data.Language, ApiResults.Ok, "Success");
                    }
                    
                    Logger.Error($"Invalid response structure received from language detection API. Request Message = {httpReq.ToString()} / Request JSON = {serializedRequest} / Response = {responseContent}");
                    return (null, ApiResults.ErrorOccurred, "Invalid response structure received from language detection API.");
                }
                
                // Only an explicit 408 from the server counts as a timeout here; every other
                // non-success code takes the generic error path below.
                if (response.StatusCode == System.Net.HttpStatusCode.RequestTimeout)
                {
                    Logger.Error($"Language detection API request timed out. Request Message = {httpReq.ToString()} / Request JSON = {serializedRequest}");
                    return (null, ApiResults.RequestTimeoutOccurred, "Language detection API request timed out.");
                }
                
                Logger.Error($"Language detection API returned error status code: {response.StatusCode}. Request Message = {httpReq.ToString()} / Request JSON = {serializedRequest}");
                return (null, ApiResults.ErrorOccurred, $"Language detection API returned error status code: {response.StatusCode}");
            }
            catch (TaskCanceledException e)
            {
                // HttpClient signals its own Timeout by throwing this exception, so it is reported
                // as a timeout rather than as a generic error.
                Logger.Error(e, "TaskCanceledException.");
                return (null, ApiResults.RequestTimeoutOccurred, "Language detection request timed out.");
            }
            catch (Exception e)
            {
                // Any other failure, such as a network error or a JSON body that cannot be parsed,
                // becomes ErrorOccurred.
                Logger.Error(e, "Error occurred while calling the language detection API.");
                return (null, ApiResults.ErrorOccurred, "Error occurred while calling the language detection API.");
            }
        }
    }
}
