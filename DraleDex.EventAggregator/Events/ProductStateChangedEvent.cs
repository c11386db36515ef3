using DraleDex.Common;
using DraleDex.Common.Models.InterProductCommunication;

namespace DraleDex.EventAggregator.Events;

/// <summary>
/// Event published when any product's state changes (installation, connection, or checking).
/// Subscribers can listen to all product state changes through this single event.
/// </summary>
public sealed class ProductStateChangedEvent : IEvent
{
    public required ProductType ProductType { get; init; }
    public required ProductStateInfo StateInfo { get; init; }
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;
    
    // Track what changed for specific handling
    public ProductInstallationState? PreviousInstallationState { get; init; }
    public ProductConnectionState? PreviousConnectionState { get; init; }
    public ProductCheckingState? PreviousCheckingState { get; init; }
}
