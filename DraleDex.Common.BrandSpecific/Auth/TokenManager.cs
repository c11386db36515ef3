using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using DraleDex.Common.Models;
using Galvavio.Auth.Exception;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace Galvavio.Auth
{
    /// <summary>
    /// Talks to the account service through the named client "TokenManager". A sign-in or refresh the service
    /// refuses, or whose reply can't be read, throws RetrieveTokenException so the caller ends the session;
    /// time-outs (TaskCanceledException) and network errors pass through unchanged, since they say nothing
    /// about the session.
    /// </summary>
    public class TokenManager : ITokenManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        // The named client is registered without a base address; this one is used unless a base address is set.
        private static readonly Uri DefaultBaseAddress = new("https://accounts.writing-assistant.example/");

        private readonly HttpClient _httpClient;

        public TokenManager(IHttpClientFactory httpClientFactory)
        {
            _httpClient = httpClientFactory.CreateClient("TokenManager");
        }

        public async Task<LoginUser> SignInWithCustomTokenAsync(string customToken)
        {
            Logger.Debug("Signing in with custom token");
            return await RequestTokensAsync("auth/sign-in-with-custom-token", new { token = customToken });
        }

        public async Task<LoginUser> RefreshIdTokenAsync(string refreshToken)
        {
            Logger.Debug("Refreshing ID token");
            return await RequestTokensAsync("auth/refresh-token", new { refreshToken });
        }

        public async Task<bool> GetIsPremium(string userName, string idToken)
        {
            var reply = await GetAuthorizedAsync($"users/premium?email={Uri.EscapeDataString(userName)}", idToken);
            return reply["isPremium"]?.Value<bool>() ?? false;
        }

        public async Task<bool> GetIsPrivacyBannerAccepted(string userName, string idToken)
        {
            var reply = await GetAuthorizedAsync($"users/privacy-banner?email={Uri.EscapeDataString(userName)}", idToken);
            return reply["accepted"]?.Value<bool>() ?? false;
        }

        public async Task HandleLogoutAsync(string idToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, Endpoint("auth/logout"));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", idToken);
            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            Logger.Debug("Logged out from the account service");
        }

        private Uri Endpoint(string path) => new(_httpClient.BaseAddress ?? DefaultBaseAddress, path);

        private async Task<LoginUser> RequestTokensAsync(string path, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(Endpoint(path), content);
            var responseText = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new RetrieveTokenException($"Account service refused {path}: {(int)response.StatusCode} {responseText}");
            }

            try
            {
                var reply = JObject.Parse(responseText);
                var idToken = reply["idToken"]?.ToString();
                if (string.IsNullOrEmpty(idToken))
                {
                    throw new RetrieveTokenException($"Account service gave no ID token for {path}");
                }
                return new LoginUser
                {
                    UserId = reply["userId"]?.ToString() ?? "",
                    UserName = reply["email"]?.ToString() ?? "",
                    IdToken = idToken,
                    IdTokenExpiration = DateTime.UtcNow.AddSeconds(reply["expiresIn"]?.Value<double>() ?? 0),
                    RefreshToken = reply["refreshToken"]?.ToString() ?? ""
                };
            }
            catch (JsonException ex)
            {
                throw new RetrieveTokenException($"Unreadable reply from the account service for {path}", ex);
            }
        }

        private async Task<JObject> GetAuthorizedAsync(string pathAndQuery, string idToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, Endpoint(pathAndQuery));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", idToken);
            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }
    }
}
