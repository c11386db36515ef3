using DraleDex.Common;
using DraleDex.Common.Models.InterProductCommunication;

namespace DraleDex.EventAggregator.Events;

/// <summary>
/// Event published when a client's checking state changes.
/// Tracks what the client is currently doing (checking grammar, idle, etc.).
/// </summary>
public class ClientCheckingStateChangedEvent : IEvent
{
    /// <summary>
    /// The client instance identifier whose checking state changed.
    /// </summary>
    public required string ClientId { get; init; }

    /// <summary>
    /// The product type performing the checking.
    /// </summary>
    public required ProductType Product { get; init; }

    /// <summary>
    /// The new checking state.
    /// </summary>
    public required ProductCheckingState CheckingState { get; init; }

    /// <summary>
    /// Timestamp when the event occurred.
    /// </summary>
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;
}
