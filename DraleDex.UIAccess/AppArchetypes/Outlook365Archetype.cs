/*
 * Adapts the shared archetype to Outlook compose fields by telling a message body edit from a
 * subject edit. For a body, HandleElement also caches the reading pane, header, tabs, send button
 * and scroll group elements. GetPosition uses those elements to bound the rectangle, and
 * RegisterListeners uses the group for scrolling. Text read back has original-message content
 * removed through a regex list, and visible lines lose their line endings. Replace selects on the
 * worker thread, trying an adjusted range before a direct-offset range. Scrolling resolves
 * positions line by line, scrolls only when they are not comfortably visible, then resolves again
 * with a fallback.
 */
using System.Collections.Generic;
using Interop.UIAutomationClient;
using static DraleDex.Common.Constants;
using DraleDex.UIAccess.Common;
using DraleDex.UIAccess.Common.Helper;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Model;
using System;
using System.Linq;
using UIA = DraleDex.UIAccess;

namespace DraleDex.UIAccess.AppArchetypes
{
    internal class Outlook365Archetype : BaseAppArchetype
    {
        /// <summary>
        /// These body-only elements are filled during HandleElement for a writable body and reset
        /// by ClearBodyElements for a writable subject; GetPosition treats a non-null _readingPane
        /// as the body case.
        /// </summary>
        private IUIAutomationElement _headerElement;
        private IUIAutomationElement _readingPane;
        private IUIAutomationElement _tabsElement;
        private IUIAutomationElement _sendButton;

        /// <summary>
        /// Scroll container for the body, used by RegisterListeners only while _isBody is true.
        /// </summary>
        private IUIAutomationElement _groupElement;

        private bool _isBody = false;

        public override SupportedProcess ApplicationType => SupportedProcess.Outlook;

        public override bool InterceptsUnderlineClicks => true;

        protected override NLog.Logger Logger => NLog.LogManager.GetCurrentClassLogger();

        public Outlook365Archetype(IUIAutomationElement element, FocusChanged onFocusChanged, PositionChanged positionChanged, ScrollChanged scrollChanged,
            TextChanged textChanged, AutomationAction automationAction, WindowSizeChanged onWindowSizeChanged, TextSelectionChanged onTextSelectionChanged = null)
            : base(element, onFocusChanged, positionChanged, scrollChanged, textChanged, automationAction, onWindowSizeChanged, onTextSelectionChanged)
        {
        }

