/*
 * Holds selected text with its start and end offsets, set only during initialization.
 */
namespace DraleDex.UIAccess.Common.Model;

public class ExactTextSelection
{
    public int Start { get; init; }

    public int End { get; init; }

    public const int UnknownOffset = -1;

    public string Text { get; init; }
}
