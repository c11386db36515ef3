using DraleDex.Common;

namespace DraleDex.EventAggregator.Events;

/// <summary>
/// Event notifying that the list of enabled apps has changed.
/// </summary>
public class EnabledAppsChangedEvent : IEvent {
    
}
