/*
 * Analytics category, action and source reported when a tab is selected.
 */
namespace DraleDex.ViewModels.AssistantSidebar.Components;

public sealed record SidebarTabAnalytics(
    string EventName,
    string Action,
    string ActionSource);
