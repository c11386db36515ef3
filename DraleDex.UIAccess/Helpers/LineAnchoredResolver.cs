/*
 * Converts a span of normalized text offsets back to raw character offsets and places it among the
 * ranges UI Automation reports as visible, producing either on-screen rectangles or one selectable
 * text range. Both entry points follow one path: TryResolveRawSpan maps the offsets,
 * BuildLineIndex gives each visible range its absolute raw start, and
 * LineAnchoredMath.MapRawSpanToLines yields per-line pieces carrying a line index and intra-line
 * start and end. No state is kept between calls; the line index is rebuilt every time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Common.Model;
using NLog;

namespace DraleDex.UIAccess.Helpers;

internal static class LineAnchoredResolver
{
	internal static List<PositionRectangle> Resolve(IUIAutomationTextPattern textPattern, TextHelper.NormalizationResult normalization, int normStart, int normEnd, Logger logger)
		=> Resolve(textPattern, normalization, normStart, normEnd, logger, out _);

	/// <summary>
	/// scrolledOutOfView becomes true only when no visible line overlaps the raw span and the span
	/// lies wholly before or after the visible content.
	/// </summary>
	internal static List<PositionRectangle> Resolve(IUIAutomationTextPattern textPattern, TextHelper.NormalizationResult normalization, int normStart, int normEnd, Logger logger, out bool scrolledOutOfView)
	{
		scrolledOutOfView = false;
		var results = new List<PositionRectangle>();

		if (textPattern is null || !TryResolveRawSpan(normalization, normStart, normEnd, out var rawSpan))
			return results;

		var lineIndex = BuildLineIndex(textPattern);
		if (lineIndex.Spans.Count == 0)
			return results;

		var spans = LineAnchoredMath.MapRawSpanToLines(lineIndex.Spans, rawSpan.Start, rawSpan.End);
		if (spans.Count == 0)
		{
			scrolledOutOfView = IsOutsideVisibleArea(lineIndex.Spans, rawSpan);
			logger.Trace($"[LineAnchored] no line overlap for raw [{rawSpan.Start},{rawSpan.End}) across {lineIndex.Spans.Count} lines (outOfView={scrolledOutOfView})");
			return results;
		}

		foreach (var intra in spans)
		{
			var lineRange = lineIndex.Ranges[intra.LineIndex];
			var lineLength = lineIndex.Spans[intra.LineIndex].RawLength;

			// The line range is cloned so the indexed range stays intact. Start moves forward by
			// IntraStart and End moves by the negative IntraEnd - lineLength; for a 10-character
			// line with IntraStart 3 and IntraEnd 7, start moves +3 and end -3, leaving characters
			// 3 to 7.
			var subRange = lineRange.Clone();
			if (intra.IntraStart > 0)
				subRange.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, TextUnit.TextUnit_Character, intra.IntraStart);
			if (intra.IntraEnd < lineLength)
				subRange.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, TextUnit.TextUnit_Character, intra.IntraEnd - lineLength);

			results.AddRange(GetPlacedRects(subRange, logger));
		}

		logger.Trace($"[LineAnchored] resolved raw [{rawSpan.Start},{rawSpan.End}) to {results.Count} rect(s) across {spans.Count} line(s)");
		return results;
	}

	/// <summary>
	/// When the trimmed range yields no rectangle with area, its own text is searched for inside it
	/// with FindText and the found range is measured instead; empty text or a failed search returns
	/// the empty list.
	/// </summary>
	private static List<PositionRectangle> GetPlacedRects(IUIAutomationTextRange sub, Logger logger)
	{
		var rects = VisibleRects(sub);
		if (rects.Count > 0)
			return rects;

		var subText = sub.GetText(-1) ?? string.Empty;
		if (subText.Length == 0)
			return rects;

		var fresh = sub.FindText(subText, backward: 0, ignoreCase: 0);
		if (fresh is null)
			return rects;

		rects = VisibleRects(fresh);
		logger.Trace($"[LineAnchored] sub-range had no rectangle, re-resolved via FindText to {rects.Count} rect(s)");
		return rects;
	}

	/// <summary>
	/// Rectangles with zero or negative width or height are dropped.
	/// </summary>
	private static List<PositionRectangle> VisibleRects(IUIAutomationTextRange range)
		=> TextPatternHelper.GetTextPositionsInVisibleRange(range)
			.Where(rect => rect.Width > 0 && rect.Height > 0)
			.ToList();

	/// <summary>
	/// Builds one range from the start of the first piece to the end of the last, or returns null
	/// under the same early-exit conditions as Resolve.
	/// </summary>
	internal static IUIAutomationTextRange? ResolveSelectionRange(IUIAutomationTextPattern textPattern, TextHelper.NormalizationResult normalization, int normStart, int normEnd, Logger logger)
	{
		if (textPattern is null || !TryResolveRawSpan(normalization, normStart, normEnd, out var rawSpan))
			return null;

		var lineIndex = BuildLineIndex(textPattern);
		if (lineIndex.Spans.Count == 0)
			return null;

		var spans = LineAnchoredMath.MapRawSpanToLines(lineIndex.Spans, rawSpan.Start, rawSpan.End);
		if (spans.Count == 0)
			return null;

		var firstSpan = spans[0];
		var lastSpan = spans[^1];
		var selection = lineIndex.Ranges[firstSpan.LineIndex].Clone();

		// Single line: only the end is pulled back from the line end.
		if (firstSpan.LineIndex == lastSpan.LineIndex)
		{
			var lineLength = lineIndex.Spans[firstSpan.LineIndex].RawLength;
			if (lastSpan.IntraEnd < lineLength)
				selection.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, TextUnit.TextUnit_Character, lastSpan.IntraEnd - lineLength);
		}
		else
		{
			// Several lines: the end is collapsed onto the start of the last line, then advanced
			// IntraEnd characters into it.
			selection.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, lineIndex.Ranges[lastSpan.LineIndex], TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
			if (lastSpan.IntraEnd > 0)
				selection.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, TextUnit.TextUnit_Character, lastSpan.IntraEnd);
		}

		// The start is trimmed only after the end has been placed.
		if (firstSpan.IntraStart > 0)
			selection.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, TextUnit.TextUnit_Character, firstSpan.IntraStart);

		logger.Trace($"[LineAnchored] selection range for raw [{rawSpan.Start},{rawSpan.End}) across {spans.Count} line(s)");
		return selection;
	}

	/// <summary>
	/// Ranges and spans are appended in the same order, so one index addresses both lists.
	/// </summary>
	private static LineIndex BuildLineIndex(IUIAutomationTextPattern textPattern)
	{
		var spans = new List<LineOffsetSpan>();
		var ranges = new List<IUIAutomationTextRange>();

		var visibleRanges = textPattern.GetVisibleRanges();
		if (visibleRanges is null || visibleRanges.Length == 0)
			return new LineIndex(spans, ranges);

		var cursor = 0;
		IUIAutomationTextRange? previous = null;
		var previousText = 0;

		for (var index = 0; index < visibleRanges.Length; index++)
		{
			var current = visibleRanges.GetElement(index);
			var text = (current.GetText(-1) ?? string.Empty).Length;

			if (index == 0)
			{
				// For the first range, the cursor is the length of all document text before it.
				var prefixRange = textPattern.DocumentRange.Clone();
				prefixRange.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, current, TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
				cursor = (prefixRange.GetText(-1) ?? string.Empty).Length;
			}
			else
			{
				// For later ranges, the cursor advances by the previous range's length plus the
				// text between the two; a first range at 120 with 40 characters and a 2-character
				// gap puts the next at 162.
				var interRange = textPattern.DocumentRange.Clone();
				interRange.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, previous!, TextPatternRangeEndpoint.TextPatternRangeEndpoint_End);
				interRange.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, current, TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
				var gap = (interRange.GetText(-1) ?? string.Empty).Length;
				cursor += previousText + gap;
			}

			spans.Add(new LineOffsetSpan(cursor, text));
			ranges.Add(current);
			previous = current;
			previousText = text;
		}

		return new LineIndex(spans, ranges);
	}

	/// <summary>
	/// Content bounds come only from lines with text; with none, the result is false. For content
	/// [100,300), a span [50,100) counts as outside, [50,101) does not.
	/// </summary>
	private static bool IsOutsideVisibleArea(IReadOnlyList<LineOffsetSpan> lines, RawSpan span)
	{
		var contentStart = int.MaxValue;
		var contentEnd = int.MinValue;

		for (var i = 0; i < lines.Count; i++)
		{
			var line = lines[i];
			if (line.RawLength <= 0)
				continue;

			contentStart = Math.Min(contentStart, line.RawStart);
			contentEnd = Math.Max(contentEnd, line.RawStart + line.RawLength);
		}

		if (contentStart > contentEnd)
			return false;

		return span.End <= contentStart || span.Start >= contentEnd;
	}

	/// <summary>
	/// Both normalized indices are looked up directly, so each must be below the mapping length; a
	/// raw end not greater than the raw start fails.
	/// </summary>
	private static bool TryResolveRawSpan(TextHelper.NormalizationResult normalization, int normStart, int normEnd, out RawSpan rawSpan)
	{
		rawSpan = default;
		var mapping = normalization.NormalizedToRaw;
		if (mapping.Length == 0)
			return false;

		if (normStart < 0 || normEnd < 0 || normStart >= mapping.Length || normEnd >= mapping.Length)
			return false;

		var start = mapping[normStart];
		var end = mapping[normEnd];
		if (end <= start)
			return false;

		rawSpan = new RawSpan(start, end);
		return true;
	}

	/// <summary>
	/// A half-open raw range, as the trace output prints it.
	/// </summary>
	private readonly record struct RawSpan(int Start, int End);
	private sealed record LineIndex(List<LineOffsetSpan> Spans, List<IUIAutomationTextRange> Ranges);
}
