/*
 * Manages a focused Outlook text field through UI Automation. HandleElement accepts an element
 * only if it has a text pattern and is either a writable document or an edit control whose
 * automation id matches the allowed list. When accepted, it stores the element, registers
 * listeners, caches the processed text and reports the element's runtime id. Position lookups and
 * Replace both find a text range by trying four strategies in a fixed order. Position lookups keep
 * the first range whose text matches the expected span, or else the first range found. Replace
 * takes the first range it can select and verify, then replaces that selection.
 */
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Common;
using DraleDex.UIAccess.Common.Helper;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Helpers;
using static DraleDex.Common.Constants;
using DraleDex.UIAccess.NativeHelper;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace DraleDex.UIAccess.AppArchetypes
{
    internal class OutlookArchetype : BaseAppArchetype
    {
        /// <summary>
        /// Applies only to plain edit controls. Writable documents are accepted without checking
        /// their automation id.
        /// </summary>
        private readonly List<OutlookFieldId> _allowedFields = [OutlookFieldId.MessageBody];
        /// <summary>
        /// Limits how many extra leading characters, such as a list label, a candidate range may
        /// have beyond the expected text and still match. For example, "1. Hello" against "Hello"
        /// has 3 extra characters, which is within the limit, and ends with the expected text, so
        /// it counts as a match.
        /// </summary>
        private const int MaxListLabelChars = 32;
        /// <summary>
        /// Set by HandleElement before it calls RegisterListeners, which reads it to decide whether
        /// to add the scroll hook.
        /// </summary>
        private bool _isDocument = false;

        public OutlookArchetype(IUIAutomationElement element,
                                FocusChanged onFocusChanged,
                                PositionChanged positionChanged,
                                ScrollChanged scrollChanged,
                                TextChanged textChanged,
                                AutomationAction automationAction,
                                WindowSizeChanged onWindowSizeChanged,
                                TextSelectionChanged? onTextSelectionChanged = null) : base(element, onFocusChanged, positionChanged, scrollChanged, textChanged, automationAction, onWindowSizeChanged, onTextSelectionChanged)
        {
            DeleteAction = NativeInputSimulator.SimulateSingleDelete;
        }

        public override SupportedProcess ApplicationType => SupportedProcess.Outlook;

        protected override Logger Logger => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The two accepting branches differ only in the value stored in _isDocument. Any rejection
        /// reports false with an empty id.
        /// </summary>
        public override void HandleElement(IUIAutomationElement element)
        {
            // With no text pattern, nothing can be read, located or replaced, so the element is
            // rejected before any type checks.
            if (element == null || TextPatternHelper.GetTextPattern(element) == null)
            {
                ApplicationChangedNotification(false, "");
                return;
            }

            if (isDocument(element) && isElementWritable(element))
            {
                _focusedElement = element;

                // Must be set before RegisterListeners below, because that method reads it to
                // choose whether to register the scroll listener.
                _isDocument = true;

                SetWindowElement();

                RegisterListeners();

                _fullText = GetAllText();

                CheckWindowState();

                string guid = GetElementRuntimeId(element);

                ApplicationChangedNotification(true, guid);
            }
            else if (isEdit(element) &&
                     _allowedFields.Any(x => x.Is(GetElementAutomationId(element))))
            {
                // Reached for edit controls in the allowed list. Marking the element as not a
                // document means no scroll hook is registered for it.
                _focusedElement = element;

                _isDocument = false;

                SetWindowElement();

                RegisterListeners();

                _fullText = GetAllText();

                CheckWindowState();

                string guid = GetElementRuntimeId(element);

                ApplicationChangedNotification(true, guid);
            }
            else
            {
                // Covers everything else, such as read-only documents or edit controls with other
                // automation ids.
                ApplicationChangedNotification(false, "");
            }
        }

        public override void RegisterListeners()
        {
            RegisterTextChangeListener();

            RegisterWinHookWindowMoveListener();

            // The scroll WinEvent hook is registered only for document elements.
            if (_isDocument)
            {
                RegisterWinHookScrollListener();
            }

            RegisterUiaWindowListener();

            RegisterTextSelectionChangedListener();
        }

        public override string GetAllText(CancellationToken cancellationToken = default)
        {
            // Converting line endings to "\n" makes each CRLF count as a single character, so
            // offsets taken from this text differ from raw provider offsets wherever CRLFs occur.
            return StringHelper.RemoveOriginalMessage(base.GetAllText(cancellationToken), AutomationConstants.OutlookRegexList).ReplaceLineEndings("\n");
        }

        public override string[] GetVisibleText()
        {
            return base.GetVisibleText().RemoveLineEndings();
        }

        /// <summary>
        /// Returns an empty list when there is no element, no text pattern or no resolved range,
        /// and when a COMException is thrown.
        /// </summary>
        public override List<PositionRectangle> GetOnScreenTextPosition(int start, int end, int range, string phrase)
        {
            try
            {
                IUIAutomationElement? currentElement = GetCurrentElement();

                if (currentElement is null)
                {
                    return [];
                }

                IUIAutomationTextPattern? textPattern = TextPatternHelper.GetTextPattern(currentElement);

                if (textPattern is null)
                {
                    return [];
                }

                IUIAutomationTextRange? rangeElement = ResolveBestRange(textPattern, start, end, range, phrase);

                // A null result from the helper is also turned into an empty list.
                return rangeElement is null ? [] : TextPatternHelper.GetTextPositionsInVisibleRange(rangeElement) ?? [];
            }
            catch (COMException)
            {
                return [];
            }
        }

        /// <summary>
        /// Works in two phases. It first selects and verifies the range on the automation worker
        /// thread, then replaces the current selection only if verification succeeded.
        /// </summary>
        public override bool Replace(int start, int end, int range, string originalPhrase, string replacement)
        {
            if (GetCurrentElement() == null)
            {
                return false;
            }

            // Written inside the worker callback and read once ExecuteSync has returned.
            bool selectionVerified = false;

            AutomationAction().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    // The element is fetched again on the worker thread because focus may have
                    // changed after the first check.
                    IUIAutomationElement? currentElement = GetCurrentElement();

                    if (currentElement == null)
                    {
                        return;
                    }

                    IUIAutomationTextPattern? textPattern = TextPatternHelper.GetTextPattern(currentElement);

                    if (textPattern == null)
                    {
                        Logger.Warn("Outlook Replace - TextPattern is null.");

                        return;
                    }

                    // Unlike ResolveBestRange, a candidate is accepted only when selecting it
                    // succeeds and the selection is verified against originalPhrase. The first
                    // success stops the loop.
                    foreach (RangeCandidate candidate in RangeCandidates(textPattern, start, end, range, originalPhrase))
                    {
                        IUIAutomationTextRange? currentRange = candidate.Resolve();

                        if (currentRange == null)
                        {
                            continue;
                        }

                        if (TrySelectAndVerifyTextRange(textPattern, currentRange, originalPhrase, $"Outlook Replace - {candidate.Name}"))
                        {
                            selectionVerified = true;

                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // If an exception is thrown here, selectionVerified stays false, so Replace
                    // returns false without changing any text.
                    Logger.Trace(ex, "Exception in Outlook Replace - element may have become stale");
                }
            }, false);

            if (!selectionVerified)
            {
                return false;
            }

            // The replacement is first passed through StripEchoedLeadingListLabel together with
            // the original phrase, then written over the verified selection.
            return ReplaceSelectedText(TextHelper.StripEchoedLeadingListLabel(originalPhrase, replacement));
        }

        /// <summary>
        /// Each Resolve runs lazily when iterated, so later strategies run only if earlier ones
        /// return null or fail the caller's check.
        /// </summary>
        private RangeCandidate[] RangeCandidates(IUIAutomationTextPattern textPattern, int start, int end, int range, string phrase) =>
        [
            new RangeCandidate("line-anchored", () => TryResolveLineAnchored(textPattern, start, end, range)),
            new RangeCandidate("adjusted", () => TextPatternHelper.GetRangeElementWithAdjustments(start, end, range, phrase, textPattern)),
            new RangeCandidate("find-text", () => TextPatternHelper.GetRangeElement(start, end, range, phrase, textPattern)),
            new RangeCandidate("direct-offset", () => TextPatternHelper.GetRangeElementWithoutFindText(start, end, range, phrase, textPattern))
        ];

        /// <summary>
        /// Example: if line-anchored returns null and adjusted returns text that does not match,
        /// but find-text matches, find-text's range is returned. If nothing matches, the adjusted
        /// range is returned as the first one resolved.
        /// </summary>
        private IUIAutomationTextRange? ResolveBestRange(IUIAutomationTextPattern textPattern, int start, int end, int range, string phrase)
        {
            string expected = ExpectedSpanText(textPattern, start, end, range, phrase);
            IUIAutomationTextRange? firstResolvedRange = null;

            foreach (RangeCandidate candidate in RangeCandidates(textPattern, start, end, range, phrase))
            {
                IUIAutomationTextRange? currentRange = candidate.Resolve();

                if (currentRange is null)
                {
                    continue;
                }

                // Keeps the earliest non-null range as a fallback.
                firstResolvedRange ??= currentRange;

                if (MatchesExpectedSpan(currentRange, expected))
                {
                    return currentRange;
                }
            }

            // Null only when every strategy returned null.
            return firstResolvedRange;
        }

        /// <summary>
        /// Applies only to the whole-document range index. For any other range it returns null, so
        /// the next strategy is tried.
        /// </summary>
        private IUIAutomationTextRange? TryResolveLineAnchored(IUIAutomationTextPattern textPattern, int start, int end, int range)
        {
            if (range != AutomationConstants.DocumentRangeIndex)
            {
                return null;
            }

            return LineAnchoredResolver.ResolveSelectionRange(textPattern, GetNormalization(textPattern), start, end, Logger);
        }

        /// <summary>
        /// A non-empty phrase takes priority. Otherwise, for the document range, the span is sliced
        /// from the normalized text: start 4 and end 9 give characters 4 through 8. Any invalid
        /// span gives an empty string, which makes every candidate match.
        /// </summary>
        private static string ExpectedSpanText(IUIAutomationTextPattern textPattern, int start, int end, int range, string phrase)
        {
            if (!string.IsNullOrEmpty(phrase))
            {
                return phrase.ReplaceLineEndings("\n");
            }

            if (range != AutomationConstants.DocumentRangeIndex)
            {
                return string.Empty;
            }

            string normalizedText = GetNormalization(textPattern).NormalizedText;

            return start < 0 || end <= start || end > normalizedText.Length
                ? string.Empty
                : normalizedText[start..end];
        }

        private static bool MatchesExpectedSpan(IUIAutomationTextRange candidate, string expected)
        {
            if (expected.Length == 0)
            {
                return true;
            }

            // Trailing whitespace is trimmed from both texts, so differences only in trailing
            // newlines or spaces still count as a match.
            string candidateText = (candidate.GetText(-1) ?? string.Empty).ReplaceLineEndings("\n").TrimEnd();
            string expectedText = expected.TrimEnd();

            return candidateText.Equals(expectedText, StringComparison.CurrentCulture)
                || (candidateText.Length - expectedText.Length <= MaxListLabelChars
                    && candidateText.EndsWith(expectedText, StringComparison.CurrentCulture));
        }

        /// <summary>
        /// Reads the entire document text on every call. A single ResolveBestRange call can do this
        /// twice: once for the expected span and once for the line-anchored strategy.
        /// </summary>
        private static TextHelper.NormalizationResult GetNormalization(IUIAutomationTextPattern textPattern) =>
            TextHelper.NormalizeOutlookProviderTextWithMap(
                textPattern.DocumentRange.GetText(-1) ?? string.Empty,
                AutomationConstants.OutlookRegexList);

        /// <summary>
        /// Pairs a strategy name, used in log messages, with a deferred range lookup.
        /// </summary>
        private sealed record RangeCandidate(string Name, Func<IUIAutomationTextRange?> Resolve);

        public override List<PositionRectangle> ScrollRangeIntoViewAndGetPositions(int start, int end, int range, string phrase)
        {
            try
            {
                IUIAutomationElement? currentElement = GetCurrentElement();

                if (currentElement is null)
                {
                    return [];
                }

                IUIAutomationTextPattern? textPattern = TextPatternHelper.GetTextPattern(currentElement);

                if (textPattern is null)
                {
                    return [];
                }

                IUIAutomationTextRange? rangeElement = ResolveBestRange(textPattern, start, end, range, phrase);

                if (rangeElement is null)
                {
                    return [];
                }

                // Moving the clone's end to the range's start collapses it to an empty range at
                // the span's start. Scrolling therefore aligns the beginning of the span with the
                // top of the view.
                IUIAutomationTextRange endPoint = rangeElement.Clone();

                endPoint.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                                             rangeElement,
                                             TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);

                // Scroll the range into view. AlignToTop = 1 means align to top of viewport.
                endPoint.ScrollIntoView(1);

                // Positions are measured on the full range after scrolling, not on the collapsed
                // clone.
                return TextPatternHelper.GetTextPositionsInVisibleRange(rangeElement);
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "Exception in ScrollRangeIntoViewAndGetPositions - element may have become stale");
                return [];
            }
        }
    }
}
