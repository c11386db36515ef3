using DraleDex.Common.Models.CoreChecker;
using DraleDex.Common.Models.ErrorCard;
using System.Collections.Generic;

namespace DraleDex.Common.Models.AssistantSidebar;

public class SidebarSuggestionDisplay
{
    /// <summary>
    /// Original suggestion object from error.
    /// </summary>
    public SuggestionDisplay Suggestion { get; init; } = new();

    /// <summary>
    /// Text to replace in the textbox.
    /// </summary>
    public string TextToReplace { get; init; } = string.Empty;

    /// <summary>
    /// Context before the error in the textbox.
    /// </summary>
    public string ContextPrefix { get; init; } = string.Empty;

    /// <summary>
    /// Context after the error in the textbox.
    /// </summary>
    public string ContextSuffix { get; init; } = string.Empty;

    public SidebarReplacementType ReplacementType { get; init; }

    /// <summary>
    /// To decide whether to show context.
    /// </summary>
    public bool ShowContext { get; init; }

    public List<TextDiff> TextDiffs { get; init; } = new();
}
