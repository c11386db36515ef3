using System;
using DraleDex.Common.Models.InterProductCommunication;
using DraleDex.EventAggregator.Events;

namespace Galvavio.ProductStateManager
{
    /// <summary>
    /// A state change held back until a connection event meets its condition (e.g. an uninstall signal applied
    /// once the client disconnects).
    /// </summary>
    public class PendingUpdate
    {
        public ProductType Product { get; init; }
        public Func<ProductStateInfo, ConnectedProductChangedEvent, ProductStateInfo> UpdateAction { get; init; }
        public Func<ProductConnectionState, bool> ApplyCondition { get; init; }
        public string Reason { get; init; }
        public DateTime CreatedAt { get; init; } = DateTime.UtcNow;
    }
}
