/*
 * The round trip the newer core services share on the "CoreServices" client: posts a JSON body with the
 * product and platform headers and hands the reply text to the caller's reader. HTTP 408 and client
 * time-outs come back through the caller's failure factory as RequestTimeoutOccurred, any other failure
 * status or exception (the reader's included) as ErrorOccurred, each logged first under the caller's logger.
 * A cancellation through the caller's token throws OperationCanceledException. The names fill the messages:
 * "{Api} API request timed out.", "TaskCanceledException occurred during {Activity}.",
 * "{Request} request timed out." and "Error occurred while calling the {CalledApi} API.".
 */
using static DraleDex.Common.Constants;
using NLog;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Galvavio.CoreServices;

internal static class CoreServicesRequest
{
    internal static async Task<T> PostAsync<T>(
        HttpClient httpClient,
        Logger logger,
        string path,
        string product,
        string requestContent,
        (string Api, string Activity, string Request, string CalledApi) names,
        Func<string, T> read,
        Func<ApiResults, string, T> failed,
        CancellationToken cancellationToken)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, path);
            request.Content = new StringContent(requestContent, Encoding.UTF8, "application/json");
            request.Headers.Add("qb-product", product);
            request.Headers.Add("platform-type", "windows-app");

            var response = await httpClient.SendAsync(request, cancellationToken);

            if (response.StatusCode == HttpStatusCode.RequestTimeout)
            {
                logger.Error($"{names.Api} API request timed out. Request JSON = {requestContent}");
                return failed(ApiResults.RequestTimeoutOccurred, $"{names.Api} API request timed out.");
            }
            if (!response.IsSuccessStatusCode)
            {
                logger.Error($"{names.Api} API returned error status code: {response.StatusCode}. Request JSON = {requestContent}");
                return failed(ApiResults.ErrorOccurred, $"{names.Api} API returned error status code: {response.StatusCode}");
            }

            return read(await response.Content.ReadAsStringAsync(cancellationToken));
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (TaskCanceledException ex)
        {
            // The token was not cancelled, so HttpClient.Timeout ended the call.
            logger.Error(ex, $"TaskCanceledException occurred during {names.Activity}.");
            return failed(ApiResults.RequestTimeoutOccurred, $"{names.Request} request timed out.");
        }
        catch (Exception ex)
        {
            logger.Error(ex, $"Error occurred while calling the {names.CalledApi} API.");
            return failed(ApiResults.ErrorOccurred, $"Error occurred while calling the {names.CalledApi} API.");
        }
    }
}
