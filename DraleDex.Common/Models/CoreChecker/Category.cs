/*
 * JSON-mapped rule category, a mutable struct whose ToString returns only its name, which is null
 * if unset.
 */
using Newtonsoft.Json;

namespace DraleDex.Common.Models.CoreChecker;

public struct Category
{ 
    [JsonProperty("id")]
    public string Id;

    [JsonProperty("name")]
    public string Name;

    public override readonly string ToString()
    {
        return Name;
    }
}