        public override void HandleElement(IUIAutomationElement element)
        {
            // The body branch matches the body class name with an empty element name; the subject
            // branch below needs both the subject class name and element name.
            if (element != null && isEdit(element)
                && UIA.Helpers.EditHelper.IsAllowedElement(element, Outlook365FieldId.BodyClassName, ""))
            {
                // A non-writable body is reported as unsupported without changing the stored
                // element or the cached body elements.
                if (isElementWritable(element))
                {

                    _focusedElement = element;
                    _isBody = true;

                    SetWindowElement();

                    _fullText = GetAllText();

                    // All lookups run synchronously on the worker thread; header and tabs are
                    // searched under the reading pane by partial class name and control type, and
                    // the send button is matched as a Button under it.
                    AutomationAction().WorkerThread.ExecuteSync(() =>
                    {
                        _readingPane = UIA.Helpers.ElementHelper.GetGroupElement(element, AutomationAction().TreeWalker, AutomationConstants.Outlook365ReadingPaneGroupElements);
                        _headerElement = UIA.Helpers.ElementHelper.GetFirstChildElementByPartialClassName(_readingPane, AutomationAction(), UIA_ControlTypeIds.UIA_TextControlTypeId, "D3zfd");
                        _tabsElement = UIA.Helpers.ElementHelper.GetFirstChildElementByPartialClassName(_readingPane, AutomationAction(), UIA_ControlTypeIds.UIA_TabControlTypeId, "N0Wue");
                        _sendButton = UIA.Helpers.ElementHelper.GetFirstChildElement(_readingPane, AutomationAction(), UIA_ControlTypeIds.UIA_ButtonControlTypeId, "", "", false, "__primaryActionButton");

                        _groupElement = UIA.Helpers.ElementHelper.GetGroupElement(element, AutomationAction().TreeWalker, AutomationConstants.Outlook365ScrollGroupElements);
                    }, false);

                    // Listeners are registered after the lookups because RegisterListeners reads
                    // _groupElement.
                    RegisterListeners();

                    Logger.Trace($"HandleElement - Body - FullText Lengt = {_fullText.Length} / SendButton Null:{_headerElement == null} / AlertText Null:{_readingPane == null}");

                    CheckWindowState();

                    var runtimeId = GetElementRuntimeId(element);

                    ApplicationChangedNotification(true, runtimeId);

                }

                else
                {
                    ApplicationChangedNotification(false, "");
                }
            }
            else if (element != null && UIA.Helpers.EditHelper.IsEdit(element)
                && UIA.Helpers.EditHelper.IsAllowedElement(element, Outlook365FieldId.SubjectClassName, Outlook365FieldId.SubjectElementName))
            {
                var elementIsWritable = false;

                // Any exception from the writability check is treated as not writable.
                try
                {
                    elementIsWritable = isElementWritable(element);
                }
                catch
                {
                    elementIsWritable = false;
                }

                Logger.Trace($"HandleElement - Body - IsWritable: {elementIsWritable}");

                if (elementIsWritable)
                {
                    _focusedElement = element;
                    _isBody = false;
                    // Clearing the body elements makes GetPosition fall back to the base rectangle
                    // for the subject.
                    ClearBodyElements();

                    SetWindowElement();

                    RegisterListeners();

                    _fullText = GetAllText();

                    CheckWindowState();

                    var runtimeId = GetElementRuntimeId(element);

                    ApplicationChangedNotification(true, runtimeId);
                }
                else
                {
                    ApplicationChangedNotification(false, "");
                }
            }

            else
            {
                Logger.Trace("HandleElement - UnSupported Outlook365 Element");

                ApplicationChangedNotification(false, "");
            }
        }

        private void ClearBodyElements()
        {
            _readingPane = null;
            _headerElement = null;
            _tabsElement = null;
            _sendButton = null;
            _groupElement = null;
        }

        public override void RegisterListeners()
        {
            RegisterWinHookWindowMoveListener();

            RegisterTextChangeListener();

            // Only a body with a found group gets the extra scroll listener; subject fields get
            // none.
            if (_isBody && _groupElement != null)
            {
                Listeners.ScrollListener.Register(AutomationAction(), _groupElement, this, true);
            }

            RegisterUiaWindowListener();

            RegisterTextSelectionChangedListener();
        }

        public override string GetAllText(System.Threading.CancellationToken cancellationToken = default)
        {
            // The base text is passed through the Outlook regex list, so _fullText excludes
            // matched original-message content.
            return StringHelper.RemoveOriginalMessage(base.GetAllText(cancellationToken), AutomationConstants.Outlook365RegexList);
        }

        public override string[] GetVisibleText()
        {
            // Line endings are removed from the base class's visible lines before they are
            // returned.
            return Helpers.TextHelper.RemoveLineEndings(base.GetVisibleText());
        }

        public override bool Replace(int start, int end, int range, string originalPhrase, string replacement)
        {
            // A null element ends Replace early; the element is read again on the worker thread
            // because it may change in between.
            var currentElement = GetCurrentElement();

            if (currentElement == null) return false;

            var selectionVerified = false;

            AutomationAction().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var element = GetCurrentElement();

                    if (element == null) return;

                    var textPattern = Helpers.TextPatternHelper.GetTextPattern(element);
                    // Without a text pattern the helper is still called with null range, but its
                    // result is discarded, so selectionVerified stays false and Replace returns
                    // false.
                    if (textPattern == null)
                    {
                        TrySelectAndVerifyTextRange(null, null, originalPhrase, "Outlook365 Replace");
                        return;
                    }

                    // The adjusted range is tried first; only if it fails verification is a range
                    // built directly from the offsets.
                    var textRange = Helpers.TextPatternHelper.GetRangeElementWithAdjustments(start, end, range, originalPhrase, textPattern);

                    selectionVerified = TrySelectAndVerifyTextRange(textPattern, textRange, originalPhrase, "Outlook365 Replace - adjusted");


                    if (!selectionVerified)
                    {
                        Logger.Debug("Outlook365 Replace - adjusted range did not verify; trying direct offset range.");
                        textRange = Helpers.TextPatternHelper.GetRangeElementWithoutFindText(start, end, range, originalPhrase, textPattern);
                        selectionVerified = TrySelectAndVerifyTextRange(textPattern, textRange, originalPhrase, "Outlook365 Replace - direct-offset");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in Outlook365 Replace - element may have become stale");
                }
            }, false);

