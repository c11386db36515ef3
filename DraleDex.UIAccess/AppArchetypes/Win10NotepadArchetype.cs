/*
 * Handles a document-style editor whose caller offsets have to be reduced by the number of '\n'
 * characters that come before them. HandleElement accepts only document elements; it stores the
 * element, registers listeners and notifies with the runtime id, without caching _fullText.
 * GetOnScreenTextPosition, ScrollRangeIntoViewAndGetPositions and Replace all call
 * GetLineBreakCount(start, range) and subtract the result from both start and end before building
 * ranges. Replace focuses the element, selects and verifies the phrase, then deletes or sends the
 * replacement and raises TextChanged with fresh text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static DraleDex.Common.Constants;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Helpers;
using Interop.UIAutomationClient;
using NLog;
using LogManager = NLog.LogManager;

namespace DraleDex.UIAccess.AppArchetypes
{
    internal class Win10NotepadArchetype : BaseAppArchetype
    {
        public override SupportedProcess ApplicationType => SupportedProcess.Notepad;

        protected override Logger Logger => LogManager.GetCurrentClassLogger();

        public Win10NotepadArchetype(IUIAutomationElement element,FocusChanged onFocusChanged,
            PositionChanged onPositionChanged, ScrollChanged onScrollChanged, TextChanged onTextChanged, AutomationAction automationAction,
            WindowSizeChanged onWindowSizeChanged, TextSelectionChanged onTextSelectionChanged = null) : 
            base(element, onFocusChanged, onPositionChanged, onScrollChanged, onTextChanged, automationAction, onWindowSizeChanged, onTextSelectionChanged)
        {
            // Replace's non-empty path sends text through ReplaceUsingSystemMessage.
            ReplaceAction = ReplaceUsingSystemMessage;
        }

        public override void HandleElement(IUIAutomationElement element)
        {
            // Null or non-document elements only trigger a false notification; _focusedElement
            // keeps its previous value.
            if (element != null && isDocument(element))
            {
                _focusedElement = element;
                SetWindowElement();
                RegisterListeners();
                CheckWindowState();
                var id = GetElementRuntimeId(element);
                ApplicationChangedNotification(true, id);
                return;
            }
            
            ApplicationChangedNotification(false);
        }

        /// <summary>
        /// Registers five listeners, with no bounding-rectangle listener.
        /// </summary>
        public sealed override void RegisterListeners()
        {
            RegisterWinHookWindowMoveListener();
            RegisterTextChangeListener();
            RegisterUiaScrollListener();
            RegisterUiaWindowListener();
            RegisterTextSelectionChangedListener();
        }

        public override List<PositionRectangle> GetOnScreenTextPosition(int start, int end, int range, string phrase)
        {
            IUIAutomationElement element = GetCurrentElement();
            if (element == null) return new List<PositionRectangle>();
            List<PositionRectangle> rect = new List<PositionRectangle>();

            // The line breaks before start are subtracted from the offsets for the rectangle lookup.
            AutomationAction.Invoke().WorkerThread.ExecuteSync(() =>
            {
                try
                {
                    // Example: if two '\n' characters come before offset 12, a span of 12 to 15 is
                    // looked up as 10 to 13.
                    var additionalChar = GetLineBreakCount(start, range);
                    var textPattern = TextPatternHelper.GetTextPattern(element);
                    var textRangeElement = TextPatternHelper.GetRangeElement(start - additionalChar, end - additionalChar, range, phrase, textPattern);
                    
                    // Rectangles are returned only when a range is found and it does not touch the
                    // element border; otherwise, or on an exception, the list stays empty.
                    if (textRangeElement != null && !CheckTextRangeTouchesBorder(textRangeElement, element))
                    {
                        rect = TextPatternHelper.GetTextPositionsInVisibleRange(textRangeElement);
                    }
                }
                catch (Exception e)
                {
                    Logger.Trace(e, "Exception in GetOnScreenTextPosition - element may have become stale");
                }           
            });
            return rect;
        }

        public override List<PositionRectangle> ScrollRangeIntoViewAndGetPositions(int start, int end, int range, string phrase)
        {
            // Same line-break adjustment as GetOnScreenTextPosition.
            var additionalChar = GetLineBreakCount(start, range);
            return base.ScrollRangeIntoViewAndGetPositions(start - additionalChar, end - additionalChar, range, phrase);
        }

        /// <summary>
        /// Returns false when there is no element, no range can be resolved or SelectText fails.
        /// The element gets input focus before selection, so the delete or replace input that
        /// follows applies to it.
        /// </summary>
        public override bool Replace(int start, int end, int range, string originalPhrase, string replacement)
        {
            var currentElement = GetCurrentElement();
            if (currentElement == null) return false;
            var additionalChar = GetLineBreakCount(start, range);
            var elementWithRange = TextPatternHelper.GetRangeElementWithAdjustments(start - additionalChar, end - additionalChar, range, originalPhrase,
                TextPatternHelper.GetTextPattern(currentElement));
            if (elementWithRange == null) return false;
            FocusCurrentElementForInput();

            if (TextPatternHelper.SelectText(elementWithRange, originalPhrase))
            {
                // An empty or null replacement is done by DeleteAction instead of ReplaceAction.
                if (string.IsNullOrEmpty(replacement))
                {
                    DeleteAction();
                }
                else
                {
                    ReplaceAction(replacement);
                }
                // Listeners get the new cursor position, full text and visible text after the
                // edit.
                TextChanged?.Invoke(GetPosition(), GetAllText(), GetVisibleText());
                return true;
            }

            // The phrase text itself goes to the error log.
            Logger.Error("not able to find Text [" + originalPhrase + "]");
            return false;
        }

        /// <summary>
        /// Reads at most limitPosition characters of the base range, since GetText takes a maximum
        /// length, and counts the '\n' characters among them. Returns 0 when there is no element,
        /// no range or no text.
        /// </summary>
        private int GetLineBreakCount(int limitPosition, int range)
        {
            var currentElement = GetCurrentElement();
            if (currentElement == null) return 0;
            var textPattern = TextPatternHelper.GetTextPattern(currentElement);

            var textRange = TextPatternHelper.GetBaseRange(range, textPattern);
            var valueString = textRange?.GetText(limitPosition);
            var count = valueString?.Count(c => c.Equals('\n'));
            return count ?? 0;
        }
    }
}
