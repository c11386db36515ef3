/*
 * Checks and records whether an account has accepted a privacy policy through an HTTP endpoint,
 * exposing both as blocking Boolean calls. The constructor builds one request URI from an escaped
 * email and token. The check sends a GET to that URI and reads an accepted flag from the JSON
 * body, while the sync POSTs an accepted flag to the same URI. Each async helper runs its request
 * on the thread pool and completes a TaskCompletionSource, and the public wrappers block on that
 * result. All instances share one static HttpClient.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using NLog;

namespace DraleDex.Main.Helpers
{
    internal class PrivacyPolicyUpdateApi
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly HttpClient _httpClient = new HttpClient();
        private readonly Uri _requestUri;

        public PrivacyPolicyUpdateApi(String email, String addonToken)
        {
            // Both values are escaped so that characters such as & or = cannot split into extra
            // query parameters; for example, "a&b" becomes "a%26b".
            _requestUri = new Uri("https://accounts.example/users/privacy-policy/2024-11-19?email=" + Uri.EscapeDataString(email) + "&addon_token=" + Uri.EscapeDataString(addonToken));
        }

        private Task<Boolean> CheckPrivacyPolicyAcceptanceFromApiAsync()
        {
            var tcs = new TaskCompletionSource<Boolean>();
            Boolean accepted = false;

            _ = Task.Run(async () =>
              {
                  try
                  {
                      var response = await _httpClient.GetAsync(_requestUri);

                      if (response.IsSuccessStatusCode)
                      {
                          var responseData = await response.Content.ReadFromJsonAsync<PrivacyPolicyResponse>();

                          // A non-success status, an empty body or a missing Data object all leave
                          // accepted as false.
                          accepted = responseData?.Data?.Accepted ?? false;
                      }
                  }
                  catch (Exception ex)
                  {
                      Logger.Error(ex, "Error CheckPrivacyPolicyAcceptanceAsync Error");
                      accepted = false;
                  }

                  // This is set after the try/catch, so the task completes on success and on a
                  // caught error and the blocked caller is released.
                  tcs.SetResult(accepted);
              });

            return tcs.Task;
        }

        public Boolean CheckPrivacyPolicyAcceptanceFromApi()
        {
            try
            {
                // This blocks the calling thread until the request finishes; any exception raised
                // here is logged and reported as false.
                return CheckPrivacyPolicyAcceptanceFromApiAsync().Result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error CheckPrivacyPolicyAcceptance Error");
                return false;
            }
        }

        private Task<Boolean> SyncPrivacyPolicyAcceptanceWithApiAsync()
        {
            var tcs = new TaskCompletionSource<Boolean>();
            Boolean syncCompleted = false;

            _ = Task.Run(async () =>
            {
                try
                {
                    var response = await _httpClient.PostAsJsonAsync(_requestUri, new { accepted = true });

                    if (response.IsSuccessStatusCode)
                    {
                        // Only a success status counts; a non-success response yields false
                        // without logging.
                        syncCompleted = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error SyncPrivacyPolicyAcceptanceAsync Error");
                    syncCompleted = false;
                }

                tcs.SetResult(syncCompleted);
            });

            return tcs.Task;
        }
        public Boolean SyncPrivacyPolicyAcceptanceWithApi()
        {
            try
            {
                return SyncPrivacyPolicyAcceptanceWithApiAsync().Result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error SyncPrivacyPolicyAcceptance Error");
                return false;
            }
        }
    }

    /// <summary>
    /// This is the JSON shape read by the check, and only Data.Accepted affects the result.
    /// </summary>
    public class PrivacyPolicyResponse
    {
        public String Status { get; set; }
        public PrivacyPolicyData Data { get; set; }
    }

    public class PrivacyPolicyData
    {
        public Boolean Accepted { get; set; }
    }
}
