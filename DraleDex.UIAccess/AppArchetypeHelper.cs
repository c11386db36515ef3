/*
 * Maps a process name to an application-specific archetype object that reads and writes text in
 * that app through UI Automation, and keeps the most recent one in a single static slot.
 * GetAppArchetype resolves the name to a supported-process value, builds the matching archetype
 * with the class's static event delegates as its callbacks, installs a session guard on it and
 * returns it. Reset clears the slot. Both methods take the same lock, so a creation and a reset
 * never interleave. Handlers must be added to the static events before GetAppArchetype runs,
 * because each archetype receives the delegate values present when it is constructed.
 */
using System.Diagnostics.CodeAnalysis;
using Interop.UIAutomationClient;
using DraleDex.Common;
using DraleDex.UIAccess.AppArchetypes;
using NLog;
using static DraleDex.Common.CommonMethods;

namespace DraleDex.UIAccess
{
    /// <summary>
    /// The class is static, so the stored archetype and all the events are shared by every caller
    /// in the assembly.
    /// </summary>
    internal static class AppArchetypeHelper
    {
        /// <summary>
        /// NLog logger named after this class; archetype creation is logged at Trace level and
        /// unmatched process names at Debug level.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds the archetype most recently built by GetAppArchetype. It is null before the first
        /// call, after Reset, and after a call whose name matched no supported process. Each call
        /// that gets past the argument check overwrites it, so only one archetype is current at a
        /// time.
        /// </summary>
        private static IAppArchetype? _currentAppArchetype;
        /// <summary>
        /// Lock object shared by GetAppArchetype and Reset to guard _currentAppArchetype.
        /// </summary>
        private static readonly object Sync = new();

