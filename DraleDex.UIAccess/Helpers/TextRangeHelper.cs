using System;
using Interop.UIAutomationClient;

namespace DraleDex.UIAccess.Helpers;

internal static class TextRangeHelper
{
    /// <summary>
    /// Used when the provider reports no font size.
    /// </summary>
    private const double DefaultFontSize = 11;

    /// <summary>
    /// Bounds the walk over format runs in one line.
    /// </summary>
    private const int MaxFormatRuns = 200;

    /// <summary>
    /// The largest font size (points) in the range, walking its format runs when the range mixes sizes.
    /// </summary>
    internal static double GetLargestFontInLine(IUIAutomationTextRange textRange)
    {
        if (textRange.GetAttributeValue(UIA_TextAttributeIds.UIA_FontSizeAttributeId) is double uniformSize)
        {
            return uniformSize;
        }

        var largest = 0.0;
        var run = textRange.Clone();
        run.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, run,
            TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);

        for (var i = 0; i < MaxFormatRuns; i++)
        {
            var unit = run.Clone();
            unit.ExpandToEnclosingUnit(TextUnit.TextUnit_Format);
            if (unit.GetAttributeValue(UIA_TextAttributeIds.UIA_FontSizeAttributeId) is double size)
            {
                largest = Math.Max(largest, size);
            }

            if (run.Move(TextUnit.TextUnit_Format, 1) == 0 ||
                run.CompareEndpoints(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, textRange,
                    TextPatternRangeEndpoint.TextPatternRangeEndpoint_End) >= 0)
            {
                break;
            }
        }

        return largest > 0 ? largest : DefaultFontSize;
    }
}
