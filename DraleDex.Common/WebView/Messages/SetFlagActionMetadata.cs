using Newtonsoft.Json;

namespace DraleDex.Common.WebView.Messages;

/// <summary>
/// Metadata of the SET_FLAG_ACTION app event: the host handles the web app's Flag ("Report an issue")
/// button, so the web app shows it and reports a click as FLAG_CLICKED.
/// </summary>
public class SetFlagActionMetadata
{
    [JsonProperty("enabled")]
    public bool Enabled { get; set; } = true;
}
