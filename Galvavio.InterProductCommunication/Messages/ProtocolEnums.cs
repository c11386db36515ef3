using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Galvavio.InterProductCommunication.Messages;

/// <summary>
/// Status events that can be received from the browser extension.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum ClientStatusEvent
{
    [EnumMember(Value = "enable_checking")]
    EnableChecking,

    [EnumMember(Value = "disable_checking")]
    DisableChecking,

    [EnumMember(Value = "uninstall")]
    Uninstall
}

/// <summary>
/// Valid command types that can be sent to clients.
/// This enum uses JsonConverter with EnumMember values for clean serialization.
/// To add a new command, add a value here and the serialization will be automatic.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum CommandType
{
    [EnumMember(Value = "set_checking_state")]
    SetCheckingState
}
