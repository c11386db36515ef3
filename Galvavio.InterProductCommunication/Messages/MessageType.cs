using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Galvavio.InterProductCommunication.Messages;

/// <summary>
/// Types of messages that can be sent/received.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum MessageType
{
    [EnumMember(Value = "handshake")]
    Handshake,

    [EnumMember(Value = "handshake_response")]
    HandshakeResponse,

    [EnumMember(Value = "heartbeat")]
    Heartbeat,

    [EnumMember(Value = "heartbeat_response")]
    HeartbeatResponse,

    [EnumMember(Value = "error")]
    Error,

    /// <summary>
    /// Request/Response for tracking ID exchange.
    /// Direction: Bidirectional (can request or respond)
    /// </summary>
    [EnumMember(Value = "tracking_id_exchange")]
    TrackingIdExchange,


    [EnumMember(Value = "tracking_id_response")]
    TrackingIdResponse,

    /// <summary>
    /// Request/Response for login token exchange.
    /// Direction: Bidirectional (can request or respond)
    /// </summary>
    [EnumMember(Value = "login_credentials")]
    LoginCredentialsMessage,

    /// <summary>
    /// Notification for client status updates.
    /// Direction: Client -> Server (one-way)
    /// Server allows notifications without request
    /// </summary>
    [EnumMember(Value = "status_update")]
    StatusUpdate,

    /// <summary>
    /// Command from server to client.
    /// Direction: Server -> Client (one-way, commands must use SendCommandAsync API)
    /// </summary>
    [EnumMember(Value = "command")]
    Command,

    /// <summary>
    /// Notification to redirect the browser extension to a new URL.
    /// Direction: Server -> Client (one-way)
    /// Uses SimpleMessage structure.
    /// </summary>
    [EnumMember(Value = "extension_redirect")]
    ExtensionRedirect
}
