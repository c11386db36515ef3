/*
 * Immutable snapshot of a text selection in another application: its text and id, owning process,
 * start and end offsets, resolution mode and screen rectangles. Value equality over all of these
 * lets callers tell whether the selection really changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraleDex.UIAccess.Common.Model;

namespace DraleDex.Common.Models.TextSelection;

/// <summary>
/// Contains information about the currently selected Word-Object (TextRange or Word.Range)
/// </summary>
public sealed class TrackedTextSelection : IEquatable<TrackedTextSelection>
{
    /// <summary>
    /// Shared instance with empty text, so IsEmpty is true. Any other instance left at the default
    /// values compares equal to it.
    /// </summary>
    public static TrackedTextSelection Empty { get; } = new();

    /// <summary>
    /// Only the text decides emptiness, so a selection with offsets or rectangles but no text still
    /// counts as empty.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty(Text);

    public string Text { get; init; } = "";

    public string TextId { get; init; } = "";

    public string ProcessName { get; init; } = "";

    public int Start { get; init; }
    public int End { get; init; }
    /// <summary>
    /// Derived from the offsets, for example Start 4 and End 10 give 6. It is negative when End is
    /// below Start.
    /// </summary>
    public int Length => End - Start;

    public TextSelectionResolutionMode Mode { get; init; }

    public IReadOnlyList<PositionRectangle> ScreenPositions { get; init; } = Array.Empty<PositionRectangle>();

    public bool Equals(TrackedTextSelection? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Rectangles are compared in order, so the same rectangles listed in a different order
        // make the selections unequal.
        return IsEmpty == other.IsEmpty &&
               Text == other.Text &&
               ProcessName == other.ProcessName &&
               Start == other.Start &&
               End == other.End &&
               Mode == other.Mode &&
               TextId == other.TextId &&
               ScreenPositions.SequenceEqual(other.ScreenPositions);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as TrackedTextSelection);
    }

    public override int GetHashCode()
    {
        var hashCode = new HashCode();
        hashCode.Add(IsEmpty);
        hashCode.Add(Text, StringComparer.Ordinal);
        hashCode.Add(ProcessName, StringComparer.Ordinal);
        hashCode.Add(Start);
        hashCode.Add(End);
        hashCode.Add(Mode);
        hashCode.Add(TextId, StringComparer.Ordinal);
        // Rectangles are added in order, which matches the ordered comparison in Equals.
        foreach (var position in ScreenPositions)
        {
            hashCode.Add(position);
        }

        return hashCode.ToHashCode();
    }
}
