/*
 * Splits a half-open raw range [rawStart, rawEnd) into pieces per line, each giving the line's
 * index and the overlap's bounds relative to that line's start, in input line order.
 */
using System;
using System.Collections.Generic;

namespace DraleDex.UIAccess.Helpers;

public readonly record struct LineOffsetSpan(int RawStart, int RawLength);

public readonly record struct IntraLineSpan(int LineIndex, int IntraStart, int IntraEnd);

public static class LineAnchoredMath
{
    public static List<IntraLineSpan> MapRawSpanToLines(IReadOnlyList<LineOffsetSpan> lines, int rawStart, int rawEnd)
    {
        var mapped = new List<IntraLineSpan>();
        // Null or empty line lists and empty or inverted ranges yield an empty list, never null.
        if (lines is null || lines.Count == 0 || rawEnd <= rawStart)
            return mapped;

        for (var i = 0; i < lines.Count; i++)
        {
            var line = lines[i];
            if (line.RawLength <= 0)
                continue;

            var lineRawEnd = line.RawStart + line.RawLength;
            if (rawEnd <= line.RawStart || rawStart >= lineRawEnd)
                continue;

            // Example: a line at raw 10 with length 5, and range 12..20, gives overlap 2..min(5,
            // 10)=5.
            var overlapStart = Math.Max(0, rawStart - line.RawStart);
            var overlapEnd = Math.Min(line.RawLength, rawEnd - line.RawStart);

            if (overlapEnd <= overlapStart)
                continue;

            mapped.Add(new IntraLineSpan(i, overlapStart, overlapEnd));
        }

        return mapped;
    }
}
