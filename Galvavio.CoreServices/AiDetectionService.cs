/*
 * The AI detection client of the "CoreServices" API, which MainApplication registers. Nothing in the program asks
 * for a detection yet, so it holds only its client.
 */
using System.Net.Http;

namespace Galvavio.CoreServices;

public class AiDetectionService
{
    private readonly HttpClient _httpClient;

    public AiDetectionService(IHttpClientFactory httpClientFactory)
    {
        _httpClient = httpClientFactory.CreateClient("CoreServices");
    }
}
