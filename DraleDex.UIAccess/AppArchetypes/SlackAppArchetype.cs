/*
 * Connects the shared archetype machinery to Slack's message composer and adapts text reading,
 * positioning, scrolling and replacement to Slack's normalized text. HandleElement accepts a
 * non-blocked edit element, registers listeners and stores the normalized full text in _fullText,
 * which later calls treat as the checked text. The ignore-range, position, scroll and replace
 * paths run synchronously on the automation worker thread. They read the raw document text and use
 * a memoized normalization to relate checked (normalized) offsets to the live document. Position
 * and replace try a line-anchored resolution first, then an occurrence search, then the base
 * implementation; scrolling has no base fallback.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Interop.UIAutomationClient;
using NLog;
using static DraleDex.Common.Constants;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Helpers;
using DraleDex.UIAccess.Models.Model;
using DraleDex.UIAccess.Common;

namespace DraleDex.UIAccess.AppArchetypes
{

    /// <summary>
    /// Archetype for Slack (Electron, Chromium). The composer text is read through its
    /// Text pattern and normalized before checking; elements whose names are listed in
    /// <see cref="BlockedElementNames" /> are never treated as the composer. Ranges that are
    /// off-screen are brought into view with <see cref="ChromiumTextRangeScroller" />.
    /// </summary>
    internal class SlackAppArchetype : BaseAppArchetype
    {
        // Element names Slack exposes that must never be treated as the composer
        private static readonly List<string> BlockedElementNames = ["Emoji", "Find members"];

        // Memoises the Slack-provider normalization for the current raw text, keyed on
        // the raw text only (see _normalizationCacheKey).
        private DraleDex.UIAccess.Helpers.TextHelper.NormalizationResult _normalizationCache;

        public override SupportedProcess ApplicationType => SupportedProcess.Slack;
        protected override Logger Logger => LogManager.GetCurrentClassLogger();

        // Cache for the ignore-range resolution, keyed on the checked text it was computed
        // from. It is only populated from a resolution that covered the whole text.
        private string _ignoreRangesCacheKey = string.Empty;
        private List<DraleDex.UIAccess.Common.Model.TextSpan> _ignoreRangesCache = [];

        // Key of the memoized normalization — the raw text it was computed from.
        private string _normalizationCacheKey = string.Empty;

        public SlackAppArchetype(
            IUIAutomationElement element,
            FocusChanged onFocusChanged,
            PositionChanged onPositionChanged,
            ScrollChanged onScrollChanged,
            TextChanged onTextChanged,
            AutomationAction automationAction,
            WindowSizeChanged onWindowSizeChanged,
            TextSelectionChanged? onTextSelectionChanged = null)
            : base(element, onFocusChanged, onPositionChanged, onScrollChanged, onTextChanged, automationAction, onWindowSizeChanged, onTextSelectionChanged)
        {
        }

        public override void HandleElement(IUIAutomationElement? element)
        {
            // The block list is matched by ordinal, case-sensitive substring, so any element whose
            // name merely contains "Emoji" (for example "Emoji picker") is rejected as well.
            if (element != null && this.isEdit(element) &&
                !BlockedElementNames.Any(n => this.GetElementName(element).Contains(n)))
            {
                _focusedElement = element;
                this.SetWindowElement();
                this.RegisterListeners();

                // Because GetAllText normalizes, _fullText is in normalized coordinates;
                // GetIgnoreRanges uses it both as the checked text and as its cache key, and
                // Replace refreshes it first.
                this._fullText = this.GetAllText();
                this.Logger.Trace($"HandleElement - Supported Slack element - FullText Length = {this._fullText.Length}");

                this.CheckWindowState();

                var elementHash = this.GetElementRuntimeId(element);
                this.SetTextElementInitialPosition();
                this.ApplicationChangedNotification(true, elementHash);
            }
            else
            {
                this.Logger.Trace("HandleElement - Unsupported Slack element (not a supported edit field)");
                // Rejected elements report an unsupported state with an empty element hash.
                this.ApplicationChangedNotification(false, "");
            }
        }

        public override void RegisterListeners()
        {
            this.RegisterWinHookWindowMoveListener();
            this.RegisterTextChangeListener();
            this.RegisterWinHookScrollListener();
            this.RegisterUiaWindowCloseListener();
            this.RegisterUiaWindowListener();
            this.RegisterTextSelectionChangedListener();
        }

        protected override void PrepareScrollSnapshot()
        {
            this.TextElementPositionChanged();
        }

        // Slack-specific text read: the provider text is normalized before checking.
        public override string GetAllText(CancellationToken cancellationToken = default)
        {
            // Every read is normalized, so offsets produced by checking this text are normalized
            // offsets; the methods below need the normalization map to act on the raw document.
            return TextHelper.NormalizeSlackProviderText(base.GetAllText(cancellationToken));
        }

        public override List<DraleDex.UIAccess.Common.Model.TextSpan> GetIgnoreRanges()
        {
            var checkedText = this._fullText;
            // Cache hit: the ranges were computed for exactly this checked text, so they are
            // returned without touching the UI Automation tree.
            if (string.Equals(checkedText, this._ignoreRangesCacheKey, StringComparison.Ordinal))
            {
                return this._ignoreRangesCache;
            }

            var currentElement = this.GetCurrentElement();
            // A missing element yields an empty list that is not cached, so the next call tries
            // again.
            if (currentElement == null)
            {
                return [];
            }

            List<DraleDex.UIAccess.Common.Model.TextSpan> spans = [];
            var resolved = false;
            // ExecuteSync blocks until the lambda finishes, so spans and resolved, which the
            // lambda assigns, are final when it returns.
            this.AutomationAction().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var patternObj = TextPatternHelper.GetTextPattern(currentElement);
                    var rawText = patternObj?.DocumentRange.GetText(-1) ?? string.Empty;
                    // An empty raw text leaves spans empty and resolved false, so nothing is
                    // cached. It also covers a missing Text pattern, since a null pattern produces
                    // an empty string here.
                    if (rawText.Length == 0)
                    {
                        return;
                    }

                    // The check ran on the normalized text, so the ranges are only valid
                    // while the live composer text still normalizes to the checked text.
                    var norm = this.GetNormalization(rawText);
                    if (!string.Equals(norm.NormalizedText, checkedText, StringComparison.Ordinal))
                    {
                        this.Logger.Trace("GetIgnoreRanges - composer text changed since the check, skipping ignore ranges");
                        return;
                    }

                    // patternObj cannot be null here: a null pattern would have produced an empty
                    // rawText and returned above. The normalized-to-raw map lets the resolver
                    // relate the raw document to the checked offsets.
                    spans = IgnoreRangeResolver.Resolve(this.AutomationAction().Automation, patternObj!, currentElement,
                        SlackIgnoreCriteria.All, this.Logger, out var allResolved,
                        norm.NormalizedToRaw);
                    resolved = allResolved;
                }
                catch (Exception ex)
                {
                    this.Logger.Trace(ex, "Exception in GetIgnoreRanges - element may have become stale");
                }
            });

            // A partial or failed resolution, including one cut short by an exception, is returned
            // for this call only and never cached, so the next call resolves again.
            if (!resolved)
            {
                return spans;
            }

            // The key and the list are stored together, so a later call with the same checked text
            // returns exactly these spans.
            this._ignoreRangesCacheKey = checkedText;
            this._ignoreRangesCache = spans;
            return spans;
        }

        public override string[] GetVisibleText()
        {
            // The whole composer text is returned as a single entry; the live document is read
            // only when no cached text exists.
            if (!string.IsNullOrEmpty(this._fullText))
            {
                return [this._fullText];
            }
            return [this.GetAllText()];
        }

        public override PositionRectangle GetPosition()
        {
            // base.GetPosition then clip to the Slack surrounding element.
            var textArea = base.GetPosition();
            // Bounds of the Slack surrounding element, used as the outer limit for the composer
            // rectangle.
            var windowPosition = this.GetPosition(this.GetSlackSurroundingElement());
            var clipped = DraleDex.Common.Helpers.PositionRectangleHelper.LimitToOuterRectangle(textArea, windowPosition);

            // A negative width or height from the clipping means no usable visible area, and
            // default is returned.
            return clipped.Height < 0 || clipped.Width < 0 ? default : clipped;
        }

        // The memoised normalization for a raw document text, reused while the text is
        // unchanged. NormalizedToRaw maps normalized offsets back to raw document offsets.
        private DraleDex.UIAccess.Helpers.TextHelper.NormalizationResult GetNormalization(string rawText)
        {
            // A null map means nothing has been computed yet. Otherwise the cached result is
            // reused only when the raw text matches its key exactly (ordinal comparison).
            if (this._normalizationCache.NormalizedToRaw != null &&
                string.Equals(rawText, this._normalizationCacheKey, StringComparison.Ordinal))
            {
                return this._normalizationCache;
            }
            // Result and key are replaced together so they always describe the same raw text.
            this._normalizationCache = TextHelper.NormalizeSlackProviderTextWithMap(rawText);
            this._normalizationCacheKey = rawText;
            return this._normalizationCache;
        }

        public override void SetWindowElement()
        {
            // Run on the UIA worker thread.
            this.AutomationAction().WorkerThread.ExecuteSync(() =>
            {
                // The window element is the pane with class name Chrome_WidgetWin_1, found with
                // the tree walker starting from the current element.
                this._windowElement = this.GetCurrentElement().GetPaneElementByClassName(this.AutomationAction().TreeWalker, "Chrome_WidgetWin_1");
            });
        }

        public override List<PositionRectangle> GetOnScreenTextPosition(int start, int end, int range, string phrase)
        {
            var currentElement = this.GetCurrentElement();
            if (currentElement == null)
            {
                return [];
            }

            List<PositionRectangle> positions = [];
            // Set when the line-anchored resolver reports that the range lies outside the visible
            // lines; it suppresses every fallback below.
            var scrolledOutOfView = false;
            this.AutomationAction().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var patternObj = TextPatternHelper.GetTextPattern(currentElement);
                    if (patternObj == null)
                    {
                        return;
                    }
                    var rawText = patternObj.DocumentRange.GetText(-1) ?? string.Empty;
                    var norm = this.GetNormalization(rawText);
                    // First try: map the normalized start and end through the normalization to
                    // rectangles anchored on lines.
                    positions = LineAnchoredResolver.Resolve(patternObj, norm, start, end, this.Logger, out var outOfView);
                    scrolledOutOfView = outOfView;
                    // Stop if rectangles were found, or if the range is known to be off-screen, in
                    // which case the occurrence search would be pointless.
                    if (positions.Count > 0 || outOfView)
                    {
                        return;
                    }

                    // Second try: locate the phrase by occurrence. A range that touches the
                    // element border is skipped, and only rectangles with positive width and
                    // height are kept.
                    var textRange = OccurrenceResolver.ResolveTextRange(phrase, start, end, range, patternObj);
                    if (textRange != null && !this.CheckTextRangeTouchesBorder(textRange, currentElement))
                    {
                        positions = TextPatternHelper.GetTextPositionsInVisibleRange(textRange)
                            .Where(p => p.Width > 0 && p.Height > 0)
                            .ToList();
                    }
                }
                catch (Exception ex)
                {
                    this.Logger.Trace(ex, "Exception in GetOnScreenTextPosition - element may have become stale");
                }
            });

            // An off-screen range returns empty without the base fallback, so nothing is drawn for
            // text outside the visible lines.
            if (scrolledOutOfView)
            {
                this.Logger.Trace("Skipping off-screen finding outside the visible lines");
                return [];
            }

            // When both Slack-specific paths fail, the base implementation is used with the
            // document range index in place of the caller's range argument.
            if (positions.Count == 0)
            {
                this.Logger.Warn("Could not find phrase, using base implementation");
                return base.GetOnScreenTextPosition(start, end, AutomationConstants.DocumentRangeIndex, phrase);
            }

            return positions;
        }

        public override List<PositionRectangle> ScrollRangeIntoViewAndGetPositions(int start, int end, int range, string phrase)
        {
            var currentElement = this.GetCurrentElement();
            if (currentElement == null)
            {
                return [];
            }

            // Stays empty if the pattern is missing, the anchor cannot be resolved or an exception
            // occurs; this method has no base fallback.
            List<PositionRectangle> positions = [];
            this.AutomationAction().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var patternObj = TextPatternHelper.GetTextPattern(currentElement);
                    if (patternObj == null)
                    {
                        return;
                    }
                    var rawText = patternObj.DocumentRange.GetText(-1) ?? string.Empty;
                    var norm = this.GetNormalization(rawText);
                    positions = LineAnchoredResolver.Resolve(patternObj, norm, start, end, this.Logger, out _);
                    // No scrolling happens when the current rectangles are already comfortably
                    // inside the clipped composer rectangle returned by GetPosition.
                    if (ChromiumTextRangeScroller.IsComfortablyVisible(positions, this.GetPosition()))
                    {
                        return;
                    }

                    // The scroll anchor is resolved from the raw text together with the
                    // normalization, so it targets the raw document range for the normalized
                    // offsets.
                    var anchor = ChromiumTextRangeScroller.ResolveAnchor(patternObj, rawText, norm, start, end);
                    if (anchor == null)
                    {
                        this.Logger.Warn($"Slack scroll anchor could not be resolved. start={start}, end={end}");
                        return;
                    }

                    ChromiumTextRangeScroller.ScrollIntoView(anchor, this.Logger, "Slack scroll");
                    // After scrolling, the rectangles are resolved again because the earlier ones
                    // describe the pre-scroll layout.
                    positions = LineAnchoredResolver.Resolve(patternObj, norm, start, end, this.Logger, out _);
                    // If line-anchored resolution still finds nothing, the anchor's own visible
                    // rectangles are used, as long as the anchor does not touch the element
                    // border.
                    if (positions.Count == 0 && !this.CheckTextRangeTouchesBorder(anchor, currentElement))
                    {
                        positions = TextPatternHelper.GetTextPositionsInVisibleRange(anchor)
                            .Where(p => p.Width > 0 && p.Height > 0)
                            .ToList();
                    }
                }
                catch (Exception ex)
                {
                    this.Logger.Trace(ex, "Exception in ScrollRangeIntoViewAndGetPositions - element may have become stale");
                }
            });
            return positions;
        }

        public override bool Replace(int start, int end, int range, string originalPhrase, string replacement)
        {
            // Refresh the cached full text from the live document before replacing.
            this._fullText = this.GetAllText();
            // The edit element is reacquired rather than reusing the cached one, and the replace
            // fails with false if it cannot be found.
            var currentElement = this.ReacquireEditElement();
            if (currentElement == null)
            {
                return false;
            }

            // Line-anchored replace: resolve the phrase from the checked offsets.
            if (this.TryLineAnchoredReplace(currentElement, start, end, originalPhrase ?? string.Empty, replacement))
            {
                return true;
            }

            // Occurrence scan, then the base implementation as the last resort.
            if (OccurrenceResolver.TrySelectForReplace(currentElement, start, end, range, originalPhrase))
            {
                return this.ReplaceSelectedText(replacement);
            }

            this.Logger.Warn($"[OccurrenceResolver] Replace failed via occurrence paths, trying base.Replace phraseLength={originalPhrase?.Length ?? -1}");
            // Last resort: the base replace, with the document range index in place of the
            // caller's range argument.
            return base.Replace(start, end, AutomationConstants.DocumentRangeIndex, originalPhrase, replacement);
        }

        /// <summary>
        /// Resolves the checked range from the normalized composer text, selects it,
        /// verifies the selection against the original phrase and replaces it.
        /// </summary>
        private bool TryLineAnchoredReplace(IUIAutomationElement element, int start, int end, string originalPhrase, string replacement)
        {
            // Stays false unless a range is resolved, its selection matches the original phrase
            // and the replacement succeeds; an exception also leaves it false, so Replace moves on
            // to the occurrence path.
            var replaced = false;
            this.AutomationAction().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var patternObj = TextPatternHelper.GetTextPattern(element);
                    if (patternObj == null)
                    {
                        return;
                    }
                    var rawText = patternObj.DocumentRange.GetText(-1) ?? string.Empty;
                    var norm = this.GetNormalization(rawText);
                    // A null range means the checked offsets could not be mapped onto the live
                    // document lines.
                    var checkedRange = LineAnchoredResolver.ResolveSelectionRange(patternObj, norm, start, end, this.Logger);
                    if (checkedRange == null)
                    {
                        return;
                    }
                    // The selection is compared with the original phrase before replacing, so text
                    // that moved since the check is not overwritten; the label identifies this
                    // path in the logs.
                    if (this.TrySelectAndVerifyTextRange(patternObj, checkedRange, originalPhrase, $"{this.ApplicationType} LineAnchoredReplace"))
                    {
                        replaced = this.ReplaceSelectedText(replacement);
                    }
                }
                catch (Exception ex)
                {
                    this.Logger.Trace(ex, "Exception in TryLineAnchoredReplace - element may have become stale");
                }
            });
            return replaced;
        }
    }
}
