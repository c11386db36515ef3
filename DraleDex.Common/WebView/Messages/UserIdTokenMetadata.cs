/*
 * Token payload serialized under the keys "useridtoken" and "scope", with scope defaulting to
 * "DESKTOP_WINDOWS".
 */
using Newtonsoft.Json;

namespace DraleDex.Common.WebView.Messages;

public class UserIdTokenMetadata
{
    public UserIdTokenMetadata(string userIdToken, string scope = "DESKTOP_WINDOWS")
    {
        UserIdToken = userIdToken;
        Scope = scope;
    }

    [JsonProperty("useridtoken")]
    public string UserIdToken { get; set; }

    [JsonProperty("scope")]
    public string Scope { get; set; }
}
