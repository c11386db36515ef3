/*
 * Adapts the shared UI Automation archetype to Microsoft Teams edit fields. HandleElement accepts
 * a focused element only if it is a writable edit with an empty ControllerFor array and an
 * automation id without "people-picker-input". It then records the element, finds its window,
 * attaches listeners, caches the text and reports the change. Rectangles for "new-message-" fields
 * are clipped to the enclosing message pane. Range lookups run synchronously on the automation
 * worker thread, trying OccurrenceResolver before plain offsets. Replace tries occurrence-based
 * selection first, then offset-based selection on a re-found edit, and replaces text only once a
 * selection is verified.
 */
using Interop.UIAutomationClient;
using static DraleDex.Common.Constants;
using DraleDex.UIAccess.Common.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UIA = DraleDex.UIAccess;

namespace DraleDex.UIAccess.AppArchetypes
{
    internal class MsTeamsArchetype : BaseAppArchetype
    {
        public override SupportedProcess ApplicationType => SupportedProcess.MsTeams;

        protected override NLog.Logger Logger => NLog.LogManager.GetCurrentClassLogger();

        public MsTeamsArchetype(IUIAutomationElement element, FocusChanged onFocusChanged, PositionChanged onPositionChanged, ScrollChanged onScrollChanged, TextChanged onTextChanged, AutomationAction automationAction, WindowSizeChanged onWindowSizeChanged, TextSelectionChanged onTextSelectionChanged = null)
            : base(element, onFocusChanged, onPositionChanged, onScrollChanged, onTextChanged, automationAction, onWindowSizeChanged, onTextSelectionChanged)
        {
            // A replacement that still has more than one space-separated part after trimming is
            // pasted through the clipboard; otherwise it is typed as key strokes. For example, "
            // hello world " trims to "hello world", splits into two parts and is pasted, while
            // "hello" or an empty string yields one part and is typed.
            ReplaceAction = (string replacement) =>
            {
                return replacement.Trim().Split(' ').Length > 1
                ? UIA.Helpers.TextReplacementHelper.ReplaceUsingClipboard(replacement)
                : NativeHelper.NativeInputSimulator.SimulateKeyStrokes(replacement);
            };

            // Whole-text replacement always goes through the text pattern helper, regardless of
            // how many words it has.
            FullTextReplaceAction = UIA.Helpers.TextReplacementHelper.ReplaceFullTextUsingTextPattern;
        }

        public override void HandleElement(IUIAutomationElement element)
        {
            // The checks short-circuit left to right, so the null test guards every later call and
            // IsEligibleElement runs only on writable edits.
            if (element != null && isEdit(element) && isElementWritable(element) && IsEligibleElement(element))
            {

                // The element is stored before the window lookup, listener registration and text
                // read that follow.
                _focusedElement = element;

                SetWindowElement();

                RegisterListeners();

                _fullText = GetAllText();

                Logger.Trace($"HandleElement - Supported MS Teams Elemenet - FullText Length = {_fullText.Length}");

                var runtimeId = GetElementRuntimeId(element);

                // A supported element is reported with its runtime id; the initial text position
                // is set only after that notification.
                ApplicationChangedNotification(true, runtimeId);

                SetTextElementInitialPosition();
            }

            else
            {
                Logger.Trace("HandleElement - UnSupported MS Teams Element");

                // Unsupported or null elements are reported with false and an empty runtime id; no
                // listeners are registered for them.
                ApplicationChangedNotification(false, "");
            }
        }

        private bool IsEligibleElement(IUIAutomationElement element)
        {
            // An element whose ControllerFor array has any entry is rejected, as is one whose
            // automation id contains "people-picker-input".
            var controllerFor = element.CurrentControllerFor;
            var automationId = GetElementAutomationId(element);

            return controllerFor.Length == 0 && !automationId.Contains("people-picker-input");
        }

