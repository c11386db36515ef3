/*
 * Describes one sidebar tab: its identity, order, display and analytics data, plus a selection
 * flag and active application name that callers can set.
 */
using DraleDex.Common.Models;

namespace DraleDex.ViewModels.AssistantSidebar.Components;

public interface ISidebarTabViewModel
{
    AssistantSidebarTab Tab { get; }
    int Order { get; }
    string AutomationId { get; }
    string DisplayName { get; }
    string IconPath { get; }
    SidebarTabAccent Accent { get; }
    SidebarTabAnalytics Analytics { get; }
    string CurrentActiveApplication { get; set; }
    bool IsSelected { get; set; }
}
