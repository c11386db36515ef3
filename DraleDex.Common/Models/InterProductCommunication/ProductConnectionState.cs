/*
 * Three connection states; Disconnected is value zero and so the default.
 */
namespace DraleDex.Common.Models.InterProductCommunication;

public enum ProductConnectionState
{
    Disconnected,
    Connecting,
    Connected
}
