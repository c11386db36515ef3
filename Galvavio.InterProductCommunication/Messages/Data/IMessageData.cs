namespace Galvavio.InterProductCommunication.Messages.Data;

/// <summary>
/// Marks the typed payloads a SimpleMessage can carry in its data field.
/// </summary>
public interface IMessageData
{
}
