/*
 * Accepts only document elements from focus. On acceptance it stores the element, resolves its
 * window, registers listeners, caches the full text in _fullText and sends a supported
 * notification carrying the runtime id. Any other element sends an unsupported notification.
 * Replacement text is sent with ReplaceUsingSystemMessage; positions and scrolling come from the
 * base class unchanged.
 */
using static DraleDex.Common.Constants;
using Interop.UIAutomationClient;
using NLog;
using LogManager = NLog.LogManager;

namespace DraleDex.UIAccess.AppArchetypes
{
    internal class Win11NotepadArchetype : BaseAppArchetype
    {
        public override SupportedProcess ApplicationType => SupportedProcess.Win11Notepad;

        protected override Logger Logger => LogManager.GetCurrentClassLogger();

        public Win11NotepadArchetype(IUIAutomationElement element,FocusChanged onFocusChanged,
            PositionChanged onPositionChanged, ScrollChanged onScrollChanged, TextChanged onTextChanged, AutomationAction automationAction,
            WindowSizeChanged onWindowSizeChanged, TextSelectionChanged onTextSelectionChanged = null) : 
            base(element, onFocusChanged, onPositionChanged, onScrollChanged, onTextChanged, automationAction, onWindowSizeChanged, onTextSelectionChanged)
        {
            ReplaceAction = ReplaceUsingSystemMessage;
        }

        public override void HandleElement(IUIAutomationElement element)
        {
            if (element != null && isDocument(element))
            {
                _focusedElement = element;
                SetWindowElement();
                RegisterListeners();
                // Text is cached before CheckWindowState and the notification.
                _fullText = GetAllText();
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
        public override void RegisterListeners()
        {
            RegisterWinHookWindowMoveListener();
            RegisterTextChangeListener();
            RegisterTextSelectionChangedListener();
            RegisterUiaScrollListener();
            RegisterUiaWindowListener();
        }
    }
}
