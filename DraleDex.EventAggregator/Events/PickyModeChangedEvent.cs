using DraleDex.Common;

namespace DraleDex.EventAggregator.Events;

/// <summary>
/// Event notifying that picky mode setting has changed.
/// </summary>
public class PickyModeChangedEvent : IEvent
{
    public bool PickyModeEnabled { get; }
    
    public PickyModeChangedEvent(bool pickyModeEnabled)
    {
        PickyModeEnabled = pickyModeEnabled;
    }
}
