/*
 * Adapts the shared archetype base to WordPad's document control. A focused document element
 * becomes the tracked element, gets its window and listeners set up, has its full text cached, and
 * is then announced as active. Any other element, or null, is announced as inactive. Replacements
 * are routed to ReplaceUsingSystemMessage, and phrase rectangles are computed on the automation
 * worker thread.
 */
using Interop.UIAutomationClient;
using DraleDex.Common;
using static DraleDex.Common.Constants;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Helpers;
using NLog;
using System;
using System.Collections.Generic;

namespace DraleDex.UIAccess.AppArchetypes;

internal class WordPadArchetype : BaseAppArchetype
{
    public override SupportedProcess ApplicationType => SupportedProcess.Wordpad;
    protected override Logger Logger => LogManager.GetCurrentClassLogger();

    public WordPadArchetype(IUIAutomationElement element, FocusChanged onFocusChanged,
        PositionChanged onPositionChanged, ScrollChanged onScrollChanged, TextChanged onTextChanged,
        AutomationAction automationAction, WindowSizeChanged onWindowSizeChanged, TextSelectionChanged onTextSelectionChanged = null) : base(element,
        onFocusChanged, onPositionChanged, onScrollChanged, onTextChanged, automationAction, onWindowSizeChanged, onTextSelectionChanged) => ReplaceAction = ReplaceUsingSystemMessage;

    public override void HandleElement(IUIAutomationElement element)
    {
        // Only document elements are tracked; anything else, including null, falls to the inactive
        // branch.
        if (element != null && isDocument(element))
        {
            _focusedElement = element;
            SetWindowElement();
            RegisterListeners();
            _fullText = GetAllText();
            CheckWindowState();
            // The element's runtime id is sent with the notification as the identifier for this
            // text.
            string bundle = GetElementRuntimeId(element);
            ApplicationChangedNotification(true, bundle);
        }
        else
        {
            // An empty id goes with the inactive notification because there is no element to
            // identify.
            ApplicationChangedNotification(false, "");
        }
    }

    public override void RegisterListeners()
    {
        RegisterWinHookWindowMoveListener();
        RegisterTextChangeListener();
        RegisterUiaScrollListener();
        RegisterUiaWindowListener();
        RegisterTextSelectionChangedListener();
    }


    /// <summary>
    /// Returns an empty list when there is no current element, no matching range, no bounds or any
    /// exception; errors are logged at debug level only.
    /// </summary>
    public override List<PositionRectangle> GetOnScreenTextPosition(int start, int end, int range, string phrase)
    {
        var list = new List<PositionRectangle>();
        var element = GetCurrentElement();
        if (element == null) return list;

        AutomationAction().WorkerThread.ExecuteSync(() =>
        {
            try
            {
                IUIAutomationTextRange textRange = TextPatternHelper.GetRangeElement(start, end, range, phrase, TextPatternHelper.GetTextPattern(element));
                if (textRange == null) return;
                double[] textPosition = textRange != null ? TextPatternHelper.GetTextRanges(textRange) : null;
                // This is the same range object, so expanding it also changes textRange; the
                // bounds were already read on the line above, so the rectangles cover only the
                // phrase while the line-wide range is used for the font lookup.
                IUIAutomationTextRange expandedRange = textRange;
                expandedRange?.ExpandToEnclosingUnit(TextUnit.TextUnit_Line);

                if (textPosition == null || expandedRange == null)
                    return;
                // The raw bound coordinates are turned into rectangles using the largest font in
                // the enclosing line, and each is copied into a PositionRectangle.
                CommonMethods.ConvertToRectangles(textPosition, TextRangeHelper.GetLargestFontInLine(expandedRange)).ForEach(e =>
                {
                    list.Add(new PositionRectangle { X = e.X, Y = e.Y, Width = e.Width, Height = e.Height });
                });
            }
            catch (Exception e)
            {
                Logger.Debug(e, "Error in GetOnScreenTextPosition in Wordpad");
            }

        });
        return list;
    }
}
