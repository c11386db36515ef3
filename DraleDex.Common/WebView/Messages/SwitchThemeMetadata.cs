/*
 * Theme payload whose "theme" value defaults to "default".
 */
using Newtonsoft.Json;

namespace DraleDex.Common.WebView.Messages;

public class SwitchThemeMetadata
{
    public SwitchThemeMetadata(string theme = "default")
    {
        Theme = theme;
    }

    [JsonProperty("theme")]
    public string Theme { get; set; }
}
