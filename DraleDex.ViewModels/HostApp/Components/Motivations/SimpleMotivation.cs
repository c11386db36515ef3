/*
 * Describes one motivation card: its display text, its icon, a priority used for ordering, a
 * ShowCondition that decides whether it can be shown, and optional primary and secondary actions
 * that a view model invokes.
 */
using DraleDex.Common.Models;
using System.Collections.Generic;

namespace DraleDex.ViewModels.HostApp.Components.Motivations;

public class SimpleMotivation
{
    public string MotivationName { get; set; } = string.Empty;
    public int Priority { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public List<FormattedTextSegment> DescriptionSegments { get; set; } = new();
    public string IconPath { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to always true, so a motivation that sets no condition is always eligible.
    /// </summary>
    public Func<bool> ShowCondition { get; set; } = () => true;
    public string PrimaryActionTitle { get; set; } = string.Empty;
    public string SecondaryActionTitle { get; set; } = string.Empty;
    public Action? PrimaryAction { get; set; }
    public Action? SecondaryAction { get; set; }

    public override string ToString()
    {
        return $"SimpleMotivation: {Title} | priority: {Priority}";
    }
}
