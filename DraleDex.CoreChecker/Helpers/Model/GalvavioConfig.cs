/*
 * Holds client settings that serialize to JSON under fixed upper-case keys, with string defaults
 * for batch sizes, post-processing and dialect.
 */
using Newtonsoft.Json;

namespace DraleDex.CoreChecker.Helpers.Model;

public class GalvavioConfig
{
    private readonly bool _devMode;

    private const string ProdEndpoint = "https://api.galvavio.com/";
    private const string DevEndpoint = "https://qa.galvavio.dev/";

    public GalvavioConfig(bool dev = false)
    {
        _devMode = dev;
    }

    [JsonProperty("IS_PREMIUM_USER")]
    public bool IsPremiumUser = false;

    /// <summary>
    /// An environment variable named by AsyncCoreChecker.ApiUrlVariable overrides the URL; only
    /// when it is unset does the constructor's dev flag choose between the two constants.
    /// </summary>
    [JsonProperty("GALVAVIO_API_URL")] internal string GalvavioApiUrl =>
        Environment.GetEnvironmentVariable(AsyncCoreChecker.ApiUrlVariable) ?? (_devMode ? DevEndpoint : ProdEndpoint);

    [JsonProperty("USER_ID_TOKEN")] public string UserIdToken = string.Empty;

    [JsonProperty("PLATFORM_VERSION")] internal string PlatformVersion = "1.0.0";

    [JsonProperty("GC_BATCH")] internal string GcBatch = "10";

    [JsonProperty("SS_BATCH")] internal string SsBatch = "8";

    [JsonProperty("GC_RESPONSE_POST_PROCESS")]
    internal string GcResponsePostProcess = "true";

    [JsonProperty("QB_DIALECT")] internal string QbDialect = "en-us";

    /// <summary>
    /// Excluded from JSON output, so it is visible only to code in this assembly.
    /// </summary>
    [JsonIgnore] internal string[] IgnoreRules = ["5"];
}
