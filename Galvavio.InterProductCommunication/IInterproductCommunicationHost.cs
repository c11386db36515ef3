using DraleDex.Common.Models.InterProductCommunication.UtmTracking;
using Galvavio.InterProductCommunication.Messages;

namespace Galvavio.InterProductCommunication;

/// <summary>
/// Interface for components that handle incoming inter-product communication data.
/// </summary>
public interface IDataHandler
{
    /// <summary>
    /// Handles received data from the communication host.
    /// </summary>
    /// <param name="deviceId">Device ID (tracking ID) from the connection.</param>
    /// <param name="customToken">Custom token from the connection (can be null if not provided).</param>
    /// <param name="utm">UTM tracking data if received (can be null).</param>
    /// <returns>Result indicating what data was processed.</returns>
    ReceivedDataResult HandleReceivedData(
        string? deviceId,
        string? customToken,
        UtmData? utm);
}

/// <summary>
/// Interface for hosting the inter-product WebSocket communication server.
/// </summary>
public interface IInterproductCommunicationHost
{
    /// <summary>
    /// Starts the WebSocket server to listen for browser extension connections.
    /// </summary>
    /// <param name="port">The port to listen on.</param>
    Task StartAsync(int port = ProtocolConstants.DefaultPort);

    /// <summary>
    /// Stops the WebSocket server.
    /// </summary>
    Task StopAsync();

    /// <summary>
    /// Sends a command to the client.
    /// </summary>
    /// <param name="clientId">The client ID to send the command to.</param>
    /// <param name="commandType">The type of command.</param>
    /// <param name="parameters">The parameters for the command.</param>
    Task SendCommandAsync(string clientId, CommandType commandType, object parameters);
}
