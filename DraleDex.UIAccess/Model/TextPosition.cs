/*
 * Holds a text span whose constructor turns a negative start into zero but keeps End unchanged.
 */
namespace DraleDex.UIAccess.Model;

internal struct TextPosition
{
    internal int Start { get; }
    internal int End { get; }
    
    public TextPosition(int start, int end)
    {
        Start = start > 0 ? start : 0;
        End = end;
    }
}
