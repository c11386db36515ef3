/*
 * Turns a checker error and its first fix into display data for overlay suggestion cards and
 * sidebar entries. Both public entry points go through ClassifySuggestion, which tries the
 * recommendation path first (gated by the login and premium flags) and otherwise diffs the
 * original phrase against the first fix token by token. The diff splits both strings with one
 * regex, strips the shared leading and trailing tokens, and classifies what is left as a
 * replacement, addition or removal of words, punctuation or space. The sidebar entry point also
 * picks a replacement granularity from word counts and splits the error's long context around its
 * highlighted span.
 */
using DraleDex.Common.Models.AssistantSidebar;
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.Common.Models.ErrorCard;
using System.Text.RegularExpressions;

namespace DraleDex.ViewModels.Overlay.Helpers;

public static class SuggestionDiffHelper
{
    private const string ContextStartTag = "<lt-em>";
    private const string ContextEndTag = "</lt-em>";

    /// <summary>
    /// Splits text into words that start with a letter, digit runs, whitespace runs and single
    /// other characters. Every character falls into one of these alternatives, so joining all
    /// tokens in order rebuilds the input exactly, which ConcatRange relies on to produce prefix,
    /// change and suffix text.
    /// </summary>
    private static readonly Regex RegexWordToken = new Regex(
        "\\p{L}[\\p{L}\\p{M}\\p{N}'-]*|\\p{N}+|[\\s]+|[^\\p{L}\\p{N}\\s]",
        RegexOptions.Compiled);

    /// <summary>
    /// Both flags default to true, so callers that omit them never get the Login or GetPremium
    /// cards for a recommendation.
    /// </summary>
    public static SuggestionDisplay DiffAndClassifySuggestions(
        MainError error,
        bool isUserLoggedIn = true,
        bool isPremium = true)
    {
        var classification = ClassifySuggestion(error, isUserLoggedIn, isPremium, forSidebar: false);
        return classification.Suggestion;
    }

    public static SidebarSuggestionDisplay DiffAndClassifySidebarGCSuggestions(
        MainError error,
        bool isUserLoggedIn = true,
        bool isPremium = true)
    {
        var classification = ClassifySuggestion(error, isUserLoggedIn, isPremium, forSidebar: true);
        // Non-recommendation errors always show context; recommendations show it only when
        // ShouldShowRecommendationContext finds a short phrase or fix.
        var showContext = error?.CoreError?.IsRecommendation != true || ShouldShowRecommendationContext(error);
        string contextPrefix;
        string contextSuffix;
        if (showContext)
        {
            (contextPrefix, contextSuffix) = SplitContext(error?.CoreError?.LongContextPhrase ?? string.Empty);
        }
        else
        {
            contextPrefix = string.Empty;
            contextSuffix = string.Empty;
        }

        // TextToReplace is filled only for Replacement suggestions. Diff entries whose Removed
        // flag is true are left out, and a missing list becomes empty.
        return new SidebarSuggestionDisplay
        {
            Suggestion = classification.Suggestion,
            ReplacementType = classification.ReplacementType,
            TextToReplace = classification.Suggestion.Type == SuggestionType.Replacement
                ? error?.CoreError?.OriginalPhrase ?? string.Empty
                : string.Empty,
            ShowContext = showContext,
            ContextPrefix = contextPrefix,
            ContextSuffix = contextSuffix,
            TextDiffs = error?.CoreError?.Rule.TextDiffs?
                            .Where(d => d?.Removed != true)
                            .ToList()
                        ?? new List<TextDiff>(),
        };
    }

    private static bool ShouldShowRecommendationContext(MainError error)
    {
        var coreError = error?.CoreError;
        if (coreError?.IsRecommendation != true)
        {
            return false;
        }

        var originalWordCount = CountWords(coreError.OriginalPhrase ?? string.Empty);
        var firstFixWordCount = CountWords(coreError.Fixes?.FirstOrDefault()?.Value ?? string.Empty);
        // For example, an original phrase of "very big" (2 words) shows context even if the fix
        // runs to ten words, while five words replaced by four hide it.
        return originalWordCount <= 2 || firstFixWordCount <= 2;
    }

    private readonly record struct SuggestionClassificationResult(
        SuggestionDisplay Suggestion,
        SidebarReplacementType ReplacementType);

