/*
 * The only payload is the requested tab, fixed once the event is built.
 */
using DraleDex.Common;
using DraleDex.Common.Models;

namespace DraleDex.EventAggregator.Events;

public class SwitchHostAppRequestedTabEvent : IEvent
{
    public HostAppTab TargetTab { get; init; }
}