            // ReplaceSelectedText runs after the worker-thread call and only when one of the two
            // selections was verified.
            if (!selectionVerified)
                return false;

            return ReplaceSelectedText(replacement);
        }

        public override List<PositionRectangle> ScrollRangeIntoViewAndGetPositions(int start, int end, int range, string phrase)
        {
            var element = GetCurrentElement();

            if (element == null)
                return new List<PositionRectangle>();

            var positions = new List<PositionRectangle>();

            AutomationAction().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = Helpers.TextPatternHelper.GetTextPattern(element);

                    if (textPattern == null)
                        return;

                    // GetText(-1) requests the full document text with no length limit; a null
                    // result becomes an empty string.
                    var text = textPattern.DocumentRange.GetText(-1) ?? string.Empty;

                    // The same normalization result is passed to both resolvers and the anchor
                    // lookup, so all offsets map the same way.
                    var normalizationResult = Helpers.TextHelper.CreateIdentityMap(text);

                    positions = Helpers.LineAnchoredResolver.Resolve(
                        textPattern,
                        normalizationResult,
                        start,
                        end,
                        Logger,
                        out _);

                    // Visibility is judged against this class's GetPosition, so a body is measured
                    // within its reading-pane bounds before any scrolling.
                    if (Helpers.ChromiumTextRangeScroller.IsComfortablyVisible(positions, GetPosition()))
                        return;

                    var textRange = Helpers.ChromiumTextRangeScroller.ResolveAnchor(
                        textPattern,
                        text,
                        normalizationResult,
                        start,
                        end);

                    // If no anchor is found, the method returns the positions from the first
                    // resolve, which may be empty.
                    if (textRange == null)
                    {
                        Logger.Warn($"New Outlook scroll anchor could not be resolved. start={start}, end={end}");
                        return;
                    }

                    Helpers.ChromiumTextRangeScroller.ScrollIntoView(textRange, Logger, "New Outlook scroll");

                    positions = Helpers.LineAnchoredResolver.Resolve(
                        textPattern,
                        normalizationResult,
                        start,
                        end,
                        Logger,
                        out _);

                    // After scrolling, a second resolve that returns nothing falls back to the
                    // range's visible rectangles, keeping only those with positive width and
                    // height, unless the range touches the border.
                    if (positions.Count == 0 && !CheckTextRangeTouchesBorder(textRange, element))
                    {
                        positions = Helpers.TextPatternHelper.GetTextPositionsInVisibleRange(textRange)
                            .Where(position => position.Width > 0 && position.Height > 0)
                            .ToList();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed; positions keeps whatever was last
                    // assigned.
                    Logger.Trace(ex, "Exception in New Outlook ScrollRangeIntoViewAndGetPositions");
                }
            }, false);

            return positions;
        }

        public override PositionRectangle GetPosition()
        {
            if (_readingPane != null)
            {
                // The reading pane is bounded using the header as the top element, the tabs as the
                // bottom element and the send button.
                return GetPosition(_readingPane, _headerElement, _tabsElement, _sendButton);
            }

            return base.GetPosition();
        }

        private PositionRectangle GetPosition(IUIAutomationElement element, IUIAutomationElement topElement, IUIAutomationElement bottomElement, IUIAutomationElement sendButton)
        {
            var positon = new PositionRectangle();

            AutomationAction().WorkerThread.ExecuteSync(() =>
            {
                // The rectangle is computed on the worker thread and scaled to screen DPI before
                // it is returned.
                positon = DraleDex.Common.ScreenHelper.ScaleToScreenDpi(UIA.Helpers.ElementHelper.GetOutlook365BoundingRectangle(element, topElement, bottomElement, sendButton));
            }, false);

            return positon;
        }
    }
}
