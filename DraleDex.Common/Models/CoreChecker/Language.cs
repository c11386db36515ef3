/*
 * JSON-mapped language code and name; ToString formats them as "Language: Name (Code)".
 */
using Newtonsoft.Json;

namespace DraleDex.Common.Models.CoreChecker;

public class Language
{
    [JsonProperty("code")]
    public string Code;

    [JsonProperty("name")]
    public string Name;

    public override string ToString()
    {
        return $"Language: {Name} ({Code})";
    }
}
