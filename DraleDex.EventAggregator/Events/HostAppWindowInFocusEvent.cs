/*
 * Declared without a body; it exists only as a subscription key.
 */
using DraleDex.Common;

namespace DraleDex.EventAggregator.Events;

public class HostAppWindowInFocusEvent : IEvent;
