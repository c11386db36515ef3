/*
 * Payloads stored in a SimpleMessage's data field through SetData and read back with TryGetData,
 * where the JsonProperty names fix the wire keys.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Galvavio.InterProductCommunication.Messages.Data;

#region Request/Response Data Classes

/// <summary>
/// Data for tracking ID exchange messages.
/// </summary>
public class TrackingIdData : IMessageData
{
    /// <summary>
    /// Null values are left out of the JSON, so a message may carry only a tracking ID or only UTM
    /// data.
    /// </summary>
    [JsonProperty("tracking_id", NullValueHandling = NullValueHandling.Ignore)]
    public string? TrackingId { get; set; }

    [JsonProperty("utm", NullValueHandling = NullValueHandling.Ignore)]
    public DraleDex.Common.Models.InterProductCommunication.UtmTracking.UtmData? Utm { get; set; }
}

public class LoginCredentialsData : IMessageData
{
    [JsonProperty("custom_token")]
    public string? CustomToken { get; set; }
}

public class StatusUpdateData : IMessageData
{
    [JsonProperty("event")]
    public ClientStatusEvent Event { get; set; }
}

/// <summary>
/// Data for command messages.
/// </summary>
public class CommandData : IMessageData
{
    [JsonProperty("command_type")]
    public CommandType CommandType { get; set; }

    /// <summary>
    /// Raw JSON, turned into a typed object per command by TryGetCommandParameters.
    /// </summary>
    [JsonProperty("parameters")]
    public JObject? Parameters { get; set; }
}

#endregion
