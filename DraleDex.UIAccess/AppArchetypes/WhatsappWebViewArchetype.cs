/*
 * Adapts a web-view chat editor to the shared archetype. HandleElement narrows a focused pane down
 * to its edit element, caches the text in _fullText, registers listeners and reports whether the
 * element is supported. Position lookups, scrolling and replacement run on the automation worker
 * thread. Each one maps character offsets to UIA text ranges through LineAnchoredResolver, using
 * an identity map over the whole document text. When a step finds nothing, the code falls back to
 * OccurrenceResolver or to the base class. Replace trims trailing whitespace from the requested
 * span before it tries its three strategies in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interop.UIAutomationClient;
using static DraleDex.Common.Constants;
using DraleDex.UIAccess.Common;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Helpers;
using NLog;

namespace DraleDex.UIAccess.AppArchetypes
{
    /// <summary>
    /// Archetype for the new WhatsApp, which exposes its text through standard UIA text patterns.
    /// </summary>
    internal class WhatsappWebViewArchetype : BaseAppArchetype
    {
        public WhatsappWebViewArchetype(IUIAutomationElement element, FocusChanged windowChanged,
            PositionChanged positionChanged, ScrollChanged scrollChanged, TextChanged textChanged,
            AutomationAction automationAction, WindowSizeChanged windowSizeChanged, TextSelectionChanged textSelectionChanged = null)
            : base(element, windowChanged, positionChanged, scrollChanged, textChanged, automationAction, windowSizeChanged, textSelectionChanged)
        {
        }

        public override SupportedProcess ApplicationType => SupportedProcess.WhatsappWebView;

        protected override Logger Logger => LogManager.GetCurrentClassLogger();

        protected override bool WatchDeferredRelayoutAfterTextChange => true;

        public override void HandleElement(IUIAutomationElement element)
        {
            // When the element is one of the known pane classes, the focused edit element with the
            // given class name is searched for beneath it. If one is found, it replaces the pane,
            // so the edit check below sees the editor and not its container.
            if (element != null &&
                AutomationConstants.WhatsappWebViewPaneClassNames.Contains(GetElementClassName(element)))
            {
                IUIAutomationElement editElement = null;
                // The search runs through ExecuteSync on the worker thread, and editElement is
                // read right after it returns.
                AutomationAction.Invoke().WorkerThread.ExecuteSync(
                    () => editElement = ElementHelper.GetFocusedEditElementByClassName(
                        element, AutomationAction.Invoke(), "x1hx0egp x6ikm8r x1odjw0f x1k6rcq7 x6prxxf"));
                if (editElement != null)
                    element = editElement;
            }

            // Only edit elements are accepted. Null, or anything that fails isEdit (including a
            // pane with no matching child), is reported as unsupported.
            if (element != null && isEdit(element))
            {
                // _focusedElement is assigned before the window, listener and text steps that
                // follow.
                _focusedElement = element;
                SetWindowElement();
                RegisterListeners();
                _fullText = GetAllText();

                Logger.Trace($"HandleElement - Supported WhatsApp (new) Element - FullText Length = {_fullText.Length}");

                CheckWindowState();

                // The runtime id comes from the element that passed the edit check, which may be
                // the child found above rather than the element passed in.
                var id = GetElementRuntimeId(element);
                ApplicationChangedNotification(true, id);
            }
            else
            {
                Logger.Trace("HandleElement - Unsupported WhatsApp (new) element");
                ApplicationChangedNotification(false);
            }
        }

        /// <summary>
        /// Registers the bounding-rectangle listener as well as the move, text, scroll, window and
        /// selection listeners.
        /// </summary>
        public override void RegisterListeners()
        {
            RegisterWinHookWindowMoveListener();
            RegisterTextChangeListener();
            RegisterUiaScrollListener();
            RegisterBoundingRectangleListener();
            RegisterUiaWindowListener();
            RegisterTextSelectionChangedListener();
        }

        /// <summary>
        /// Returns the cached _fullText as the single entry. When the cache is null or empty, the
        /// text is read fresh but not stored, so an empty editor costs a read on each call.
        /// </summary>
        public override string[] GetVisibleText()
        {
            return string.IsNullOrEmpty(_fullText)
                ? new[] { GetAllText() }
                : new[] { _fullText };
        }

        /// <summary>
        /// Returns an empty list when there is no element. Otherwise, a missing pattern, an
        /// exception or an empty resolve all leave the list empty, which sends the call to the base
        /// implementation with DocumentRangeIndex in place of the caller's range.
        /// </summary>
        public override List<PositionRectangle> GetOnScreenTextPosition(int start, int end, int range, string phrase)
        {
            IUIAutomationElement element = GetCurrentElement();
            if (element == null) return new List<PositionRectangle>();
            var positions = new List<PositionRectangle>();
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    if (textPattern == null)
                        return;
                    // GetText(-1) asks UIA for the whole text with no length limit; a null result
                    // becomes an empty string so the map is never built from null.
                    var normalizationResult = TextHelper.CreateIdentityMap(textPattern.DocumentRange.GetText(-1) ?? string.Empty);
                    positions = LineAnchoredResolver.Resolve(textPattern, normalizationResult, start, end, Logger);
                }
                catch (Exception e)
                {
                    Logger.Trace(e, "Exception in GetOnScreenTextPosition - element may have become stale");
                }
            });

            // Fall back to the base implementation when line anchoring resolves nothing.
            if (positions.Count == 0)
            {
                // Only the phrase length is logged, and it is -1 when the phrase is null.
                Logger.Warn($"Could not resolve phrase by line anchoring, using base implementation - phraseLength={phrase?.Length ?? -1}");
                return base.GetOnScreenTextPosition(start, end, AutomationConstants.DocumentRangeIndex, phrase);
            }

            return positions;
        }

        /// <summary>
        /// Resolves the same way as GetOnScreenTextPosition, but when the rectangles are not
        /// comfortably visible relative to the cursor position, it scrolls an anchor range into
        /// view and resolves again. There is no base fallback here: failure at any step returns
        /// whatever positions were last assigned, possibly an empty list.
        /// </summary>
        public override List<PositionRectangle> ScrollRangeIntoViewAndGetPositions(int start, int end, int range, string phrase)
        {
            IUIAutomationElement element = GetCurrentElement();
            if (element == null) return new List<PositionRectangle>();
            var positions = new List<PositionRectangle>();
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    if (textPattern == null)
                        return;
                    // The raw text is kept in a local because ResolveAnchor needs it alongside the
                    // map.
                    var text = textPattern.DocumentRange.GetText(-1) ?? string.Empty;
                    var normalizationResult = TextHelper.CreateIdentityMap(text);
                    positions = LineAnchoredResolver.Resolve(textPattern, normalizationResult, start, end, Logger);
                    var cursorPosition = GetPosition();
                    if (ChromiumTextRangeScroller.IsComfortablyVisible(positions, cursorPosition))
                        return;

                    var anchor = ChromiumTextRangeScroller.ResolveAnchor(textPattern, text, normalizationResult, start, end);
                    if (anchor == null)
                        return;

                    ChromiumTextRangeScroller.ScrollIntoView(anchor, Logger, "WhatsApp scroll");
                    // Positions are resolved again because the ones found before scrolling
                    // describe the old layout.
                    positions = LineAnchoredResolver.Resolve(textPattern, normalizationResult, start, end, Logger);
                    // If the second pass still finds nothing, the anchor's own visible rectangles
                    // are used, provided the anchor does not touch the element border. Rectangles
                    // with zero width or height are dropped.
                    if (positions.Count == 0 && !CheckTextRangeTouchesBorder(anchor, element))
                        positions = TextPatternHelper.GetTextPositionsInVisibleRange(anchor).Where(p => p.Width > 0 && p.Height > 0).ToList();
                }
                catch (Exception e)
                {
                    Logger.Trace(e, "Exception in ScrollRangeIntoViewAndGetPositions - element may have become stale");
                }
            });
            return positions;
        }

        /// <summary>
        /// _fullText is refreshed first so the offsets are checked against the current text.
        /// </summary>
        public override bool Replace(int start, int end, int range, string originalPhrase, string replacement)
        {
            _fullText = GetAllText();

            originalPhrase ??= string.Empty;
            // When the offsets fit the text, the span itself is trimmed. Example: the text "hi
            // there \n" with start 3 and end 10 gives "there \n"; trimming leaves "there" with
            // trimLen 2, so end becomes 8 and originalPhrase becomes "there".
            if (start >= 0 && end > start && end <= _fullText.Length)
            {
                var phraseWithTrailing = _fullText.Substring(start, end - start);
                var phrase = phraseWithTrailing.TrimEnd();
                var trimLen = phraseWithTrailing.Length - phrase.Length;
                if (trimLen > 0)
                {
                    // Trailing spaces and newlines are excluded from the selection.
                    end -= trimLen;
                    originalPhrase = phrase;
                    Logger.Debug($"WhatsApp Replace excluded {trimLen} trailing whitespace/newline char(s) from selection");
                }
            }
            else
            {
                // Trim the candidate phrase as well, keeping selection and expected text aligned.
                var phrase = originalPhrase.TrimEnd();
                // When the offsets cannot be checked, the caller's phrase is trimmed instead and
                // end is pulled back by the same count, but never below start. Example: start 5,
                // end 6 and phrase "a  " give trimLen 2, so end = max(5, 4) = 5.
                var trimLen = originalPhrase.Length - phrase.Length;
                if (trimLen > 0)
                {
                    end = Math.Max(start, end - trimLen);
                    originalPhrase = phrase;
                }
            }

            var anchor = ReacquireEditElement();
            if (anchor == null)
                return false;

            // The three strategies run in order, each only when the previous one returns false:
            // line-anchored selection on the reacquired element, then OccurrenceResolver selection
            // followed by ReplaceSelectedText, then base.Replace over the whole document range.
            if (TryLineAnchoredReplace(anchor, start, end, originalPhrase, replacement))
                return true;

            if (OccurrenceResolver.TrySelectForReplace(anchor, start, end, range, originalPhrase))
                return ReplaceSelectedText(replacement);

            Logger.Warn($"[OccurrenceResolver] WhatsApp Replace failed via occurrence paths, trying base.Replace phraseLength={originalPhrase.Length}");
            return base.Replace(start, end, AutomationConstants.DocumentRangeIndex, originalPhrase, replacement);
        }

        /// <summary>
        /// Resolves a selection range on the worker thread, trims its trailing whitespace and
        /// replaces only after selection and verification against originalPhrase succeed. replaced
        /// stays false on a missing pattern, an unresolved range, a failed check or an exception,
        /// and then Replace moves to its next strategy.
        /// </summary>
        private bool TryLineAnchoredReplace(IUIAutomationElement element, int start, int end,
            string originalPhrase, string replacement)
        {
            bool replaced = false;
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    if (textPattern == null)
                        return;
                    var normalizationResult = TextHelper.CreateIdentityMap(
                        textPattern.DocumentRange.GetText(-1) ?? string.Empty);
                    var range = LineAnchoredResolver.ResolveSelectionRange(
                        textPattern, normalizationResult, start, end, Logger);
                    if (range == null)
                        return;

                    // The resolved range may carry whitespace that the trimmed phrase lacks, and
                    // the verification below compares against that phrase.
                    range = ShrinkTrailingWhitespace(range, originalPhrase);
                    if (TrySelectAndVerifyTextRange(textPattern, range, originalPhrase,
                        $"{ApplicationType} LineAnchoredReplace"))
                    {
                        replaced = ReplaceSelectedText(replacement);
                    }
                }
                catch (Exception e)
                {
                    Logger.Trace(e, "Exception in TryLineAnchoredReplace - element may have become stale");
                }
            });
            return replaced;
        }

        // Drops trailing whitespace from a resolved range that starts with the expected phrase.
        private static IUIAutomationTextRange ShrinkTrailingWhitespace(
            IUIAutomationTextRange range, string expectedPhrase)
        {
            // With an empty expected phrase the range is returned untouched.
            if (string.IsNullOrEmpty(expectedPhrase))
                return range;
            var candidate = range.GetText(-1) ?? string.Empty;
            // The range is only shrunk when its text is strictly longer than the phrase and begins
            // with it under ordinal comparison.
            if (candidate.Length <= expectedPhrase.Length ||
                !candidate.StartsWith(expectedPhrase, StringComparison.Ordinal))
                return range;

            var trailing = candidate.Substring(expectedPhrase.Length);
            // Any non-whitespace character after the phrase leaves the range as it is.
            if (trailing.Length == 0 || trailing.Any(c => !char.IsWhiteSpace(c) && c != '\n' && c != '\r'))
                return range;

            // The range's end moves back one character per pass, at most trailing.Length times,
            // stopping once the text matches exactly or after TrimEnd. Example: for "hello  "
            // against "hello", if a move drops one character the text becomes "hello ", which
            // matches after TrimEnd, so the loop stops after one pass.
            for (var attempt = 0; attempt < trailing.Length; attempt++)
            {
                range.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                    TextUnit.TextUnit_Character, -1);
                var shrunk = range.GetText(-1) ?? string.Empty;
                if (shrunk == expectedPhrase || shrunk.TrimEnd() == expectedPhrase.TrimEnd())
                    break;
            }
            // The range is changed in place and the same object is returned.
            return range;
        }
    }
}
