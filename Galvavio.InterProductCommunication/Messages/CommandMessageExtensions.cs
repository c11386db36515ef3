using Newtonsoft.Json.Linq;
using Galvavio.InterProductCommunication.Messages.Data;

namespace Galvavio.InterProductCommunication.Messages;

/// <summary>
/// Extension methods for creating command messages.
/// </summary>
public static class CommandMessageExtensions
{
    /// <summary>
    /// Creates a simple message for a command.
    /// </summary>
    public static SimpleMessage CreateCommand<TParameters>(string clientId, CommandType commandType, TParameters parameters)
    {
        var message = new SimpleMessage
        {
            Type = MessageType.Command,
            ClientId = clientId
        };
        message.SetData(new CommandData
        {
            CommandType = commandType,
            Parameters = JObject.FromObject(parameters!)
        });
        return message;
    }

    /// <summary>
    /// Gets the command type from a message.
    /// </summary>
    public static CommandType? GetCommandType(this SimpleMessage message)
    {
        if (message.Type != MessageType.Command)
        {
            return null;
        }

        return message.TryGetData<CommandData>(out var data) ? data!.CommandType : null;
    }

    /// <summary>
    /// Gets the parameters from a command message.
    /// </summary>
    public static bool TryGetCommandParameters<TParameters>(this SimpleMessage message, out TParameters? parameters)
        where TParameters : class
    {
        parameters = null;

        if (message.Type != MessageType.Command)
        {
            return false;
        }

        if (!message.TryGetData<CommandData>(out var data))
        {
            return false;
        }

        try
        {
            parameters = data!.Parameters?.ToObject<TParameters>();
            return parameters != null;
        }
        catch
        {
            return false;
        }
    }
}