        public override void RegisterListeners()
        {
            RegisterTextChangeListener();
            RegisterWinHookWindowMoveListener();

            // The immediate parent gets a scroll listener with the flag false only when it exists;
            // the enclosing document gets a structure listener and a scroll listener with the flag
            // true.
            var parentElement = GetParentElement(GetCurrentElement());

            if (parentElement != null)
            {
                RegisterUiaScrollListener(parentElement, false);
            }

            RegisterStructureChangListener(GetParentDocumentElement(GetCurrentElement()));
            RegisterUiaScrollListener(GetParentDocumentElement(GetCurrentElement()), true);

            RegisterUiaWindowListener();
            RegisterUiaWindowCloseListener();

            RegisterTextSelectionChangedListener();
        }

        public override void SetWindowElement()
        {
            // The window lookup runs synchronously on the worker thread, walking with the
            // automation tree walker to the element of class "TeamsWebView".
            AutomationAction().WorkerThread.ExecuteSync(() =>
            {
                _windowElement = UIA.Helpers.ElementHelper.GetWindowElementByClassName(GetCurrentElement(), AutomationAction().TreeWalker, "TeamsWebView");
            }, false);

        }

        public override PositionRectangle GetPosition()
        {
            var curElement = GetCurrentElement();

            // For "new-message-" fields the parent's rectangle is limited to the pane found by
            // "message-pane-layout-a11y"; a result with negative height or width becomes an empty
            // rectangle.
            if (GetElementAutomationId(curElement).Contains("new-message-"))
            {
                var parentElement = GetParentElement(curElement);
                var outerPane = GetOuterPaneOrDocument(curElement, "message-pane-layout-a11y");

                var preparePosition = DraleDex.Common.Helpers.PositionRectangleHelper.LimitToOuterRectangle(GetPosition(parentElement), GetPosition(outerPane));

                return preparePosition.Height >= 0 && preparePosition.Width >= 0
                    ? preparePosition
                    : new PositionRectangle();
            }

            return base.GetPosition();
        }

        public override List<PositionRectangle> GetOnScreenTextPosition(int start, int end, int range, string phrase)
        {
            var currentElement = GetCurrentElement();

            // A missing element returns an empty list without dispatching to the worker thread.
            if (currentElement == null) return new List<PositionRectangle>();

            var positions = new List<PositionRectangle>();

            // positions is replaced only inside the lambda, so it stays empty when there is no
            // text pattern, no range, a border-touching range or an exception.
            AutomationAction().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var textPattern = UIA.Helpers.TextPatternHelper.GetTextPattern(currentElement);

                    if (textPattern == null) return;

                    var element = ResolveTextRange(textPattern, start, end, range, phrase);

                    if (element != null && !CheckTextRangeTouchesBorder(element, currentElement))
                    {
                        positions = UIA.Helpers.TextPatternHelper.GetTextPositionsInVisibleRange(element);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged at trace level and swallowed, leaving the caller with
                    // an empty list.
                    Logger.Trace(ex, "Exception in GetOnScreenTextPosition - element may have become stale");
                }
            }, false);

            return positions;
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
                    var textPattern = UIA.Helpers.TextPatternHelper.GetTextPattern(element);

                    if (textPattern == null) return;

                    var textRange = ResolveTextRange(textPattern, start, end, range, phrase);

                    if (textRange == null) return;

                    // If the range does not touch the border and its rectangles are comfortably
                    // visible within GetPosition, the method returns without scrolling.
                    if (!CheckTextRangeTouchesBorder(textRange, element))
                    {
                        positions = UIA.Helpers.TextPatternHelper.GetTextPositionsInVisibleRange(textRange);

                        // GetPosition is this class's override, so a "new-message-" field is
                        // judged against the clipped pane rectangle.
                        if (UIA.Helpers.ChromiumTextRangeScroller.IsComfortablyVisible(positions, GetPosition()))
                            return;
                    }

                    // After scrolling, positions are measured again; a range that still touches
                    // the border yields an empty list.
                    UIA.Helpers.ChromiumTextRangeScroller.ScrollIntoView(textRange, Logger, "MS Teams scroll");

