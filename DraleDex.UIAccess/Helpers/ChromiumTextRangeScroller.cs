/*
 * Finds and scrolls to a text passage inside a UI Automation text pattern. ResolveAnchor turns
 * offsets in normalized text into raw-text offsets. It takes the raw phrase, or a neighbouring
 * word when the span is blank, and picks the occurrence found by FindText that lies closest to the
 * raw offset, falling back to a plain character range. ScrollIntoView then tries several
 * independent ways to bring that range on screen. IsComfortablyVisible tells whether given
 * rectangles sit inside a viewport with a margin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Common.Model;
using NLog;

namespace DraleDex.UIAccess.Helpers;

internal static class ChromiumTextRangeScroller
{
    /// <summary>
    /// Upper bound on FindText calls per search, which bounds the cost for phrases that occur very
    /// often.
    /// </summary>
    private const int MaxMatches = 512;

    /// <summary>
    /// Returns null when the map is empty, the mapped span is reversed or longer than the raw text,
    /// or no usable word exists near a blank span.
    /// </summary>
    internal static IUIAutomationTextRange ResolveAnchor(
        IUIAutomationTextPattern textPattern,
        string rawText,
        TextHelper.NormalizationResult normalization,
        int normalizedStart,
        int normalizedEnd)
    {
        var map = normalization.NormalizedToRaw;
        if (map.Length == 0)
        {
            return null;
        }
        // Offsets are clamped to the map's index range before lookup. For example, with a 10-entry
        // map, normalizedEnd 15 reads map[9].
        var rawStart = map[Math.Clamp(normalizedStart, 0, map.Length - 1)];
        var rawEnd = map[Math.Clamp(normalizedEnd, 0, map.Length - 1)];
        if (rawEnd < rawStart || rawEnd > rawText.Length)
        {
            return null;
        }

        // A zero-length span gives an empty phrase, which then goes through the nearby-word
        // fallback below.
        var phrase = rawEnd > rawStart ? rawText[rawStart..rawEnd] : string.Empty;
        // The fallback runs only for an empty or whitespace phrase. When it succeeds, it
        // overwrites rawStart with the start of the chosen word.
        if (string.IsNullOrWhiteSpace(phrase)
            && !TryBuildNearbyWordAnchor(rawText, rawStart, rawEnd, out rawStart, out phrase))
        {
            return null;
        }

        // A text search is preferred. The raw character range is used only when no occurrence is
        // found.
        return FindNearestMatch(textPattern, phrase, rawStart)
            ?? CreateRawRange(textPattern, rawText.Length, rawStart, rawStart + phrase.Length);
    }

    /// <summary>
    /// Runs four steps in order, each in its own try so a failure is traced and the next step still
    /// runs: widen the range one line upward, ask the range to scroll with alignment to top, ask
    /// the enclosing element's ScrollItem pattern to scroll, and place the caret at the range
    /// start.
    /// </summary>
    internal static void ScrollIntoView(
        IUIAutomationTextRange textRange,
        Logger logger,
        string logContext)
    {
        var anchor = textRange.Clone();
        try
        {
            // Moving the start back one line keeps a line above the target visible after
            // top-aligned scrolling. If that move fails, an unchanged clone is used.
            anchor.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start,
                                      TextUnit.TextUnit_Line,
                                      -1);
        }
        catch (Exception e)
        {
            logger.Trace(e, $"{logContext}: could not extend anchor above target");
            anchor = textRange.Clone();
        }

        try
        {
            // The argument 1 requests alignment to the top of the view.
            anchor.ScrollIntoView(1);
        }
        catch (Exception e)
        {
            logger.Trace(e, $"{logContext}: text range scroll failed");
        }

        try
        {
            // Element-level scrolling is tried too, since it does not depend on the range scroll
            // having worked.
            var element = anchor.GetEnclosingElement();
            if (element?.GetCurrentPattern(UIA_PatternIds.UIA_ScrollItemPatternId)
                    is IUIAutomationScrollItemPattern scrollItem)
            {
                scrollItem.ScrollIntoView();
            }
        }
        catch (Exception e)
        {
            logger.Trace(e, $"{logContext}: ScrollItem scroll failed");
        }

        try
        {
            // The clone is collapsed to its start and selected, which places an empty selection
            // there and replaces the user's current selection.
            var caret = anchor.Clone();
            caret.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                                      caret,
                                      TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
            caret.Select();
        }
        catch (Exception e)
        {
            logger.Trace(e, $"{logContext}: caret scroll failed");
        }
    }

    /// <summary>
    /// Returns false for no rectangles, and true when the viewport has no height to judge against.
    /// Otherwise all rectangles must lie at least a margin inside the viewport's top and bottom
    /// edges; horizontal position is not checked.
    /// </summary>
    internal static bool IsComfortablyVisible(
        IReadOnlyList<PositionRectangle> positions,
        PositionRectangle viewport)
    {
        if (positions.Count == 0)
        {
            return false;
        }

        if (viewport.Height <= 0)
        {
            return true;
        }

        var top = positions.Min(position => position.Y);
        var bottom = positions.Max(position => position.Y + position.Height);
        var lineHeight = positions.Max(position => position.Height);
        // Example: boxes at Y 100 and 120, each 20 high, give top 100, bottom 140, margin 10. A
        // viewport at Y 80, 200 high, needs top ≥ 90 and bottom ≤ 270, so the result is true.
        var margin = Math.Max(4, lineHeight / 2);
        return top >= viewport.Y + margin
            && bottom <= viewport.Y + viewport.Height - margin;
    }

    /// <summary>
    /// Walks forward, case-sensitive occurrences of the phrase and returns a clone of the one whose
    /// start is nearest targetRawStart, or null if there is none.
    /// </summary>
    private static IUIAutomationTextRange FindNearestMatch(
        IUIAutomationTextPattern textPattern,
        string phrase,
        int targetRawStart)
    {
        var documentRange = textPattern.DocumentRange;
        var searchRange = documentRange.Clone();
        IUIAutomationTextRange best = null;
        var bestDistance = int.MaxValue;
        var previousStart = -1;

        for (var iteration = 0; iteration < MaxMatches; iteration++)
        {
            // Backward 0 and ignoreCase 0 mean a forward, case-sensitive search from the start of
            // searchRange.
            var match = searchRange.FindText(phrase, 0, 0);
            if (match == null)
            {
                break;
            }

            var prefix = documentRange.Clone();
            prefix.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                                       match,
                                       TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
            // The match's offset is the text length from the document start to the match start, so
            // it counts characters the way the provider reports text.
            var start = (prefix.GetText(-1) ?? string.Empty).Length;
            // A repeated offset means the search made no progress, so the loop stops.
            if (start == previousStart)
            {
                break;
            }

            var distance = Math.Abs(start - targetRawStart);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = match.Clone();
            }

            // Once an occurrence at or past the target is seen, later ones only lie further away.
            // Example: occurrences at 5, 40 and 90 with target 42 give distances 37, 2 and 48, so
            // the occurrence at 40 wins and the loop stops at 90.
            if (start >= targetRawStart)
            {
                break;
            }

            previousStart = start;
            // The next search starts at the end of this match, so overlapping occurrences are not
            // found.
            searchRange.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start,
                                            match,
                                            TextPatternRangeEndpoint.TextPatternRangeEndpoint_End);
        }

        return best;
    }

    /// <summary>
    /// Builds a range by character counts from the document start, or returns null when the
    /// document is empty or start lies outside [0, documentLength).
    /// </summary>
    private static IUIAutomationTextRange CreateRawRange(
        IUIAutomationTextPattern textPattern,
        int documentLength,
        int start,
        int end)
    {
        if (documentLength <= 0 || start < 0 || start >= documentLength)
        {
            return null;
        }

        // The end is clamped so the range covers at least one character and does not pass the
        // document end.
        var rawEnd = Math.Clamp(end, start + 1, documentLength);
        var range = textPattern.DocumentRange.Clone();
        range.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start,
                                 TextUnit.TextUnit_Character,
                                 start);
        // The end endpoint moves back by documentLength minus rawEnd. Example: length 100, start
        // 10, end 15 moves the start +10 and the end −85, giving characters 10 to 15.
        range.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                                 TextUnit.TextUnit_Character,
                                 rawEnd - documentLength);
        return range;
    }

    /// <summary>
    /// Chooses the first whitespace-delimited word at or after end, otherwise the last word before
    /// start. It returns false only when no non-whitespace character exists on either side.
    /// </summary>
    private static bool TryBuildNearbyWordAnchor(
        string text,
        int start,
        int end,
        out int anchorStart,
        out string phrase)
    {
        // Example: in "foo   bar" with start 3 and end 6, whitespace is skipped to index 6 and
        // "bar" is returned with anchorStart 6.
        var nextStart = Math.Clamp(end, 0, text.Length);
        while (nextStart < text.Length && char.IsWhiteSpace(text[nextStart]))
        {
            nextStart++;
        }
        var nextEnd = nextStart;
        while (nextEnd < text.Length && !char.IsWhiteSpace(text[nextEnd]))
        {
            nextEnd++;
        }
        if (nextEnd > nextStart)
        {
            anchorStart = nextStart;
            phrase = text[nextStart..nextEnd];
            return true;
        }

        // Example: in "foo  " with start 3 and end 5 there is no next word, so the scan backs up
        // from 3 to 0 and returns "foo".
        var previousEnd = Math.Clamp(start, 0, text.Length);
        while (previousEnd > 0 && char.IsWhiteSpace(text[previousEnd - 1]))
        {
            previousEnd--;
        }
        var previousStart = previousEnd;
        while (previousStart > 0 && !char.IsWhiteSpace(text[previousStart - 1]))
        {
            previousStart--;
        }
        anchorStart = previousStart;
        phrase = text[previousStart..previousEnd];
        return previousEnd > previousStart;
    }
}
