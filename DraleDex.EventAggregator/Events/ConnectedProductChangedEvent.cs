using DraleDex.Common;
using DraleDex.Common.Models.InterProductCommunication;

namespace DraleDex.EventAggregator.Events;

public class ConnectedProductChangedEvent : IEvent
{
    /// <summary>
    /// Client instance ID that changed connection state
    /// </summary>
    public required string InstanceId { get; init; }
    
    /// <summary>
    /// Current connection state after the change
    /// </summary>
    public ProductConnectionState State { get; init; }
    
    /// <summary>
    /// Product type that changed connection state
    /// </summary>
    public ProductType Product { get; init; }
}
