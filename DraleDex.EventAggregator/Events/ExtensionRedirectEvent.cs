/*
 * Carries no payload, so handlers can only react to its publication.
 */
using DraleDex.Common;

namespace DraleDex.EventAggregator.Events;

public class ExtensionRedirectEvent : IEvent
{
}