    private static SuggestionClassificationResult ClassifySuggestion(MainError error, bool isUserLoggedIn, bool isPremium, bool forSidebar)
    {
        // A null recommendation result, including a recommendation whose issue type or diff list
        // does not qualify, falls back to the plain text diff.
        var recommendation = TryClassifyRecommendation(error, isUserLoggedIn, isPremium);
        return recommendation ?? ClassifyTextChange(error, forSidebar);
    }

    private static SuggestionClassificationResult? TryClassifyRecommendation(MainError error, bool isUserLoggedIn, bool isPremium)
    {
        var coreError = error?.CoreError;
        if (coreError?.IsRecommendation != true)
        {
            return null;
        }

        // The login and premium checks come before the issue-type check, so any error flagged as a
        // recommendation is gated, even one that would otherwise fall back to the text diff.
        if (!isUserLoggedIn)
        {
            return CreateSpecialResult(SuggestionType.Login);
        }

        if (!isPremium)
        {
            return CreateSpecialResult(SuggestionType.GetPremium);
        }

        // The issue type is compared without regard to case, and a null or empty TextDiffs list
        // also sends the error to the text diff.
        if (!string.Equals(coreError.Rule.IssueType, "RECOMMENDATION", StringComparison.OrdinalIgnoreCase) ||
            coreError.Rule.TextDiffs is not { Count: > 0 })
        {
            return null;
        }

        var suggestion = new SuggestionDisplay
        {
            Type = SuggestionType.RecommendationSenetenceLevel,
            Change = coreError.Fixes?.FirstOrDefault()?.Value ?? string.Empty,
        };

        return new SuggestionClassificationResult(suggestion, SidebarReplacementType.None);
    }

    private static SuggestionClassificationResult CreateSpecialResult(SuggestionType type)
    {
        return new SuggestionClassificationResult(
            new SuggestionDisplay { Type = type },
            SidebarReplacementType.None);
    }

    private static SuggestionClassificationResult ClassifyTextChange(MainError error, bool forSidebar)
    {
        var originalPhrase = error?.CoreError?.OriginalPhrase ?? string.Empty;
        var fixValue = error?.CoreError?.Fixes?.FirstOrDefault()?.Value ?? string.Empty;

        // With no fix, the whole original phrase counts as removed: "," gives PunctuationRemoval
        // and a word gives WordRemoval.
        if (string.IsNullOrEmpty(fixValue))
        {
            return new SuggestionClassificationResult(
                new SuggestionDisplay
                {
                    Type = TypeFromChange(originalPhrase, isAddition: false),
                    Change = originalPhrase,
                },
                SidebarReplacementType.None);
        }

        var originalTokens = WordTokens(originalPhrase);
        var fixTokens = WordTokens(fixValue);
        // Example: "teh cat" gives ["teh"," ","cat"] and "the cat" gives ["the"," ","cat"]; the
        // first difference is at 0, and the suffix scan matches "cat" and " " and then stops with
        // both last indexes at 0.
        var firstDiffIndex = FindFirstDifferentToken(originalTokens, fixTokens);
        var (originalLastDiff, fixLastDiff) = FindLastDifferentTokens(originalTokens, fixTokens, firstDiffIndex);

        // An index below firstDiffIndex means that side has no differing tokens, so its changed
        // range is empty.
        var hasOriginalChange = originalLastDiff >= firstDiffIndex;
        var hasFixChange = fixLastDiff >= firstDiffIndex;
        // Continuing the example, change is "the", removedChange is "teh", the prefix is empty and
        // the suffix is " cat". The overlay type is Replacement because both sides are word-like,
        // and the sidebar type is FullWord.
        if (hasFixChange && hasOriginalChange)
        {
            var change = ConcatRange(fixTokens, firstDiffIndex, fixLastDiff);
            var removedChange = ConcatRange(originalTokens, firstDiffIndex, originalLastDiff);
            // firstDiffIndex - 1 can be -1; ConcatRange then returns an empty prefix because start
            // is greater than end.
            var commonPrefix = ConcatRange(fixTokens, 0, firstDiffIndex - 1);
            var commonSuffix = ConcatRange(fixTokens, fixLastDiff + 1, fixTokens.Count - 1);
            var type = forSidebar ? SuggestionType.Replacement : TypeFromChange(change, isAddition: true, removedChange: removedChange);

            return new SuggestionClassificationResult(
                new SuggestionDisplay
                {
                    Type = type,
                    CommonPrefix = commonPrefix,
                    Change = change,
                    CommonSuffix = commonSuffix,
                },
                forSidebar ? ClassifySidebarReplacement(change, removedChange) : SidebarReplacementType.None);
        }

        // Pure insertion: "a cat" against "a big cat" leaves fix tokens 2..2, so the change is
        // "big", the prefix is "a " and the suffix is " cat".
        if (hasFixChange)
        {
            var change = ConcatRange(fixTokens, firstDiffIndex, fixLastDiff);
            return new SuggestionClassificationResult(
                new SuggestionDisplay
                {
                    Type = TypeFromChange(NormalizeChangeForDisplay(change), isAddition: true),
                    CommonPrefix = ConcatRange(fixTokens, 0, firstDiffIndex - 1),
                    Change = NormalizeChangeForDisplay(change),
                    CommonSuffix = ConcatRange(fixTokens, fixLastDiff + 1, fixTokens.Count - 1),
                },
                SidebarReplacementType.None);
        }

        // Pure deletion: the prefix and suffix come from the original tokens, because the removed
        // text appears only there.
        if (hasOriginalChange)
        {
            var removed = ConcatRange(originalTokens, firstDiffIndex, originalLastDiff);
            return new SuggestionClassificationResult(
                new SuggestionDisplay
                {
                    Type = TypeFromChange(removed, isAddition: false),
                    CommonPrefix = ConcatRange(originalTokens, 0, firstDiffIndex - 1),
                    Change = removed,
                    CommonSuffix = ConcatRange(originalTokens, originalLastDiff + 1, originalTokens.Count - 1),
                },
                SidebarReplacementType.None);
        }

        // Reached when both token lists are equal, for example two identical phrases, and it
        // yields a default display.
        return new SuggestionClassificationResult(new SuggestionDisplay(), SidebarReplacementType.None);
    }

