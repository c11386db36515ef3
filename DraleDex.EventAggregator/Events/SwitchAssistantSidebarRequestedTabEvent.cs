/*
 * TargetTab keeps the enum's default value unless set in an initializer.
 */
using DraleDex.Common;
using DraleDex.Common.Models;

namespace DraleDex.EventAggregator.Events;

public class SwitchAssistantSidebarRequestedTabEvent : IEvent
{
    public AssistantSidebarTab TargetTab { get; init; }
}
