/*
 * Maps a logical match, given as a phrase plus offsets that are either document-level or relative
 * to one visible text block, to a UI Automation text range in the target control. Both entry
 * points run their work through the automation worker thread. They first turn the offsets into a
 * document offset and a search phrase, then walk the FindText hits for that phrase across the
 * document range. The hits are ranked by how well their surrounding text matches and by how close
 * they are to the expected occurrence number. When no hit qualifies, they fall back to building a
 * range directly from character offsets. TrySelectForReplace also selects each candidate and
 * checks the live selection's position or context before reporting success.
 */
using Interop.UIAutomationClient;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using DraleDex.UIAccess.Common;

namespace DraleDex.UIAccess.Helpers;

/// <summary>
/// Resolves logical match positions to UI Automation text ranges.
/// Uses document-start plus phrase occurrence (stable across AST/PDF modifications)
/// and context scoring instead of fragile MoveEndpointByRange duplicate scans.
/// </summary>
internal sealed class OccurrenceTextRangeResolver(
  AutomationAction automationAction,
  Func<string> fullTextProvider,
  Func<string[]> visibleTextsProvider,
  TrySelectAndVerifyTextRangeDelegate trySelectAndVerify,
  Logger logger,
  string selectionLogContext)
{
  /// <summary>
  /// Returns the top-ranked FindText hit, or the legacy offset range if ranking found nothing, or
  /// null when the document start is negative or both paths fail.
  /// </summary>
  internal IUIAutomationTextRange? ResolveTextRange(
    string phrase,
    int rangeStart,
    int rangeEnd,
    int rangeIndex,
    IUIAutomationTextPattern textPattern)
  {
    IUIAutomationTextRange? result = null;

    automationAction.Invoke().WorkerThread.ExecuteSync(() =>
    {
      var fullText = fullTextProvider();

      // A whole-document match with no phrase takes its phrase from the cached text, e.g.
      // rangeStart 10 and rangeEnd 15 give the five characters at 10 to 14; the bounds checks keep
      // the slice from throwing.
      if (string.IsNullOrEmpty(phrase) &&
          rangeIndex == AutomationConstants.DocumentRangeIndex &&
          rangeStart >= 0 && rangeEnd > rangeStart && rangeEnd <= fullText.Length)
      {
        phrase = fullText[rangeStart..rangeEnd];
      }

      var documentStart = ResolveDocumentStart(fullText, rangeStart, rangeEnd, rangeIndex, phrase);
      // A negative start comes back for empty text or an empty phrase, or when an unrecoverable
      // hint was negative; result then stays null.
      if (documentStart < 0)
        return;

      var searchPhrase = ResolveSearchPhrase(fullText, phrase, documentStart, rangeStart, rangeEnd, rangeIndex);
      // This value is only logged here; CollectRankedMatches recomputes it for its own scoring.
      var targetOccurrence = PhraseOccurrenceHelper.CountOccurrencesBefore(fullText, searchPhrase, documentStart);
      var ranked = CollectRankedMatches(fullText, searchPhrase, documentStart, textPattern);

      result = PickBestMatch(ranked);
      if (result is not null)
      {
        // ranked is already sorted by CollectRankedMatches, so its first entry is the range
        // PickBestMatch returned.
        var best = ranked[0];
        logger.Debug(
          $"[OccurrenceResolver] ResolveTextRange using FindTextOccurrence phraseLength={searchPhrase.Length} " +
          $"documentStart={documentStart} targetOccurrence={targetOccurrence} " +
          $"chosenOccurrence={best.OccurrenceIndex} chosenScore={best.ContextScore} matches={ranked.Count}");
        return;
      }

      result = TryGetTextRangeAtPositionLegacy(fullText, documentStart, searchPhrase, textPattern);
      if (result is not null)
      {
        logger.Warn(
          $"[OccurrenceResolver] ResolveTextRange FindTextOccurrence failed, using legacy offset phraseLength={searchPhrase.Length}");
        return;
      }

      logger.Warn($"[OccurrenceResolver] ResolveTextRange BOTH paths failed phraseLength={searchPhrase.Length}");
    });

    return result;
  }

  /// <summary>
  /// Tries to leave the match selected in the element, trying candidates in ranking order and then
  /// the legacy offset range last. It returns true only once a candidate passes
  /// TrySelectMatchForReplace. Any exception, such as one from a stale element, is logged at trace
  /// level and yields false.
  /// </summary>
  internal bool TrySelectForReplace(
    IUIAutomationElement element,
    int rangeStart,
    int rangeEnd,
    int rangeIndex,
    string originalPhrase)
  {
    var replaceSuccess = false;

    automationAction.Invoke().WorkerThread.ExecuteSync(() =>
    {
      try
      {
        // An element with no text pattern gets no selection, and the method returns false.
        var textPattern = TextPatternHelper.GetTextPattern(element);
        if (textPattern == null)
          return;

        var fullText = fullTextProvider();
        var documentStart = ResolveDocumentStart(fullText, rangeStart, rangeEnd, rangeIndex, originalPhrase);
        if (documentStart < 0)
          return;

        var searchPhrase = ResolveSearchPhrase(fullText, originalPhrase, documentStart, rangeStart, rangeEnd, rangeIndex);
        // Context is cut from the cached text around the resolved start, and each live selection
        // is then compared against it.
        var contextBefore = PhraseOccurrenceHelper.GetContextBefore(fullText, documentStart);
        var contextAfter = PhraseOccurrenceHelper.GetContextAfter(fullText, documentStart + searchPhrase.Length);

        foreach (var match in CollectRankedMatches(fullText, searchPhrase, documentStart, textPattern))
        {
          if (!TrySelectMatchForReplace(textPattern, searchPhrase, match.Range, contextBefore, contextAfter))
            continue;

          logger.Debug(
            $"[OccurrenceResolver] Replace selected occurrence={match.OccurrenceIndex} " +
            $"contextScore={match.ContextScore} occurrenceDistance={match.OccurrenceDistance} phraseLength={searchPhrase.Length}");
          replaceSuccess = true;
          return;
        }

        var legacyRange = TryGetTextRangeAtPositionLegacy(fullText, documentStart, searchPhrase, textPattern);
        if (legacyRange is not null && TrySelectMatchForReplace(textPattern, searchPhrase, legacyRange, contextBefore, contextAfter))
        {
          logger.Debug($"[OccurrenceResolver] Replace selected via legacy offset phraseLength={searchPhrase.Length}");
          replaceSuccess = true;
        }
      }
      catch (Exception ex)
      {
        logger.Trace(ex, "Exception in TrySelectForReplace - element may have become stale");
      }
    });

    return replaceSuccess;
  }

  /// <summary>
  /// Visible texts are fetched only for block-relative matches; for whole-document matches the
  /// helper uses offset 0 without reading them.
  /// </summary>
  private int ResolveDocumentStart(string fullText, int rangeStart, int rangeEnd, int rangeIndex, string phrase)
  {
    var visibleTexts = rangeIndex == AutomationConstants.DocumentRangeIndex
      ? Array.Empty<string>()
      : visibleTextsProvider();

    return PhraseOccurrenceHelper.ResolveDocumentStart(
      fullText,
      visibleTexts,
      rangeStart,
      rangeEnd,
      rangeIndex,
      phrase);
  }

  /// <summary>
  /// Picks the text to search for, trying each option in order. First the given phrase, if it sits
  /// exactly at documentStart. For whole-document matches, next the slice rangeStart to rangeEnd.
  /// Then a slice of the same length starting at documentStart, then a slice of the phrase's length
  /// at documentStart, and finally the phrase itself. Whitespace-only slices are skipped. Example:
  /// phrase "teh" for block range 5 to 8 resolved to documentStart 20, where the text reads "the",
  /// returns "the" from the third step.
  /// </summary>
  private string ResolveSearchPhrase(
    string fullText,
    string phrase,
    int documentStart,
    int rangeStart,
    int rangeEnd,
    int rangeIndex)
  {
    if (!string.IsNullOrEmpty(phrase) && PhraseOccurrenceHelper.PhraseAtPosition(fullText, documentStart, phrase))
      return phrase;

    if (rangeIndex == AutomationConstants.DocumentRangeIndex &&
        rangeStart >= 0 && rangeEnd > rangeStart && rangeEnd <= fullText.Length)
    {
      var extracted = fullText[rangeStart..rangeEnd];
      if (!string.IsNullOrWhiteSpace(extracted))
        return extracted;
    }

    var sliceLength = rangeEnd - rangeStart;
    if (sliceLength > 0 && documentStart >= 0 && documentStart + sliceLength <= fullText.Length)
    {
      var slice = fullText.Substring(documentStart, sliceLength);
      if (!string.IsNullOrWhiteSpace(slice))
        return slice;
    }

    if (!string.IsNullOrEmpty(phrase) && documentStart >= 0 && documentStart + phrase.Length <= fullText.Length)
    {
      var atHint = fullText.Substring(documentStart, phrase.Length);
      if (!string.IsNullOrWhiteSpace(atHint))
        return atHint;
    }

    return phrase;
  }

  /// <summary>
  /// Finds hits in document order by moving the search range's start to the end of each hit. Hits
  /// whose text differs from the phrase, even after trimming, are skipped without taking an
  /// occurrence index. Each kept hit gets a context score, plus 4 when its index equals the number
  /// of occurrences before documentStart in the cached text. Results are sorted by highest score,
  /// then smallest occurrence distance, then earliest index.
  /// </summary>
  private List<RankedMatch> CollectRankedMatches(
    string fullText,
    string phrase,
    int documentStart,
    IUIAutomationTextPattern textPattern)
  {
    var targetOccurrence = PhraseOccurrenceHelper.CountOccurrencesBefore(fullText, phrase, documentStart);
    var contextBefore = PhraseOccurrenceHelper.GetContextBefore(fullText, documentStart);
    var contextAfter = PhraseOccurrenceHelper.GetContextAfter(fullText, documentStart + phrase.Length);
    var matches = new List<RankedMatch>();

    // Working on a clone means the document range object itself is not the one whose start
    // endpoint is moved.
    var searchRange = textPattern.DocumentRange.Clone();
    // safety counts hits already handled, so the repeat check below is skipped for the first hit.
    var safety = 0;
    var occurrenceIndex = 0;
    var previousAnchor = default(double[]?);
    var previousFound = default(IUIAutomationTextRange?);

    while (true)
    {
      var found = searchRange.FindText(phrase, 0, 0);
      if (found is null)
        break;

      var anchor = CaptureRangeRect(found);
      // A provider that keeps returning the same hit would loop forever, because moving the start
      // past that hit makes no progress. A hit counts as the same when its top-left corner lies
      // within 1 unit of the last one or its endpoints are identical.
      if (safety > 0 && (IsSameRangeAnchor(previousAnchor, anchor) || IsSameRange(previousFound, found)))
      {
        logger.Warn("[OccurrenceResolver] FindText returned the same anchor repeatedly; stopping ranked collection to avoid provider loop");
        break;
      }

      previousAnchor = anchor;
      previousFound = found;

      var foundText = found.GetText(-1) ?? string.Empty;
      if (foundText != phrase && foundText.Trim() != phrase.Trim())
      {
        searchRange.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, found, TextPatternRangeEndpoint.TextPatternRangeEndpoint_End);
        safety++;
        continue;
      }

      var score = ScoreContextMatch(found, contextBefore, contextAfter);
      var occurrenceDistance = Math.Abs(occurrenceIndex - targetOccurrence);
      // Example: with two occurrences before documentStart, the kept hit at index 2 gets the
      // bonus, so a full context match there scores 8.
      if (occurrenceDistance == 0)
        score += 4;

      // A clone is stored so the kept range is a separate object from the hit used to advance the
      // search.
      matches.Add(new RankedMatch(found.Clone(), score, occurrenceIndex, occurrenceDistance));
      occurrenceIndex++;
      safety++;
      searchRange.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, found, TextPatternRangeEndpoint.TextPatternRangeEndpoint_End);
    }

    return matches
      .OrderByDescending(static m => m.ContextScore)
      .ThenBy(static m => m.OccurrenceDistance)
      .ThenBy(static m => m.OccurrenceIndex)
      .ToList();
  }

  private static IUIAutomationTextRange? PickBestMatch(List<RankedMatch> ranked)
  {
    if (ranked.Count == 0)
      return null;

    return ranked[0].Range;
  }

  /// <summary>
  /// Selects a clone of the candidate through the injected select-and-verify delegate, then reads
  /// back the first selected range. The check passes if that range's top-left corner is within 8
  /// units of the candidate's. Failing that, it passes if the text around the selection earns a
  /// context score of at least 1.
  /// </summary>
  private bool TrySelectMatchForReplace(
    IUIAutomationTextPattern textPattern,
    string originalPhrase,
    IUIAutomationTextRange textRange,
    string contextBefore,
    string contextAfter)
  {
    var expectedRect = CaptureRangeRect(textRange);
    var selectionRange = textRange.Clone();

    if (!trySelectAndVerify(textPattern, selectionRange, originalPhrase, selectionLogContext))
      return false;

    var selection = textPattern.GetSelection();
    // A missing or empty selection array means nothing ended up selected, so the candidate is
    // rejected.
    if (selection is null || selection.Length == 0)
      return false;

    var actualSelection = selection.GetElement(0);
    if (SelectionMatchesExpectedPosition(expectedRect, CaptureRangeRect(actualSelection)))
      return true;

    var score = ScoreContextMatch(actualSelection, contextBefore, contextAfter);
    if (score >= 1)
      return true;

    logger.Warn("[OccurrenceResolver] Replace selection phrase OK but position/context mismatch");
    return false;
  }

  /// <summary>
  /// Returns the bounding-rectangle array only when it holds at least one left, top, width, height
  /// group. Callers read just the first two values. Any exception yields null, which makes the
  /// position comparisons return false.
  /// </summary>
  private static double[]? CaptureRangeRect(IUIAutomationTextRange range)
  {
    try
    {
      var rect = range.GetBoundingRectangles();
      return rect is not null && rect.Length >= 4 ? rect : null;
    }
    catch
    {
      return null;
    }
  }

  private static bool SelectionMatchesExpectedPosition(double[]? expected, double[]? actual)
  {
    if (expected is null || actual is null)
      return false;

    // Only the top-left corner is compared, e.g. expected (100, 200) and actual (106, 207) match.
    const double tolerance = 8.0;
    return Math.Abs(expected[0] - actual[0]) <= tolerance &&
           Math.Abs(expected[1] - actual[1]) <= tolerance;
  }

  /// <summary>
  /// Scores 0 to 4. The before side earns 2 when its last 12 or fewer characters appear verbatim in
  /// the text around the hit, or 1 when only their last word does. The after side earns 2 for its
  /// first 12 or fewer characters, or 1 when those match only after trimming leading whitespace.
  /// Expansion is capped at 25 characters per side, which covers the 12-character needles.
  /// </summary>
  private static int ScoreContextMatch(IUIAutomationTextRange found, string contextBefore, string contextAfter)
  {
    try
    {
      var beforeLen = Math.Min(contextBefore.Length, 25);
      var afterLen = Math.Min(contextAfter.Length, 25);
      var surrounding = GetSafeSurroundingText(found, beforeLen, afterLen);
      if (string.IsNullOrEmpty(surrounding))
        return 0;

      var score = 0;

      if (beforeLen > 0)
      {
        var beforeNeedle = contextBefore[^Math.Min(12, contextBefore.Length) ..];
        if (surrounding.Contains(beforeNeedle, StringComparison.Ordinal))
          score += 2;
        else if (PhraseOccurrenceHelper.SuffixMatchesFuzzy(surrounding, beforeNeedle))
          score += 1;
      }

      if (afterLen > 0)
      {
        var afterNeedle = contextAfter[..Math.Min(12, contextAfter.Length)];
        if (surrounding.Contains(afterNeedle, StringComparison.Ordinal))
          score += 2;
        else if (surrounding.Contains(afterNeedle.TrimStart(), StringComparison.Ordinal))
          score += 1;
      }

      return score;
    }
    catch
    {
      return 0;
    }
  }

  /// <summary>
  /// Expands a clone of the hit by the requested characters on each side. If that throws or gives
  /// blank text, it falls back to the hit's own text, and to empty if even that fails.
  /// </summary>
  private static string GetSafeSurroundingText(IUIAutomationTextRange found, int beforeLen, int afterLen)
  {
    try
    {
      var expanded = found.Clone();
      if (beforeLen > 0)
        expanded.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, TextUnit.TextUnit_Character, -beforeLen);
      if (afterLen > 0)
        expanded.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, TextUnit.TextUnit_Character, afterLen);

      var text = expanded.GetText(-1) ?? string.Empty;
      if (!string.IsNullOrWhiteSpace(text))
        return text;
    }
    catch
    {
      // Expanded range may cross element boundaries and fail; use found range text only.
    }

    try
    {
      return found.GetText(-1) ?? string.Empty;
    }
    catch
    {
      return string.Empty;
    }
  }

  /// <summary>
  /// The ranges count as equal only when both start and end endpoints coincide; a null first range
  /// means no previous hit exists.
  /// </summary>
  private static bool IsSameRange(IUIAutomationTextRange? first, IUIAutomationTextRange second)
  {
    if (first is null)
      return false;

    return first.CompareEndpoints(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, second, TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start) == 0 &&
           first.CompareEndpoints(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, second, TextPatternRangeEndpoint.TextPatternRangeEndpoint_End) == 0;
  }

  private static bool IsSameRangeAnchor(double[]? first, double[]? second)
  {
    if (first is null || second is null)
      return false;

    // Rectangles whose top-left corners differ by at most 1 on each axis count as the same hit.
    const double tolerance = 1.0;
    return Math.Abs(first[0] - second[0]) <= tolerance &&
           Math.Abs(first[1] - second[1]) <= tolerance;
  }

  /// <summary>
  /// Builds a range straight from character offsets: first shifted by one for each newline before
  /// and inside the phrase, then unshifted. Example: documentStart 50 with 3 newlines before it and
  /// a 10-character phrase holding 1 newline tries 53 to 64, then 50 to 60.
  /// </summary>
  private IUIAutomationTextRange? TryGetTextRangeAtPositionLegacy(
    string fullText,
    int documentStart,
    string phrase,
    IUIAutomationTextPattern textPattern)
  {
    var actualEndPosition = documentStart + phrase.Length;
    var newlinesBeforeStart = fullText.Take(documentStart).Count(c => c == '\n');
    var phraseNewlines = phrase.Count(c => c == '\n');
    var adjustedStartPosition = documentStart + newlinesBeforeStart;
    var adjustedEndPosition = actualEndPosition + newlinesBeforeStart + phraseNewlines;

    var range = TryGetValidRange(adjustedStartPosition, adjustedEndPosition, phrase, textPattern);
    if (range is not null)
      return range;

    return TryGetValidRange(documentStart, actualEndPosition, phrase, textPattern);
  }

  private static IUIAutomationTextRange? TryGetValidRange(
    int start,
    int end,
    string phrase,
    IUIAutomationTextPattern textPattern)
  {
    // The document range index is passed because these offsets are already document-level.
    var rangeObject = TextPatternHelper.GetRangeElementWithoutFindText(start, end,
      AutomationConstants.DocumentRangeIndex, phrase, textPattern);

    if (rangeObject == null)
      return null;

    var rangeText = rangeObject.GetText(-1);
    // A range is kept only if its text equals the phrase as is or after trimming; null text is
    // rejected.
    if (rangeText != phrase && rangeText?.Trim() != phrase.Trim())
      return null;

    return rangeObject;
  }

  /// <summary>
  /// Holds one kept FindText hit, its score with any occurrence bonus, its index among kept hits,
  /// and its distance from the target occurrence.
  /// </summary>
  private sealed record RankedMatch(
    IUIAutomationTextRange Range,
    int ContextScore,
    int OccurrenceIndex,
    int OccurrenceDistance);
}
