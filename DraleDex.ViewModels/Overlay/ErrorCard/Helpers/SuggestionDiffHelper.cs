/*
 * Compares a flagged phrase with its first suggested fix at the token level and returns a display
 * record split into a shared prefix, the changed middle and a shared suffix, plus a change type.
 * Both strings are cut into tokens by WordTokens. Matching tokens are then stripped from the
 * front, and afterwards from the back without crossing into the prefix. Which side still has
 * leftover tokens picks the branch: both sides gives a change shown from the fix, the fix alone
 * gives an addition, and the original alone gives a deletion. TypeFromChange then labels the
 * change using IsWordLike and whitespace checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.ErrorCard;

namespace DraleDex.ViewModels.Overlay.ErrorCard.Helpers
{
    public static class SuggestionDiffHelper
    {
        public static SuggestionDisplay DiffAndClassifySuggestions(MainError error)
        {
            string originalPhrase = error?.CoreError?.OriginalPhrase ?? string.Empty;
            string firstFix = error?.CoreError?.Fixes?.FirstOrDefault()?.Value ?? string.Empty;
            // With no fix, the whole original phrase becomes the change with an empty prefix and
            // suffix, and it is classified as a deletion.
            if (string.IsNullOrEmpty(firstFix))
            {
                return new SuggestionDisplay
                {
                    Type = TypeFromChange(originalPhrase, false),
                    Change = originalPhrase
                };
            }

            List<string> originalTokens = WordTokens(originalPhrase);
            List<string> fixTokens = WordTokens(firstFix);

            // Counts leading tokens that are ordinally equal. For "the cat sat" against "the dog
            // sat", the tokens are [the, " ", cat, " ", sat] and [the, " ", dog, " ", sat], so
            // prefixCount is 2.
            int prefixCount = 0;
            int minLength = Math.Min(originalTokens.Count, fixTokens.Count);
            while (prefixCount < minLength && StringComparer.Ordinal.Equals(originalTokens[prefixCount], fixTokens[prefixCount]))
                prefixCount++;

            int originalSuffixStart = originalTokens.Count - 1;
            int fixSuffixStart = fixTokens.Count - 1;
            // Both indexes stop at prefixCount so that no token is counted in both the prefix and
            // the suffix. In the example, "sat" and " " match, and the scan stops at index 2,
            // where "cat" differs from "dog".
            while (originalSuffixStart >= prefixCount && fixSuffixStart >= prefixCount && StringComparer.Ordinal.Equals(originalTokens[originalSuffixStart], fixTokens[fixSuffixStart]))
            {
                originalSuffixStart--;
                fixSuffixStart--;
            }

            // An index still at or above prefixCount means that side has unmatched tokens. In the
            // example both are true, giving change "dog" and removedChange "cat".
            bool hasOriginalChange = originalSuffixStart >= prefixCount;
            bool hasFixChange = fixSuffixStart >= prefixCount;

            if (hasFixChange && hasOriginalChange)
            {
                string change = ConcatRange(fixTokens, prefixCount, fixSuffixStart);
                string removedChange = ConcatRange(originalTokens, prefixCount, originalSuffixStart);
                // The prefix and suffix are read from the fix tokens, which equal the original's
                // there. When prefixCount is 0 the range ends at -1, and ConcatRange returns
                // empty.
                string commonPrefix = ConcatRange(fixTokens, 0, prefixCount - 1);
                string commonSuffix = ConcatRange(fixTokens, fixSuffixStart + 1, fixTokens.Count - 1);

                return new SuggestionDisplay
                {
                    Type = TypeFromChange(change, true, removedChange),
                    CommonPrefix = commonPrefix,
                    Change = change,
                    CommonSuffix = commonSuffix
                };
            }

            if (hasFixChange)
            {
                string change = ConcatRange(fixTokens, prefixCount, fixSuffixStart);
                string commonPrefix = ConcatRange(fixTokens, 0, prefixCount - 1);
                string commonSuffix = ConcatRange(fixTokens, fixSuffixStart + 1, fixTokens.Count - 1);
                // Only this branch trims. A change containing any non-whitespace is trimmed, while
                // a pure-whitespace change keeps its spaces so it classifies as a whitespace
                // addition.
                change = NormalizeChangeForDisplay(change);
                return new SuggestionDisplay
                {
                    Type = TypeFromChange(change, true),
                    CommonPrefix = commonPrefix,
                    Change = change,
                    CommonSuffix = commonSuffix
                };
            }

            if (hasOriginalChange)
            {
                string change = ConcatRange(originalTokens, prefixCount, originalSuffixStart);
                string commonPrefix = ConcatRange(originalTokens, 0, prefixCount - 1);
                string commonSuffix = ConcatRange(originalTokens, originalSuffixStart + 1, originalTokens.Count - 1);
                return new SuggestionDisplay
                {
                    Type = TypeFromChange(change, false),
                    CommonPrefix = commonPrefix,
                    Change = change,
                    CommonSuffix = commonSuffix
                };
            }
            // Reached only when the token lists are identical, so the display is left at its
            // defaults.
            return new SuggestionDisplay();
        }

        private static SuggestionType TypeFromChange(string change, bool isAddition, string removedChange = null)
        {
            // Replacement needs both the added and the removed text to be word-like. Otherwise the
            // added text alone decides the type through the checks below.
            if (isAddition && removedChange != null && IsWordLike(change) && IsWordLike(removedChange))
                return SuggestionType.Replacement;

            bool isWordLike = IsWordLike(change);
            if (string.IsNullOrWhiteSpace(change))
            {
                if (!isAddition)
                    return SuggestionType.SpaceRemoval;
                else
                    return SuggestionType.SpaceAddition;
            }
            if (!isWordLike)
            {
                if (!isAddition)
                    return SuggestionType.PunctuationRemoval;
                else
                    return SuggestionType.PunctuationAddition;
            }
            if (!isAddition)
                return SuggestionType.WordRemoval;

            return SuggestionType.WordAddition;
        }

        private static bool IsWordLike(string inputString)
        {
            if (string.IsNullOrEmpty(inputString))
                return false;
            foreach (char c in inputString)
            {
                if (char.IsWhiteSpace(c))
                    continue;
                // Whitespace is skipped, so " ," is not word-like but " a" is. Any non-whitespace
                // character that is neither punctuation nor a symbol counts as word-like.
                if (char.IsLetterOrDigit(c) || !char.IsPunctuation(c) && !char.IsSymbol(c))
                    return true;
            }
            return false;
        }

        private static string NormalizeChangeForDisplay(string change)
        {
            if (string.IsNullOrEmpty(change))
                return change;
            foreach (char ch in change)
            {
                if (!char.IsWhiteSpace(ch))
                    return change.Trim();
            }
            return change;
        }

        private static string ConcatRange(List<string> tokens, int start, int end)
        {
            // Covers a range that ends before it starts, such as an empty prefix or suffix, as
            // well as an empty list.
            if (start > end || tokens.Count == 0)
                return string.Empty;
            int totalLength = 0;
            for (int i = start; i <= end; i++)
                totalLength += tokens[i].Length;
            var sb = new StringBuilder(totalLength);
            for (int i = start; i <= end; i++)
                sb.Append(tokens[i]);
            return sb.ToString();
        }

        private static List<string> WordTokens(string originalString)
        {
            var tokens = new List<string>();
            if (string.IsNullOrEmpty(originalString))
                return tokens;
            // Alternatives, in order: a letter followed by letters, marks, digits, apostrophes or
            // hyphens; a digit run; a whitespace run; or any single other character. So "don't,"
            // gives "don't" and ",". The Regex is rebuilt on every call.
            var regex = new Regex(
                @"\p{L}[\p{L}\p{M}\p{N}'-]*|\p{N}+|[\s]+|[^\p{L}\p{N}\s]",
                RegexOptions.Compiled);
            foreach (Match match in regex.Matches(originalString))
            {
                tokens.Add(match.Value);
            }
            return tokens;
        }
    }
}