        /// <summary>
        /// Returns an application-specific IAppArchetype based on the provided app name that can read and write
        /// data from that application.
        /// </summary>
        internal static IAppArchetype? GetAppArchetype(IUIAutomationElement uiAutomationElement, string processName, bool testingGroup = false, Func<bool>? isCurrentSession = null)
        {
            // A null or empty name, or a null element, returns null at once without taking the
            // lock or touching the stored archetype, so the previously stored one stays in place.
            if (string.IsNullOrEmpty(processName) || uiAutomationElement == null!) return null;

            lock (Sync)
            {
                // The name is resolved inside the lock, so the lookup and the assignment it drives
                // act as one step with respect to Reset.
                var supportedProcess = FindProcessByString(processName);
                switch (supportedProcess)
                {
                    case Constants.SupportedProcess.Notepad_Windows11:
                        Logger.Trace("GetAppArchetype - Notepad W11");
                        // Every branch passes the same seven event delegates in the same order:
                        // window, position, scroll, text, automation action, window size,
                        // selection. Reading an event here yields its current delegate value, so a
                        // handler subscribed later is not seen by this archetype, and with no
                        // subscribers the argument is null.
                        _currentAppArchetype = new Win11NotepadArchetype(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged);
                        break;
                    case Constants.SupportedProcess.Notepad_Windows10:
                        Logger.Trace("GetAppArchetype - Notepad W10");
                        _currentAppArchetype = new Win10NotepadArchetype(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged);
                        break;
                    case Constants.SupportedProcess.Wordpad:
                        Logger.Trace("GetAppArchetype - Wordpad");
                        _currentAppArchetype = new WordPadArchetype(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged);
                        break;
                    case Constants.SupportedProcess.Outlook:
                        Logger.Trace("GetAppArchetype - Outlook");
                        _currentAppArchetype = new OutlookArchetype(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged);
                        break;
                    case Constants.SupportedProcess.Word:
                        Logger.Trace($"GetAppArchetype - Word (Testing Group={testingGroup})");
                        // Word is the only process with two archetypes: testingGroup false, the
                        // default, builds WordArchetype, and true builds WordArchetypeV2.
                        _currentAppArchetype = testingGroup == false ?
                            new WordArchetype(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged) :
                            new WordArchetypeV2(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged);
                        break;
                    case Constants.SupportedProcess.Outlook_365:
                        Logger.Trace("GetAppArchetype - Outlook 365");
                        _currentAppArchetype = new Outlook365Archetype(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged);
                        break;
                    case Constants.SupportedProcess.WhatsApp:
                        Logger.Trace("GetAppArchetype - WhatsApp");
                        _currentAppArchetype = new WhatsappArchetype(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged);
                        break;
                    case Constants.SupportedProcess.WhatsApp_WebView:
                        Logger.Trace("GetAppArchetype - WhatsApp (WebView2-based)");
                        _currentAppArchetype = new WhatsappWebViewArchetype(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged);
                        break;
                    case Constants.SupportedProcess.Slack:
                        Logger.Trace("GetAppArchetype - Slack");
                        _currentAppArchetype = new SlackAppArchetype(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged);
                        break;
                    case Constants.SupportedProcess.Asana:
                        Logger.Trace("GetAppArchetype - Asana");
                        _currentAppArchetype = new AsanaAppArchetype(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged);
                        break;
                    case Constants.SupportedProcess.Telegram:
                        Logger.Trace("GetAppArchetype - Telegram");
                        _currentAppArchetype = new TelegramAppArchetype(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged);
                        break;
                    case Constants.SupportedProcess.Thunderbird:
                        Logger.Trace("GetAppArchetype - Thunderbird");
                        _currentAppArchetype = new ThunderbirdAppArchetype(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged);
                        break;
                    case Constants.SupportedProcess.MSTeams:
                        Logger.Trace("GetAppArchetype - MS Teams");
                        _currentAppArchetype = new MsTeamsArchetype(uiAutomationElement, OnWindowChanged, OnPositionChanged, OnScrollChanged, OnTextChanged, OnAutomationAction, OnWindowSizeChanged, OnTextSelectionChanged);
                        break;
                    default:
                        Logger.Debug("GetAppArchetype - No suitable app acstract for " + processName);
                        // An unsupported name clears the stored archetype rather than leaving the
                        // previous app's instance in place, and the method then returns null.
                        _currentAppArchetype = null;
                        break;
                }

                // When the caller passes no predicate, the guard installed is one that always
                // returns true; when no archetype was built, the null-conditional call is skipped.
                _currentAppArchetype?.SetSessionGuard(isCurrentSession ?? (() => true));

                // The returned instance is the same object that stays stored until the next
                // successful call or Reset.
                return _currentAppArchetype;
            }
        }

        /// <summary>
        /// Only drops the stored reference; it leaves event subscriptions and the archetype object
        /// itself untouched.
        /// </summary>
        internal static void Reset()
        {
            lock (Sync)
            {
                _currentAppArchetype = null;
            }
        }

        /// <summary>Subscribe to a UIA window change event</summary>
        [ExcludeFromCodeCoverage]
        internal static event FocusChanged OnWindowChanged;

        /// <summary>Subscribe to a UIA position change event</summary>
        [ExcludeFromCodeCoverage]
        internal static event PositionChanged OnPositionChanged;

        /// <summary>Subscribe to a UIA window scroll event</summary>
        [ExcludeFromCodeCoverage]
        internal static event ScrollChanged OnScrollChanged;

        /// <summary>Subscribe to a UIA text change event</summary>
        [ExcludeFromCodeCoverage]
        internal static event TextChanged OnTextChanged;

        /// <summary>Subscribe to a UIA text selection event</summary>
        [ExcludeFromCodeCoverage]
        internal static event TextSelectionChanged OnTextSelectionChanged;

        /// <summary>Subscribe to a UIA window foreground event, in apps where we aren't focused</summary>
        [ExcludeFromCodeCoverage]
        internal static event TextInForegroundChanged OnTextInForegroundChanged;

        /// <summary>Subscribe to a UIA window size change event</summary>
        [ExcludeFromCodeCoverage]
        internal static event WindowSizeChanged OnWindowSizeChanged;

        /// <summary>Subscribe to a UIA automation action event</summary>
        [ExcludeFromCodeCoverage]
        internal static event AutomationAction OnAutomationAction;
    }
}