    private static int FindFirstDifferentToken(IReadOnlyList<string> originalTokens, IReadOnlyList<string> fixTokens)
    {
        // The scan is bounded by the shorter list, so when one phrase is a prefix of the other the
        // result is that shorter length.
        var maxCommonPrefixLength = Math.Min(originalTokens.Count, fixTokens.Count);
        var firstDiffIndex = 0;
        while (firstDiffIndex < maxCommonPrefixLength &&
               StringComparer.Ordinal.Equals(originalTokens[firstDiffIndex], fixTokens[firstDiffIndex]))
        {
            firstDiffIndex++;
        }

        return firstDiffIndex;
    }

    private readonly record struct DifferentTokenBounds(int OriginalIndex, int FixIndex);

    /// <summary>
    /// Walks both lists backward from their ends while tokens match. It stops at firstDiffIndex so
    /// the shared suffix never overlaps the shared prefix, even when one list is much shorter.
    /// </summary>
    private static DifferentTokenBounds FindLastDifferentTokens(
        IReadOnlyList<string> originalTokens,
        IReadOnlyList<string> fixTokens,
        int firstDiffIndex)
    {
        var originalLastDiff = originalTokens.Count - 1;
        var fixLastDiff = fixTokens.Count - 1;
        while (originalLastDiff >= firstDiffIndex &&
               fixLastDiff >= firstDiffIndex &&
               StringComparer.Ordinal.Equals(originalTokens[originalLastDiff], fixTokens[fixLastDiff]))
        {
            originalLastDiff--;
            fixLastDiff--;
        }

        return new DifferentTokenBounds(originalLastDiff, fixLastDiff);
    }

    private static SidebarReplacementType ClassifySidebarReplacement(string addedChange, string removedChange)
    {
        // For example, "the" for "teh" gives 1 and 1, so FullWord; "a lot" for "alot" adds 2
        // words, so Phrase. A single added word that replaces only punctuation (0 removed words)
        // also gives FullWord.
        var addedWordCount = CountWords(addedChange);
        var removedWordCount = CountWords(removedChange);

        // Sel replacements only apply when exactly one word replaces at most two words.
        if (addedWordCount != 1 || removedWordCount > 2)
        {
            return SidebarReplacementType.Phrase;
        }

        return SidebarReplacementType.FullWord;
    }

    private static int CountWords(string value)
    {
        // Only word-like tokens count, so "a big, cat" has 3 words; spaces and the comma are
        // skipped.
        return WordTokens(value).Count(IsWordLike);
    }

