namespace DraleDex.UIAccess.Common.Model;

/// <summary>
/// Represents a character range within a text document as a half-open interval [Start, End).
/// </summary>
public readonly record struct TextSpan(int Start, int End)
{
    /// <summary>Returns true if this range intersects with the given character range.</summary>
    public bool Overlaps(int start, int end) => start < End && end > Start;

    /// <summary>Returns true if this range fully contains the given character range.</summary>
    public bool Contains(int start, int end) => start >= Start && end <= End;

    /// <summary>
    /// Returns true if any range in <paramref name="ranges"/> overlaps with
    /// <paramref name="start"/>..<paramref name="end"/>, or false if none overlap.
    /// </summary>
    public static bool OverlapsAny(IReadOnlyList<TextSpan> ranges, int start, int end)
    {
        for (var i = 0; i < ranges.Count; i++)
        {
            if (ranges[i].Overlaps(start, end)) return true;
        }

        return false;
    }
}
