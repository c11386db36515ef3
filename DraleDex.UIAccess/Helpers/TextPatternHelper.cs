using System;
using System.Collections.Generic;
using System.Linq;
using DraleDex.Common;
using DraleDex.UIAccess.Common;
using DraleDex.UIAccess.Common.Model;
using Interop.UIAutomationClient;
using NLog;

namespace DraleDex.UIAccess.Helpers;

/// <summary>
/// Reads text and finds text ranges through an element's UI Automation TextPattern. All members run on the
/// automation worker thread. A range is given as start/end offsets plus a range index: <see cref="AutomationConstants.DocumentRangeIndex"/>
/// means offsets into the whole document, any other value an index into the visible ranges
/// (<see cref="GetVisibleTexts"/>) with offsets into that range's text.
/// </summary>
internal static class TextPatternHelper
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// How far (in characters, each way) an offset-based range is shifted to line it up with its phrase.
    /// </summary>
    private const int MaxAdjustment = 8;

    /// <summary>
    /// Stops occurrence walks on providers whose FindText keeps returning the same match.
    /// </summary>
    private const int MaxOccurrences = 500;

    internal static IUIAutomationTextPattern? GetTextPattern(IUIAutomationElement element)
    {
        try
        {
            return element?.GetCurrentPattern(UIA_PatternIds.UIA_TextPatternId) as IUIAutomationTextPattern;
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "GetTextPattern failed - element may have become stale");
            return null;
        }
    }

    /// <summary>
    /// The whole text of the element's document range.
    /// </summary>
    internal static string GetDocumentRange(IUIAutomationElement element)
    {
        return GetTextPattern(element)?.DocumentRange?.GetText(-1) ?? string.Empty;
    }

    /// <summary>
    /// The document text followed by the text of embedded child elements that carry a text of their own
    /// (e.g. tables or frames some providers leave out of the document range), one per line.
    /// </summary>
    internal static string GetAggregatedDocumentText(IUIAutomationElement element)
    {
        var documentRange = GetTextPattern(element)?.DocumentRange;
        if (documentRange is null)
        {
            return string.Empty;
        }

        var parts = new List<string> { documentRange.GetText(-1) ?? string.Empty };
        var children = documentRange.GetChildren();
        for (var i = 0; i < (children?.Length ?? 0); i++)
        {
            var childText = GetTextPattern(children!.GetElement(i))?.DocumentRange?.GetText(-1);
            if (!string.IsNullOrEmpty(childText) && !parts[0].Contains(childText, StringComparison.Ordinal))
            {
                parts.Add(childText);
            }
        }

        return string.Join("\n", parts);
    }

    /// <summary>
    /// The text of each visible range, in order.
    /// </summary>
    internal static string[] GetVisibleTexts(IUIAutomationElement element)
    {
        var visibleRanges = GetTextPattern(element)?.GetVisibleRanges();
        if (visibleRanges is null)
        {
            return [];
        }

        var texts = new string[visibleRanges.Length];
        for (var i = 0; i < texts.Length; i++)
        {
            texts[i] = visibleRanges.GetElement(i)?.GetText(-1) ?? string.Empty;
        }

        return texts;
    }

    /// <summary>
    /// Document offset of the start of the first visible range (0 if nothing is visible).
    /// </summary>
    internal static int GetFirstVisibleRangeOffset(IUIAutomationElement element)
    {
        var textPattern = GetTextPattern(element);
        var visibleRanges = textPattern?.GetVisibleRanges();
        if (textPattern is null || visibleRanges is null || visibleRanges.Length == 0)
        {
            return 0;
        }

        var before = textPattern.DocumentRange.Clone();
        before.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, visibleRanges.GetElement(0),
            TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
        return before.GetText(-1)?.Length ?? 0;
    }

    /// <summary>
    /// Finds the phrase with FindText; of several occurrences the one at the start offset (counted as in the
    /// text the offsets refer to). Without a phrase the offsets alone decide.
    /// </summary>
    internal static IUIAutomationTextRange? GetRangeElement(int start, int end, int range, string phrase, IUIAutomationTextPattern? textPattern)
    {
        var baseRange = GetBaseRange(range, textPattern);
        if (baseRange is null)
        {
            return null;
        }

        if (string.IsNullOrEmpty(phrase))
        {
            return GetRangeElementWithoutFindText(start, end, range, phrase, textPattern);
        }

        var text = NormalizeLineBreaks(baseRange.GetText(-1) ?? string.Empty);
        var searchPhrase = NormalizeLineBreaks(phrase);
        var documentStart = PhraseOccurrenceHelper.PhraseAtPosition(text, start, searchPhrase)
            ? start
            : PhraseOccurrenceHelper.ResolveDocumentStart(text, [], start, end, AutomationConstants.DocumentRangeIndex, searchPhrase);
        var occurrence = PhraseOccurrenceHelper.CountOccurrencesBefore(text, searchPhrase, Math.Max(documentStart, 0));

        return FindOccurrence(baseRange, phrase, occurrence)
               ?? (phrase.Contains('\n') ? FindOccurrence(baseRange, phrase.Replace("\n", "\r"), occurrence) : null);
    }

    /// <summary>
    /// The range at the offsets, shifted by up to <see cref="MaxAdjustment"/> characters where line breaks or
    /// hidden characters moved the phrase; failing that, the phrase found with FindText.
    /// </summary>
    internal static IUIAutomationTextRange? GetRangeElementWithAdjustments(int start, int end, int range, string phrase, IUIAutomationTextPattern? textPattern)
    {
        var direct = GetRangeElementWithoutFindText(start, end, range, phrase, textPattern);
        if (direct is null || string.IsNullOrEmpty(phrase) || Matches(direct, phrase))
        {
            return direct;
        }

        for (var shift = 1; shift <= MaxAdjustment; shift++)
        {
            foreach (var offset in new[] { -shift, shift })
            {
                if (start + offset < 0)
                {
                    continue;
                }

                var candidate = GetRangeElementWithoutFindText(start + offset, end + offset, range, phrase, textPattern);
                if (candidate is not null && Matches(candidate, phrase))
                {
                    Logger.Trace($"GetRangeElementWithAdjustments: phrase found {offset} character(s) off");
                    return candidate;
                }
            }
        }

        return GetRangeElement(start, end, range, phrase, textPattern) ?? direct;
    }

    /// <summary>
    /// The range at the offsets, moved there character by character (no FindText, no check of its text).
    /// </summary>
    internal static IUIAutomationTextRange? GetRangeElementWithoutFindText(int start, int end, int range, string phrase, IUIAutomationTextPattern? textPattern)
    {
        if (start < 0 || end < start)
        {
            return null;
        }

        var textRange = GetBaseRange(range, textPattern)?.Clone();
        if (textRange is null)
        {
            return null;
        }

        textRange.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, textRange,
            TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
        if (start > 0 && textRange.Move(TextUnit.TextUnit_Character, start) != start)
        {
            return null;
        }

        if (end > start)
        {
            textRange.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, TextUnit.TextUnit_Character, end - start);
        }

        return textRange;
    }

    /// <summary>
    /// On-screen rectangles of the visible lines of the range, scaled like the element position.
    /// </summary>
    internal static List<PositionRectangle> GetTextPositionsInVisibleRange(IUIAutomationTextRange textRange)
    {
        return ToPositionRectangles(GetTextRanges(textRange))
            .Select(rectangle => ScreenHelper.ScaleToScreenDpi(rectangle))
            .ToList();
    }

    /// <summary>
    /// Raw bounding rectangles of the range (left, top, width, height per line), unplaceable ones dropped.
    /// </summary>
    internal static double[] GetTextRanges(IUIAutomationTextRange textRange)
    {
        return textRange?.GetBoundingRectangles().KeepPlaceableRectangles() ?? [];
    }

    internal static bool IsReadonly(IUIAutomationTextPattern? textPattern)
    {
        if (textPattern is null)
        {
            return true;
        }

        try
        {
            return textPattern.DocumentRange.GetAttributeValue(UIA_TextAttributeIds.UIA_IsReadOnlyAttributeId) is true;
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "IsReadonly failed");
            return true;
        }
    }

    /// <summary>
    /// Selects the range if its text is the phrase, and checks that the selection then holds it.
    /// </summary>
    internal static bool SelectText(IUIAutomationTextRange textRange, string phrase)
    {
        if (textRange is null || !Matches(textRange, phrase))
        {
            return false;
        }

        textRange.Select();

        var selection = GetTextPattern(textRange.GetEnclosingElement())?.GetSelection();
        if (selection is null || selection.Length == 0)
        {
            // Providers that report no selection (or an enclosing element without a text pattern) can't be checked.
            return true;
        }

        return Matches(selection.GetElement(0), phrase);
    }

    /// <summary>
    /// "\r\n" and lone "\r" as "\n", the form offsets into checked text refer to.
    /// </summary>
    internal static string NormalizeLineBreaks(string text) => text.Replace("\r\n", "\n").Replace('\r', '\n');

    internal static List<PositionRectangle> ToPositionRectangles(double[] boundingRectangles)
    {
        var rectangles = new List<PositionRectangle>(boundingRectangles.Length / 4);
        for (var i = 0; i + 3 < boundingRectangles.Length; i += 4)
        {
            rectangles.Add(boundingRectangles[i..(i + 4)].ToPositionRectangle());
        }

        return rectangles;
    }

    internal static IUIAutomationTextRange? GetBaseRange(int range, IUIAutomationTextPattern? textPattern)
    {
        if (textPattern is null)
        {
            return null;
        }

        if (range == AutomationConstants.DocumentRangeIndex)
        {
            return textPattern.DocumentRange;
        }

        var visibleRanges = textPattern.GetVisibleRanges();
        return visibleRanges is not null && range >= 0 && range < visibleRanges.Length ? visibleRanges.GetElement(range) : null;
    }

    private static IUIAutomationTextRange? FindOccurrence(IUIAutomationTextRange baseRange, string phrase, int occurrence)
    {
        var searchRange = baseRange.Clone();
        for (var i = 0; i <= occurrence && i < MaxOccurrences; i++)
        {
            var found = searchRange.FindText(phrase, 0, 0);
            if (found is null)
            {
                return null;
            }

            if (i == occurrence)
            {
                return found;
            }

            searchRange.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, found,
                TextPatternRangeEndpoint.TextPatternRangeEndpoint_End);
        }

        return null;
    }

    private static bool Matches(IUIAutomationTextRange textRange, string phrase)
    {
        var text = NormalizeLineBreaks(textRange.GetText(-1) ?? string.Empty);
        var expected = NormalizeLineBreaks(phrase);
        return text.Equals(expected, StringComparison.CurrentCulture) || text.Trim() == expected.Trim();
    }
}
