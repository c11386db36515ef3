using Galvavio.InterProductCommunication.Messages;

namespace Galvavio.InterProductCommunication;

/// <summary>
/// Interface for sending commands to the browser extension.
/// </summary>
public interface ICommandSender
{
    /// <summary>
    /// Sends a command to the client.
    /// </summary>
    /// <param name="clientId">The client ID to send the command to.</param>
    /// <param name="commandType">The type of command.</param>
    /// <param name="parameters">The parameters for the command.</param>
    Task SendCommandAsync(string clientId, CommandType commandType, object parameters);
}
