using DraleDex.UIAccess.Common.Helper;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace DraleDex.UIAccess.Helpers
{
    public static class TextHelper
    {
        // Private-Use-Area Word bullet glyphs (exposed by Outlook's
        // reader-bar RichEdit) + their trailing padding → visible "•".
        private const string PrivateUnicodeBulletPointsPattern = "[\\uE506\\uE507\\uE509]";
        private const string BulletReplacement = "• ";
        public static string ReplaceLineBreakCharacter(this string text) => text.Replace("\r", "\n");
        public static string RestoreLineBreakCharacter(this string text) => text.Replace("\n", "\r");

        public static string[] ReplaceLineBreakCharacter(this string[] texts)
        {
            for (var i = 0; i < texts.Length; i++) texts[i] = texts[i].ReplaceLineBreakCharacter();
            return texts;
        }

        /// <summary>
        /// Leading list label: a bullet glyph or a one- to three-digit
        /// ordered-list marker ("1." / "1)") followed by at least one
        /// space / tab / NBSP.  The pattern is anchored at <c>^</c>, so a
        /// mid-paragraph or trailing label is not matched.
        /// </summary>
        private static readonly Regex LeadingListLabelPattern = new Regex(
            @"^(?:[•▪●○◦·‣⁃∙\uF0A7\uF0B7*-]|\d{1,3}[.)])[ \t\u00A0]+",
            RegexOptions.Compiled);

        /// <summary>
        /// Return the number of leading UTF-16 chars consumed by a
        /// leading list-label (bullet or ordered-list marker) in
        /// <paramref name="text"/>, or 0 when there is no leading
        /// label (or <paramref name="text"/> is
        /// <see langword="null"/> / empty).  The returned length
        /// includes the trailing separator (space / tab / NBSP,
        /// possibly multiple).
        /// <para>
        /// Examples:
        /// </para>
        /// <code>
        /// • CAR         → 2   ("•" + " ")
        /// 1. CAR        → 3   ("1." + " ")
        /// 12) CAR       → 4   ("12)" + " ")
        /// - CAR         → 2
        /// * CAR         → 2
        /// CAR           → 0   (no leading label)
        /// null          → 0
        /// </code>
        /// </summary>
        public static int GetLeadingListLabelLength(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            var match = LeadingListLabelPattern.Match(text);
            return match.Success ? match.Length : 0;
        }

        /// <summary>
        /// Strip an echoed leading list label from
        /// <paramref name="replacement"/> when
        /// <paramref name="originalPhrase"/> also carries a
        /// leading label.  Otherwise
        /// (<paramref name="originalPhrase"/> has no label, or
        /// <paramref name="replacement"/> has no label) the
        /// replacement is returned unchanged.
        /// <para>
        /// Examples:
        /// </para>
        /// <code>
        /// original:    "• CAR"
        /// replacement: "• Car"      → "Car"      (• echo stripped)
        /// original:    "1. CAR"
        /// replacement: "1. Car"     → "Car"      (1. echo stripped)
        /// original:    "• CAR"
        /// replacement: "Sure: CAR"  → "Sure: CAR" (no label → unchanged)
        /// original:    "CAR"
        /// replacement: "• Car"      → "• Car"    (original no label)
        /// </code>
        /// </summary>
        public static string StripEchoedLeadingListLabel(string originalPhrase, string replacement)
        {
            if (GetLeadingListLabelLength(originalPhrase) == 0) return replacement;
            var replacementLabelLen = GetLeadingListLabelLength(replacement);
            return replacementLabelLen == 0
                ? replacement
                : replacement.Substring(replacementLabelLen);
        }

        public readonly record struct NormalizationResult(
            string NormalizedText,
            int[] NormalizedToRaw);

        private static bool IsBulletGlyph(char c) =>
            c == '\uE506' || c == '\uE507' || c == '\uE509';

        public static NormalizationResult NormalizeWithMap(string rawProviderText)
        {
            rawProviderText ??= string.Empty;
            var rawLen = rawProviderText.Length;
            if (rawLen > 0 && rawProviderText[rawLen - 1] == ' ') rawLen--;

            var sb = new StringBuilder(rawLen + 8);
            var map = new List<int>(rawLen + 8);
            var i = 0;
            while (i < rawLen)
            {
                // Mirrors ReplacePrivateUnicodeBulletPoints: single PUA glyph
                // becomes "• " (2 chars), every output char records the
                // same raw offset. Following spaces/tabs are consumed
                // on the raw side (the pattern already emits "• ", so the
                // original trailing run disappears entirely).
                var ch = rawProviderText[i];
                if (IsBulletGlyph(ch))
                {
                    sb.Append('•');
                    map.Add(i);
                    sb.Append(' ');
                    map.Add(i);
                    i++;
                    while (i < rawLen && (rawProviderText[i] == ' ' || rawProviderText[i] == '\t')) i++;
                    continue;
                }

                sb.Append(ch);
                map.Add(i);
                i++;
            }

            // Trailing sentinel so callers can resolve `normStart + normLength`
            // mid-string offsets back to a raw index without clamping.
            map.Add(rawLen);
            return new NormalizationResult(sb.ToString(), map.ToArray());
        }

        public static NormalizationResult CreateIdentityMap(string rawProviderText)
        {
            rawProviderText ??= string.Empty;
            var map = new int[rawProviderText.Length + 1];
            for (var i = 0; i < map.Length; i++) map[i] = i;
            return new NormalizationResult(rawProviderText, map);
        }

        /// <summary>
        /// Identity map for surfaces with no provider-text
        /// pre-normalization.  The provider text is returned
        /// unchanged together with an index map where every
        /// normalized offset equals its raw offset.
        /// </summary>
        public static NormalizationResult CreateIdentityNormalization(string text) =>
            CreateIdentityMap(text);

        public static string RemoveLineEndings(this string text) => text.Replace("\r", string.Empty);

        public static string[] RemoveLineEndings(this string[] texts)
        {
            for (var i = 0; i < texts.Length; i++) texts[i] = texts[i].RemoveLineEndings();
            return texts;
        }

        /// <summary>
        /// Replace Word's Private-Use-Area bullet glyphs (U+E506 / U+E507 /
        /// U+E509) plus their trailing spaces / tabs with a normal "• " so
        /// the visible text compares correctly.
        /// </summary>
        public static string ReplacePrivateUnicodeBulletPoints(this string text) =>
            Regex.Replace(text, PrivateUnicodeBulletPointsPattern + @"[ \t]*", BulletReplacement);

        /// <summary>
        /// Slack (and other) WYSIWYG editors encode list bullets in the
        /// provider text as private-Unicode bullet glyphs before the
        /// visible text.  Each glyph becomes "• " and its following
        /// spaces/tabs are consumed.
        /// </summary>
        public static string NormalizeSlackProviderText(this string rawProviderText) =>
            NormalizeSlackProviderTextWithMap(rawProviderText).NormalizedText;

        /// <summary>
        /// Same as <see cref="NormalizeSlackProviderText"/> but also returns a
        /// normalized-index → raw-index map.
        /// <para>
        /// Each output char records the raw position that "owns" (represents)
        /// it.  Consumed filler (bullet padding) is simply dropped — there is
        /// no output char to anchor to it.  A digit-prefixed list marker at
        /// the start of a line that is directly followed by a letter
        /// ("1.CARS") gets a space inserted after its separator.
        /// </para>
        /// </summary>
        public static NormalizationResult NormalizeSlackProviderTextWithMap(string rawProviderText)
        {
            rawProviderText ??= string.Empty;
            var rawEnd = rawProviderText.Length;
            if (rawEnd > 0 && rawProviderText[rawEnd - 1] == ' ') rawEnd--;

            var sb = new StringBuilder(rawEnd + 8);
            var map = new List<int>(rawEnd + 8);
            var i = 0;
            // True while i is at the start of a line, i.e. directly after
            // a line break (or at the very beginning).  Digit-prefixed
            // markers are only list items at line-start position — a digit
            // mid-line must stay verbatim.
            var atLineStart = true;
            while (i < rawEnd)
            {
                var ch = rawProviderText[i];
                if (IsSlackBulletGlyph(ch))
                {
                    AppendMapped(sb, map, '•', i);
                    AppendMapped(sb, map, ' ', i);
                    i++;
                    while (i < rawEnd && (rawProviderText[i] == ' ' || rawProviderText[i] == '\t')) i++;
                    atLineStart = false;
                    continue;
                }
                if (atLineStart &&
                    TryNormalizeNumberedListMarker(rawProviderText, rawEnd, ref i, sb, map))
                {
                    atLineStart = false;
                    continue;
                }

                AppendMapped(sb, map, ch, i);
                atLineStart = ch == '\n' || ch == '\r';
                i++;
            }

            // Trailing sentinel: `map[normLen] = rawEnd` (= rawProviderText.Length
            // when no trailing space was trimmed), so callers can resolve
            // `normStart + normLength` by indexing directly — no clamping required.
            map.Add(rawEnd);
            return new NormalizationResult(sb.ToString(), map.ToArray());
        }

        private static bool IsSlackBulletGlyph(char c) =>
            c == '\uE506' || c == '\uE507' || c == '\uE509';

        /// <summary>
        /// At position <paramref name="i"/> of <paramref name="raw"/>, a digit
        /// run followed by "." or ")" and directly by a letter ("1.CARS") is
        /// copied verbatim and a space (mapped to the separator) is inserted
        /// after the separator.  Returns false when the separator is missing
        /// or not directly followed by a letter (e.g. "1. CARS" or
        /// "800-555-1234" — left to the normal copy pass).
        /// </summary>
        private static bool TryNormalizeNumberedListMarker(
            string raw, int rawEnd, ref int i, StringBuilder sb, List<int> map)
        {
            if (!char.IsDigit(raw[i])) return false;
            var j = i;
            while (j < rawEnd && char.IsDigit(raw[j])) j++;
            if (j >= rawEnd || (raw[j] != ')' && raw[j] != '.')) return false;
            var sep = j;
            j++;
            if (j >= rawEnd || !char.IsLetter(raw[j])) return false;
            while (i <= sep)
            {
                AppendMapped(sb, map, raw[i], i);
                i++;
            }
            // Caller resumes at the char after the separator; the copy
            // pass then appends the item text with real raw indexes.
            AppendMapped(sb, map, ' ', sep);
            return true;
        }

        private static void AppendMapped(StringBuilder sb, List<int> map, char c, int rawIndex)
        {
            sb.Append(c);
            map.Add(rawIndex);
        }

        /// <summary>
        /// Strip the trailing original message (matched via
        /// <paramref name="originalMessageRegexList"/>) from the provider
        /// text, then normalize its line endings to '\n' while building a
        /// normalized → raw index map.
        /// </summary>
        /// <remarks>
        /// The normalized->raw map for the stripped result ends at the
        /// stripped length so any caller anchoring a mid-string offset
        /// back to a raw index resolves cleanly.
        /// </remarks>
        public static NormalizationResult NormalizeOutlookProviderTextWithMap(string rawProviderText,
            System.Collections.Generic.List<string> originalMessageRegexList)
        {
            rawProviderText ??= string.Empty;
            var rawStripped = StringHelper.RemoveOriginalMessage(rawProviderText, originalMessageRegexList);
            var rawLen = rawProviderText.StartsWith(rawStripped, System.StringComparison.Ordinal)
                ? rawStripped.Length
                : rawProviderText.Length;
            var sb = new StringBuilder(rawLen);
            var map = new List<int>(rawLen + 1);

            var i = 0;
            while (i < rawLen)
            {
                // Collapse a two-char "\r\n" sequence to a single '\n'
                // so the rest of the pipeline sees one logical line break.
                var c = rawProviderText[i];
                if (c == '\r' && i + 1 < rawLen && rawProviderText[i + 1] == '\n')
                {
                    sb.Append('\n');
                    map.Add(i);
                    i += 2;
                    continue;
                }
                AppendMapped(sb, map, IsLineEnding(c) ? '\n' : c, i);
                i++;
            }
            map.Add(rawLen);
            return new NormalizationResult(sb.ToString(), map.ToArray());
        }

        private static bool IsLineEnding(char c) =>
            c == '\n' || c == '\r' || c == '\u000C' || c == '\u0085' || c == '\u2028' || c == '\u2029';
    }
}
