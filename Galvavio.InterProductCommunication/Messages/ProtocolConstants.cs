namespace Galvavio.InterProductCommunication.Messages;

/// <summary>
/// Protocol constants for WebSocket communication.
/// </summary>
public static class ProtocolConstants
{
    public const string ClientIdProperty = "client_id";

    public const string ClientPublicKeyProperty = "client_public_key";
    public const string ServerPublicKeyProperty = "server_public_key";
    public const string AcceptedProperty = "accepted";

    /// <summary>
    /// The default WebSocket port for inter-product communication.
    /// </summary>
    public const int DefaultPort = 5786;

    /// <summary>
    /// The WebSocket path endpoint.
    /// </summary>
    public const string WebSocketPath = "/qb";

    /// <summary>
    /// Size of the receive buffer for WebSocket messages.
    /// </summary>
    public const int MessageBufferSize = 4096;

    /// <summary>
    /// Allowed domains for browser extension connections.
    /// </summary>
    public static readonly string[] AllowedDomains =
    {
        "writer.example",
        "writer-dev.example"
    };

    /// <summary>
    /// Allowed URL schemes for browser extension connections.
    /// </summary>
    public static readonly string[] AllowedExtensionSchemes =
    {
        "chrome-extension",
        "edge-extension"
    };

    public const int ForbiddenStatusCode = 403;
}
