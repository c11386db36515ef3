/*
 * String helpers over the cached document text that locate a match's document offset, count phrase
 * occurrences and cut context around a position. ResolveDocumentStart turns a block-relative
 * offset into a document offset using the visible text blocks, then falls back to occurrence
 * counting. The context helpers and SuffixMatchesFuzzy feed the resolver's context scoring.
 * Searches and comparisons are ordinal.
 */
using NLog;
using System;
using System.Linq;
using DraleDex.UIAccess.Common;

namespace DraleDex.UIAccess.Helpers;

internal static class PhraseOccurrenceHelper
{
  private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

  /// <summary>
  /// Resolves document-level start offset for a logical match.
  /// Prefers hint position, then occurrence-based search (stable after AST/PDF edits).
  /// </summary>
  internal static int ResolveDocumentStart(
    string fullText,
    string[] visibleTexts,
    int rangeStart,
    int rangeEnd,
    int rangeIndex,
    string phrase)
  {
    // Tries the hint (block offset plus rangeStart), then the position that would make the phrase
    // end at block offset plus rangeEnd, then the same occurrence number the hint implies.
    // Example: if "cat" is hinted at 30 and two "cat"s start before 30, the third occurrence is
    // returned. Otherwise the raw hint comes back, which may be negative or may not hold the
    // phrase.
    if (string.IsNullOrEmpty(fullText) || string.IsNullOrEmpty(phrase))
      return -1;

    var baseOffset = GetRangeStartOffset(fullText, visibleTexts, rangeIndex);
    var hintStart = baseOffset + rangeStart;
    var hintStartFromEnd = baseOffset + rangeEnd - phrase.Length;

    if (PhraseAtPosition(fullText, hintStart, phrase))
      return hintStart;

    if (hintStartFromEnd != hintStart && PhraseAtPosition(fullText, hintStartFromEnd, phrase))
      return hintStartFromEnd;

    var occurrenceBasedOnHint = CountOccurrencesBefore(fullText, phrase, Math.Max(hintStart, 0));
    var nthStart = FindNthPhraseStart(fullText, phrase, occurrenceBasedOnHint);

    if (nthStart >= 0)
    {
      Logger.Debug($"ResolveDocumentStart recovered via occurrence {occurrenceBasedOnHint} -> {nthStart} (hint was {hintStart})");
      return nthStart;
    }

    return hintStart;
  }

  internal static bool PhraseAtPosition(string text, int position, string phrase)
  {
    // Out-of-range positions return false instead of letting Substring throw.
    if (position < 0 || position + phrase.Length > text.Length)
      return false;

    return string.Equals(text.Substring(position, phrase.Length), phrase, StringComparison.Ordinal);
  }

  /// <summary>
  /// The index is zero-based, and occurrences never overlap because each search resumes after the
  /// previous hit, so "aa" in "aaa" has only occurrence 0.
  /// </summary>
  internal static int FindNthPhraseStart(string text, string phrase, int occurrenceIndex)
  {
    if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(phrase) || occurrenceIndex < 0)
      return -1;

    var searchFrom = 0;
    for (var i = 0; i <= occurrenceIndex; i++)
    {
      var found = text.IndexOf(phrase, searchFrom, StringComparison.Ordinal);
      if (found < 0)
        return -1;

      if (i == occurrenceIndex)
        return found;

      searchFrom = found + phrase.Length;
    }

    return -1;
  }

  /// <summary>
  /// Counts non-overlapping occurrences that start strictly before targetStart, e.g. "ab" in
  /// "abxab" before 3 gives 1.
  /// </summary>
  internal static int CountOccurrencesBefore(string text, string phrase, int targetStart)
  {
    if (targetStart <= 0 || string.IsNullOrEmpty(phrase))
      return 0;

    var count = 0;
    var searchFrom = 0;

    while (searchFrom < targetStart)
    {
      var found = text.IndexOf(phrase, searchFrom, StringComparison.Ordinal);
      if (found < 0 || found >= targetStart)
        break;

      count++;
      searchFrom = found + phrase.Length;
    }

    return count;
  }

  /// <summary>
  /// Locates each visible block in order, each one searched after the end of the previous, so
  /// repeated block texts map to successive positions. Empty blocks are skipped. An out-of-range
  /// index, a block not found, or an empty target block gives 0.
  /// </summary>
  internal static int GetRangeStartOffset(string fullText, string[] visibleTexts, int rangeIndex)
  {
    if (rangeIndex == AutomationConstants.DocumentRangeIndex)
      return 0;

    if (rangeIndex < 0 || rangeIndex >= visibleTexts.Length)
      return 0;

    var searchStart = 0;
    for (var i = 0; i <= rangeIndex; i++)
    {
      var visible = visibleTexts[i];
      if (string.IsNullOrEmpty(visible))
        continue;

      var foundAt = fullText.IndexOf(visible, searchStart, StringComparison.Ordinal);
      if (foundAt == -1)
        return 0;

      if (i == rangeIndex)
        return foundAt;

      searchStart = foundAt + visible.Length;
    }

    return 0;
  }

  /// <summary>
  /// Returns up to maxChars characters ending just before documentStart; this is empty at the
  /// document start.
  /// </summary>
  internal static string GetContextBefore(string text, int documentStart, int maxChars = 40)
  {
    if (documentStart <= 0 || string.IsNullOrEmpty(text))
      return string.Empty;

    var length = Math.Min(maxChars, documentStart);
    return text.Substring(documentStart - length, length);
  }

  /// <summary>
  /// Returns up to maxChars characters from documentEnd on; this is empty at or past the end.
  /// </summary>
  internal static string GetContextAfter(string text, int documentEnd, int maxChars = 40)
  {
    if (string.IsNullOrEmpty(text) || documentEnd >= text.Length)
      return string.Empty;

    var length = Math.Min(maxChars, text.Length - documentEnd);
    return text.Substring(documentEnd, length);
  }

  /// <summary>
  /// Returns true when the last space-separated word of suffix occurs in surrounding. An empty
  /// suffix counts as a match, but a whitespace-only one does not.
  /// </summary>
  internal static bool SuffixMatchesFuzzy(string surrounding, string suffix)
  {
    if (string.IsNullOrEmpty(suffix))
      return true;

    var words = suffix.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
      return false;

    var lastWord = words[^1];
    return surrounding.Contains(lastWord, StringComparison.Ordinal);
  }
}
