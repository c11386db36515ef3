using System;
using DraleDex.UIAccess.Helpers;

namespace DraleDex.UIAccess.AppArchetypes
{
    /// <summary>
    /// Mapping from offsets into the full text (Word's text with "\r" as "\n") back to Word ranges.
    /// </summary>
    internal partial class WordArchetypeV2
    {
        /// <summary>
        /// The Word range holding the phrase at [start, end) of <see cref="BaseAppArchetype._fullText"/>, or null when no
        /// range whose text is the phrase can be found. With windowAware, the last resolved sentence (the window the
        /// assistant works on) is tried first. The mapping strategy that worked is kept for the next call.
        /// Call under the Word lock.
        /// </summary>
        private NetOffice.WordApi.Range? FullTextRangeToWordRange(int start, int end, string phrase, bool windowAware)
        {
            if (_wordDoc == null || start < 0 || end < start)
            {
                return null;
            }

            var expected = TextHelper.RestoreLineBreakCharacter(phrase);

            if (windowAware && _lastSentenceWordRange is (int windowStart, int windowEnd))
            {
                var windowRange = _wordDoc.Range(windowStart, windowEnd);
                if (windowRange.Text == expected)
                {
                    Logger.Debug("FullTextRangeToWordRange: phrase is the last resolved sentence");
                    return windowRange;
                }

                windowRange.Dispose();
            }

            foreach (var strategy in new[] { _reverseStrategy, _reverseStrategy == ReverseMapStrategy.Anchor ? ReverseMapStrategy.Inversion : ReverseMapStrategy.Anchor })
            {
                var (wordStart, wordEnd) = MapToWordPositions(start, end, expected, strategy);
                var candidate = _wordDoc.Range(wordStart, wordEnd);
                if (candidate.Text == expected)
                {
                    if (_reverseStrategy != strategy)
                    {
                        Logger.Debug("FullTextRangeToWordRange: switching reverse mapping to {0}", strategy);
                        _reverseStrategy = strategy;
                    }

                    return candidate;
                }

                candidate.Dispose();
            }

            Logger.Debug("FullTextRangeToWordRange: no Word range at [{0},{1}) holds the phrase", start, end);
            return null;
        }

        /// <summary>
        /// Anchor maps the start and takes the phrase's own length in Word; Inversion maps both ends independently
        /// (for spans whose length differs in Word, e.g. across fields or hidden text).
        /// </summary>
        private (int Start, int End) MapToWordPositions(int start, int end, string wordPhrase, ReverseMapStrategy strategy)
        {
            var wordStart = FullTextIndexToWordPosition(start);
            var wordEnd = strategy == ReverseMapStrategy.Anchor
                ? wordStart + wordPhrase.Length
                : FullTextIndexToWordPosition(end);
            return (wordStart, Math.Max(wordStart, wordEnd));
        }
    }
}
