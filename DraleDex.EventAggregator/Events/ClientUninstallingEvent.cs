using DraleDex.Common;
using DraleDex.Common.Models.InterProductCommunication;

namespace DraleDex.EventAggregator.Events;

/// <summary>
/// Event published when a client is being uninstalled.
/// Provides notification that a client with an active re-uninstall watcher
/// is about to be uninstalled (either via the watcher or by other means).
/// </summary>
public class ClientUninstallingEvent : IEvent
{
    /// <summary>
    /// The client instance identifier that is uninstalling.
    /// </summary>
    public required string ClientId { get; init; }

    /// <summary>
    /// The product type that is uninstalling.
    /// </summary>
    public required ProductType Product { get; init; }

    /// <summary>
    /// Timestamp when the event occurred.
    /// </summary>
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;
}
