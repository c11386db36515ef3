/*
 * One clickable item with its icon, text and click action, plus optional callbacks that decide
 * whether it is hidden or locked.
 */
using System;

namespace DraleDex.Common.Models.ViewControl;

public class InteractionItem
{
    public string Name { get; set; } = string.Empty;
    public string ItemIcon { get; init; } = string.Empty;
    public string ItemText { get; init; } = string.Empty;
    public Action? ClickAction { get; init; }
    public Func<bool>? HideCondition { get; init; }
    public Func<bool>? LockedCondition { get; init; }
}
