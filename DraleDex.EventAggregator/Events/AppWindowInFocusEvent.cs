/*
 * Empty event; subscribers keyed to this type react to its arrival alone.
 */
using DraleDex.Common;

namespace DraleDex.EventAggregator.Events;

public class AppWindowInFocusEvent : IEvent
{
}
