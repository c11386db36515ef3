using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace DraleDex.CoreChecker.EnvironmentFunctionality
{
    /// <summary>
    /// Passes the server's spam check after a request was answered with HTTP 408, so that the one retry
    /// that follows carries the session cookie the check hands out (the "SpamCheck" client shares the
    /// cookie container with the clients it serves). A failed check is only logged: the retry goes ahead.
    /// </summary>
    public class SpamCheckService
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        // The named client is registered without a base address; this one is used unless a base address is set.
        private static readonly Uri DefaultBaseAddress = new("https://writing-api.example/api/");

        private readonly HttpClient _client;

        public SpamCheckService(IHttpClientFactory httpClientFactory)
        {
            _client = httpClientFactory.CreateClient("SpamCheck");
        }

        public async Task SpamCheck()
        {
            try
            {
                var response = await _client.PostAsync(new Uri(_client.BaseAddress ?? DefaultBaseAddress, "spam-check"), null);
                Logger.Debug($"Spam check answered {(int)response.StatusCode}");
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Spam check failed");
            }
        }
    }
}
