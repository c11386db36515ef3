using Newtonsoft.Json;

namespace Galvavio.InterProductCommunication.Messages.Data.CommandParameters;

/// <summary>
/// Parameters for the set_checking_state command.
/// </summary>
public class SetCheckingStateParameters
{
    [JsonProperty("enabled")]
    public bool Enabled { get; set; }
}
