/*
 * Fetches geolocation data by sending a GET through the named "GeoIp" HTTP client and reading the
 * JSON body. The synchronous GetGeoIp blocks on a background task whose result is null when the
 * request fails.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using DraleDex.GeoIP.Models;
using NLog;

namespace DraleDex.GeoIP;

public class GeoIpService(IHttpClientFactory httpClientFactory)
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly HttpClient _httpClient = httpClientFactory.CreateClient("GeoIp");

    private Task<GeoIpInfo?> GetGeoIpAsync()
    {
        var tcs = new TaskCompletionSource<GeoIpInfo?>();
        Task.Run(async () =>
        {
            GeoIpInfo? ipInfo = null;
            try
            {
                // An empty relative URI sends the request to the client's configured base address.
                using var message = await _httpClient.GetAsync(string.Empty);
                if (message.IsSuccessStatusCode)
                {
                    ipInfo = await message.Content.ReadFromJsonAsync<GeoIpInfo>();
                }
            }
            catch (Exception e)
            {
                Logger.Debug($"GeoIpApi exception: {e.Message}");
            }
            // This is reached after both success and a caught exception, so the task never faults.
            // A non-success status or an error yields null.
            tcs.SetResult(ipInfo);
        });
        return tcs.Task;
    }

    public GeoIpInfo? GetGeoIp()
    {
        return GetGeoIpAsync().GetAwaiter().GetResult();
    }
}
