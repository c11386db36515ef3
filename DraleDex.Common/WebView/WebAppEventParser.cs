using DraleDex.Common.WebView.Messages;
using Newtonsoft.Json;

namespace DraleDex.Common.WebView;

public static class WebAppEventParser
{
    /// <summary>
    /// Reads a message the web app posted as <c>{ "event": ..., "detail": { "name": ..., "metadata": ... } }</c>.
    /// Other messages (no detail, no name, not JSON) give false.
    /// </summary>
    public static bool TryParse(string json, out WebAppEventDetail detail)
    {
        try
        {
            detail = JsonConvert.DeserializeObject<WebAppEventEnvelope>(json)?.Detail;
        }
        catch (JsonException)
        {
            detail = null;
        }

        return detail != null;
    }
}
