using System.Windows.Input;

namespace DraleDex.Common.Models;

/// <summary>
/// One run of a formatted text: plain or highlighted, or a link when it has a command.
/// </summary>
public class FormattedTextSegment
{
    public string Text { get; set; } = string.Empty;
    public bool IsHighlighted { get; set; }
    public ICommand? Command { get; set; }
}