    /// <summary>
    /// Returns the text before the highlighted span and the text after it, and drops the span
    /// itself.
    /// </summary>
    private static (string Context, string SuggestionContext) SplitContext(string context)
    {
        if (string.IsNullOrEmpty(context))
        {
            return (string.Empty, string.Empty);
        }

        // Decoding comes first, so an entity-encoded highlight tag is still found by the search
        // below.
        context = System.Net.WebUtility.HtmlDecode(context);

        var startIndex = context.IndexOf(ContextStartTag, StringComparison.OrdinalIgnoreCase);
        if (startIndex < 0)
        {
            return SplitPipeDelimitedContext(context);
        }

        var tagContentStart = startIndex + ContextStartTag.Length;
        var endTagIndex = context.IndexOf(ContextEndTag, tagContentStart, StringComparison.OrdinalIgnoreCase);
        if (endTagIndex >= 0)
        {
            var context_ = context[..startIndex];
            var afterClosing = endTagIndex + ContextEndTag.Length;
            return (context_, context[afterClosing..]);
        }

        return (context, string.Empty);
    }

    private static (string Context, string SuggestionContext) SplitPipeDelimitedContext(string context)
    {
        var leftPipe = context.IndexOf('|');
        if (leftPipe < 0)
        {
            return (context, string.Empty);
        }

        var rightPipe = context.IndexOf('|', leftPipe + 1);
        if (rightPipe >= 0)
        {
            var beforeSuggestion = context[..leftPipe];
            var afterClosing = rightPipe + 1;

            return (beforeSuggestion, context.Substring(afterClosing, context.Length - afterClosing));
        }

        return (context, string.Empty);
    }

    private static SuggestionType TypeFromChange(string change, bool isAddition, string? removedChange = null)
    {
        // A removedChange value marks a two-sided diff, which counts as a replacement only when
        // both sides contain a word-like character. A comma swapped for a period instead falls
        // through to PunctuationAddition.
        if (isAddition && removedChange is not null && IsWordLike(change) && IsWordLike(removedChange))
        {
            return SuggestionType.Replacement;
        }

        // An empty change also lands here, so an empty removal is reported as SpaceRemoval.
        if (string.IsNullOrWhiteSpace(change))
        {
            return isAddition ? SuggestionType.SpaceAddition : SuggestionType.SpaceRemoval;
        }

        if (!IsWordLike(change))
        {
            return isAddition ? SuggestionType.PunctuationAddition : SuggestionType.PunctuationRemoval;
        }

        return isAddition ? SuggestionType.WordAddition : SuggestionType.WordRemoval;
    }

    private static bool IsWordLike(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return false;
        }

        foreach (var c in value)
        {
            // A character counts as word-like if it is not whitespace and is either a letter or
            // digit or neither punctuation nor a symbol. So "'s" is word-like through the s, while
            // "--" and "$" are not.
            if (!char.IsWhiteSpace(c) && (char.IsLetterOrDigit(c) || (!char.IsPunctuation(c) && !char.IsSymbol(c))))
            {
                return true;
            }
        }

        return false;
    }

    private static string NormalizeChangeForDisplay(string change)
    {
        if (string.IsNullOrEmpty(change))
        {
            return change;
        }

        // If it has no non-space character, it's an empty add
        return change.Any(character => !char.IsWhiteSpace(character))
            ? change.Trim()
            : change;
    }

    /// <summary>
    /// start and end are inclusive token indexes. The first loop totals the lengths so the builder
    /// is allocated once at the final size.
    /// </summary>
    private static string ConcatRange(IReadOnlyList<string> tokens, int start, int end)
    {
        if (start > end || tokens.Count == 0)
        {
            return string.Empty;
        }

        var size = 0;
        for (var i = start; i <= end; i++)
        {
            size += tokens[i].Length;
        }

        var builder = new System.Text.StringBuilder(size);
        for (var i = start; i <= end; i++)
        {
            builder.Append(tokens[i]);
        }

        return builder.ToString();
    }

    /// <summary>
    /// An empty or null input gives an empty list, which makes FindFirstDifferentToken return 0 and
    /// treats the other side as fully added or removed.
    /// </summary>
    private static List<string> WordTokens(string value)
    {
        var tokens = new List<string>();
        if (string.IsNullOrEmpty(value))
        {
            return tokens;
        }

        var matches = RegexWordToken.Matches(value);
        foreach (Match match in matches)
        {
            tokens.Add(match.Value);
        }

        return tokens;
    }
}