                    positions = CheckTextRangeTouchesBorder(textRange, element)
                        ? new List<PositionRectangle>()
                        : UIA.Helpers.TextPatternHelper.GetTextPositionsInVisibleRange(textRange);
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in ScrollRangeIntoViewAndGetPositions - element may have become stale");
                }
            }, false);

            return positions;
        }

        private IUIAutomationTextRange ResolveTextRange(IUIAutomationTextPattern textPattern, int start, int end, int range, string phrase)
        {
            // The occurrence-based lookup comes first; only when it returns null is the range
            // built from the offsets alone.
            return OccurrenceResolver.ResolveTextRange(phrase, start, end, range, textPattern)
                ?? UIA.Helpers.TextPatternHelper.GetRangeElementWithoutFindText(start, end, range, phrase, textPattern);
        }

        public override bool Replace(int start, int end, int range, string originalPhrase, string replacement)
        {
            // The cached full text is refreshed before any selection is attempted.
            _fullText = GetAllText();

            var element = ReacquireEditElement();

            if (element == null)
                return false;

            // When occurrence-based selection succeeds, the selection is replaced directly;
            // otherwise a warning with the phrase length (-1 for null) is logged and offsets are
            // used.
            if (OccurrenceResolver.TrySelectForReplace(element, start, end, range, originalPhrase))
                return ReplaceSelectedText(replacement);

            Logger.Warn($"[OccurrenceResolver] MS Teams Replace failed via occurrence paths, falling back to offset-based replace. phraseLength={originalPhrase?.Length ?? -1}");

            return ReplaceUsingOffsets(start, end, range, originalPhrase, replacement);
        }

        private bool ReplaceUsingOffsets(int start, int end, int range, string originalPhrase, string replacement)
        {
            var selectSuccess = false;

            AutomationAction().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    var currentElement = GetCurrentElement();
                    // The edit is searched for again by matching both the current automation id
                    // and the Edit control type in the parent's subtree, which includes the parent
                    // itself.
                    var condition = AutomationAction().Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_AutomationIdPropertyId, currentElement.CurrentAutomationId);
                    var condition2 = AutomationAction().Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, UIA_ControlTypeIds.UIA_EditControlTypeId);
                    var andCondition = AutomationAction().Automation.CreateAndCondition(condition, condition2);

                    var parentElement = GetParentElement(currentElement);
                    var docElement = parentElement?.FindFirst(TreeScope.TreeScope_Subtree, andCondition);

                    if (docElement == null) return;

                    // If the found edit lacks keyboard focus, input is simulated and deleted, then
                    // the worker thread blocks for 200 ms before the text pattern is read.
                    if (docElement.CurrentHasKeyboardFocus == 0)
                    {

                        UIA.NativeHelper.NativeInputSimulator.SimulateAndDeleteInput();
                        Task.Delay(200).Wait();
                    }

                    var textPattern = UIA.Helpers.TextPatternHelper.GetTextPattern(docElement);

                    if (textPattern == null)
                    {
                        Logger.Warn("MS Teams Replace - TextPattern is null.");

                        return;
                    }

                    var textRange = UIA.Helpers.TextPatternHelper.GetRangeElementWithoutFindText(start, end, range, originalPhrase, textPattern);

                    // Selection is verified against originalPhrase, so a range built from stale
                    // offsets is not replaced.
                    selectSuccess = TrySelectAndVerifyTextRange(textPattern, textRange, originalPhrase, "MS Teams Replace");

                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Exception in MS Teams Replace - element may have become stale");
                }
            }, false);

            // ReplaceSelectedText runs outside the worker-thread call and only after a verified
            // selection; otherwise false is returned.
            if (selectSuccess)
            {
                return ReplaceSelectedText(replacement);
            }

            Logger.Warn($"MS Teams Replace could not verify target text. phraseLength={originalPhrase?.Length ?? -1}");

            return false;
        }
    }
}
