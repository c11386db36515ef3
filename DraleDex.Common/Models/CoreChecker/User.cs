/*
 * Email and token pair that Json.NET maps to lowercase "email" and "token" keys.
 */
using Newtonsoft.Json;

namespace DraleDex.Common.Models.CoreChecker;

public struct User
{
    [JsonProperty("email")]
    public string Email;

    [JsonProperty("token")]
    public string Token;
}
