/*
 * Connects UI Automation focus tracking to the rest of the application and serves text queries and
 * edits for whichever element has focus. A static focus hook passes window handles to
 * FocusEventDelegate, which starts a new focus session, cancels the previous one and hands the
 * rest of the work to the thread pool. The COM automation objects are created on a dedicated MTA
 * worker thread, and most calls into the current app archetype are queued on that thread. Static
 * AppArchetypeHelper events are re-raised as this instance's events. Where both locks are taken,
 * the archetype activation lock is always taken before the focus session lock.
 */
using System.Collections.Concurrent;
using Interop.UIAutomationClient;
using DraleDex.AppSettings;
using DraleDex.Common;
using static DraleDex.Common.Constants;
using DraleDex.Common.Extensions;
using DraleDex.Common.Models;
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.UIAccess.AppArchetypes;
using DraleDex.UIAccess.Bridge;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Helpers;
using DraleDex.UIAccess.Hooks;
using DraleDex.UIAccess.Model;
using DraleDex.Hooks;
using DraleDex.Threading;
using NLog;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using DraleDex.UIAccess.Common;

namespace DraleDex.UIAccess
{  
    /// <summary>
    /// Main implementation of the automation to detect App Type, Reads the text and Sets up listeners for text changes
    /// </summary>
    public partial class AutomationV2Impl : IAutomation
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read once for the type; IsOwnProcess compares focused process names against it without
        /// regard to case.
        /// </summary>
        private static readonly string OwnProcessName = Process.GetCurrentProcess().ProcessName;
        private readonly IAppSettings _appSettingsContext;
        /// <summary>
        /// Holds only the processes of applications with checking enabled; IsAppEnabled searches it
        /// and RefreshEnabledApplications rebuilds it.
        /// </summary>
        private readonly ConcurrentBag<SupportedProcess> _enabledProcesses = new();
        /// <summary>
        /// Assigned inside the worker-thread callback started by the constructor and handed to
        /// archetype helpers through AppArchetypeHelper.OnAutomationAction.
        /// </summary>
        private AutomationComponents _automationComponents;
        private string _lastFocusedProcess = string.Empty;
        /// <summary>
        /// Archetype for the focused element; ResetCurrentApp sets it to null, and every query
        /// below returns an empty or false result while it is null.
        /// </summary>
        private IAppArchetype? _currentApp;
        private IUIAutomationCacheRequest? _cacheRequest;
        /// <summary>
        /// Replaced on every focus event, so the token given to a focus task is cancelled as soon
        /// as the next focus event arrives or Stop runs.
        /// </summary>
        private CancellationTokenSource _focusEventCts = new();
        /// <summary>
        /// Begin starts a new session and IsCurrent tells whether a captured session is still the
        /// newest, so late work from an older focus event can be dropped.
        /// </summary>
        private readonly FocusSessionGeneration _focusSessionGeneration = new();
        private readonly object _focusSessionSync = new();
        private readonly object _archetypeActivationSync = new();
        private readonly IWebAppBridgeService? _bridgeService;
        private readonly UnderlineClickInterceptor? _clickInterceptor;
        private readonly IWorkerThread _workerThread;
        /// <summary>
        /// Backing field for ThreadSafeSupported; it only ever holds 0 or 1 and is touched only
        /// through Interlocked.
        /// </summary>
        private int _threadSafeSupported;
        private bool started;
        private const int DebounceDelayMilliseconds = 400;

        public event TextChanged? TextChanged;
        public event PositionChanged? PositionChanged;
        public event FocusChanged? FocusChanged;
        public event ScrollChanged? ScrollChanged;
        public event TextInForegroundChanged? TextInForegroundChanged;
        public event TextSelectionChanged? TextSelectionChanged;
        public event CleanOverlay? CleanOverlay;
        public event WindowSizeChanged? WindowSizeChanged;

        internal bool ThreadSafeSupported
        {
            // Compare-exchange with equal value and comparand never changes the field, so it acts
            // as an atomic read that returns 1 only when support is set.
            get => Interlocked.CompareExchange(ref _threadSafeSupported, 1, 1) == 1;
            set
            {
                if (value)
                {
                    // Writes 1 only when the field holds 0; since it only holds 0 or 1, the result
                    // is an atomic set.
                    Interlocked.CompareExchange(ref _threadSafeSupported, 1, 0);
                }
                else
                {
                    Interlocked.CompareExchange(ref _threadSafeSupported, 0, 1);
                }
            }
        }

        /// <summary>
        /// Holds every supported process of every application, including those whose checking is
        /// disabled, unlike _enabledProcesses.
        /// </summary>
        public List<SupportedProcess> SupportedProcessList { get; set; } = [];

        public AutomationV2Impl(IAppSettings appSettings, IWebAppBridgeService? bridgeService = null, UnderlineClickInterceptor? clickInterceptor = null)
        {
            _appSettingsContext = appSettings;
            _bridgeService = bridgeService;
            _clickInterceptor = clickInterceptor;

            // The UIA objects below are created on this MTA thread, and later automation work is
            // sent back to it.
            _workerThread = WorkerThreadFactory.GetThread("AutomationThread", ApartmentState.MTA);
            _workerThread.Run(() =>
            {
                var automation = new CUIAutomation8();
                // A true condition matches every element, so the tree walker built from it walks
                // the whole element tree without filtering.
                var controlView = automation.CreateTrueCondition();
                var treeWalker = automation.CreateTreeWalker(controlView);

                _automationComponents = new AutomationComponents
                {
                    Automation = automation,
                    TreeWalker = treeWalker,
                    WorkerThread = _workerThread
                };

                // The cache request prefetches the text pattern and the name, password and control
                // type properties so they can be read from the cache.
                _cacheRequest = automation.CreateCacheRequest();
                _cacheRequest.AddPattern(UIA_PatternIds.UIA_TextPatternId);
                _cacheRequest.AddProperty(UIA_PropertyIds.UIA_NamePropertyId);
                _cacheRequest.AddProperty(UIA_PropertyIds.UIA_IsPasswordPropertyId);
                _cacheRequest.AddProperty(UIA_PropertyIds.UIA_ControlTypePropertyId);
            });


            //Events Linking
            AppArchetypeHelper.OnWindowChanged += delegate(string application, bool enabled, PositionRectangle? position, string text, string[] texts, string textId)
            {
                // Each handler passes the arguments of the static AppArchetypeHelper event
                // unchanged to the matching instance event; with no subscriber the
                // null-conditional invoke does nothing.
                FocusChanged?.Invoke(application, enabled, position, text, texts, textId);
            };

            AppArchetypeHelper.OnScrollChanged += delegate(bool scrollStarted, PositionRectangle position, string[] texts)
            {
                ScrollChanged?.Invoke(scrollStarted, position, texts);
            };

            AppArchetypeHelper.OnPositionChanged += delegate(bool started, PositionRectangle position, string[] texts)
            {
                PositionChanged?.Invoke(started, position, texts);
            };

            AppArchetypeHelper.OnTextChanged += delegate(PositionRectangle position, string text, string[] texts) { TextChanged?.Invoke(position, text, texts); };

            AppArchetypeHelper.OnTextInForegroundChanged += delegate(bool foreground) { TextInForegroundChanged?.Invoke(foreground); };

            AppArchetypeHelper.OnTextSelectionChanged += delegate(PositionRectangle selectionPosition, bool degenerate, bool isAtStart) { TextSelectionChanged?.Invoke(selectionPosition, degenerate, isAtStart); };

            AppArchetypeHelper.OnWindowSizeChanged += delegate(PositionRectangle position, string[] texts) { WindowSizeChanged?.Invoke(position, texts); };

            // Lets archetype helpers fetch this instance's automation components on demand.
            AppArchetypeHelper.OnAutomationAction += delegate() { return _automationComponents; };
        }

        #region Automation Implementation
        /// <summary>
        /// Start automation to listen for new input fields
        /// </summary>
        public void Start()
        {
            // After this call each focus change reaches FocusEventDelegate as a window handle.
            FocusHook.HookUpStatic(FocusEventDelegate);
            Logger.Debug("Started Automation V2");
        }

        /// <summary>
        /// Stop Automation completely
        /// </summary>
        public void Stop()
        {
            // Same lock order as ResetCurrentApp; beginning a new session makes any focus work
            // already running fail its IsCurrent checks.
            lock (_archetypeActivationSync)
            {
                lock (_focusSessionSync)
                {
                    _focusSessionGeneration.Begin();

                    try
                    {
                        // A failed cancel is only logged so that the rest of the shutdown still
                        // runs.
                        _focusEventCts.Cancel();
                    }
                    catch (Exception ex)
                    {
                        Logger.Trace(ex, "Failed to cancel focus session while stopping automation");
                    }

                    if (_clickInterceptor != null) _clickInterceptor.IsEnabled = false;
                }
            }

            // Runs after both locks are released: deactivates the bridge, clears the UIA handlers
            // and hooks, then unhooks the focus hook.
            _bridgeService?.Deactivate();
            _workerThread.Run(RemoveAllListeners);

            FocusHook.TryUnHookStatic();
            Logger.Debug("Stopped Automation V2");
        }
        #endregion


        #region Methods
        public void RefreshEnabledApplications(List<SupportedApplication> applicationList)
        {
            // Both collections are emptied and refilled; for example app A enabled with x and y
            // and app B disabled with z give enabled {x, y} and list [x, y, z].
            _enabledProcesses.Clear();
            SupportedProcessList.Clear();
            foreach (var app in applicationList)
            {
                foreach (var p in app.SupportedProcesses)
                {
                    if (app.CheckingEnabled)
                    {
                        _enabledProcesses.Add(p);
                    }

                    SupportedProcessList.Add(p);
                }
            }

            Logger.Trace("RefreshEnabledApplications: " + string.Join(", ", _enabledProcesses.Select(e => e.ToString())));
        }        

        /// <summary>
        /// Get the On Screen Text Positions of the current text
        /// </summary>
        public void GetOnScreenPositions(int start, int end, int range, string phrase, Action<List<PositionRectangle>> callback)
        {
            // Does nothing, and never calls the callback, while ThreadSafeSupported is false.
            Logger.Trace($"GetOnScreenPositions: Start:{start} / End:{end} / Range:{range} / Phrase:{phrase} / ThreadSafeSupport={ThreadSafeSupported}");

            if (ThreadSafeSupported)
            {
                // Queued on the worker thread without waiting; with no current app the callback
                // receives an empty list.
                _workerThread.ExecuteSync(() =>
                {
                    var positions = _currentApp?.GetOnScreenTextPosition(start, end, range, phrase) ?? [];

                    // The callback runs on the thread pool and the fault-only continuation logs
                    // its exception instead of leaving it unobserved.
                    Task.Run(() => { callback(positions); }).ContinueWith(t =>
                    {
                        if (t.Exception != null)
                        {
                            Logger.Trace(t.Exception, "Task.Run Exception");
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }, waitForResult: false);
            }
        }

        public List<TextSpan> GetIgnoreRanges()
        {
            // Volatile.Read picks up an archetype assigned on another thread; a null archetype
            // yields an empty list.
            return Volatile.Read(ref _currentApp)?.GetIgnoreRanges() ?? [];
        }

        public void ScrollRangeIntoView(int start, int end, int range, string phrase, Action<List<PositionRectangle>> callback)
        {
            Logger.Trace($"ScrollRangeIntoView: Start:{start} / End:{end} / Range:{range} / Phrase:{phrase} / ThreadSafeSupport={ThreadSafeSupported}");
            
            // Same gating and threading as GetOnScreenPositions, but the archetype scrolls the
            // range into view before measuring it.
            if (ThreadSafeSupported)
            {
                _workerThread.ExecuteSync(() =>
                {
                    var positions = _currentApp?.ScrollRangeIntoViewAndGetPositions(start, end, range, phrase) ?? [];

                    Task.Run(() => { callback(positions); }).ContinueWith(t =>
                    {
                        if (t.Exception != null)
                        {
                            Logger.Trace(t.Exception, "Task.Run Exception");
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }, waitForResult: false);
            }
        }

        /// <summary>
        /// Replace matching text within spell check range        
        /// </summary>        
        public void Replace(int start, int end, int range, string originalPhrase, string replacement, Action<bool> callback)
        {
            // Runs on the worker thread; the callback receives false when there is no current app.
            _automationComponents.WorkerThread.Run(() =>
            {
                Logger.Trace($"Replace: CurrentApp is Null = {_currentApp == null} / Start:{start} / End:{end} / Range:{range} / Phrase:{originalPhrase} / Replacement={replacement}");

                var res = false;
                if (_currentApp != null)
                {
                    res = _currentApp.Replace(start, end, range, originalPhrase, replacement);
                }

                // Dispatcher.CurrentDispatcher is evaluated on the worker thread, so the callback
                // is queued on that thread's dispatcher, which is created if the thread has none
                // yet.
                Dispatcher.CurrentDispatcher.BeginInvoke(() => { callback(res); });                
            });
        }

        /// <summary>
        /// Replace full text in the current app with the replacement text     
        /// </summary>
        public void ReplaceFullText(string replacement, Action<bool> callback)
        {
            // Same flow as Replace, but the archetype replaces its whole text with the
            // replacement.
            _automationComponents.WorkerThread.Run(() =>
            {
                Logger.Trace($"ReplaceFullText: CurrentApp is Null = {_currentApp == null} / Replacement={replacement}");

                var res = false;
                if (_currentApp != null)
                {
                    res = _currentApp.ReplaceFullText(replacement);
                }

                Dispatcher.CurrentDispatcher.BeginInvoke(() => { callback(res); });                
            });
        }

        private void ResetCurrentApp(string processName, FocusSessionContext focusSession)
        {
            // Cheap check before taking locks; it is repeated under the locks because a newer
            // focus event can begin in between.
            if (!_focusSessionGeneration.IsCurrent(focusSession))
            {
                Logger.Trace($"Skipping stale application reset - Process={processName} / Session={focusSession.Generation}");
                return;
            }

            Logger.Trace("ResetCurrentApp - Process Name = " + processName);
            lock (_archetypeActivationSync)
            {
                lock (_focusSessionSync)
                {
                    if (!_focusSessionGeneration.IsCurrent(focusSession))
                    {
                        return;
                    }

                    // The click interceptor is switched off unless focus moved into this
                    // application's own process.
                    if (_clickInterceptor != null && !IsOwnProcess(processName)) _clickInterceptor.IsEnabled = false;

                    // Listeners and helper state are cleared before the archetype reference is
                    // dropped, all while the locks are held.
                    RemoveAllListeners();
                    AppArchetypeHelper.Reset();
                    _currentApp = null;
                }
            }

            // FocusChanged reports the process as disabled with empty values on the thread pool,
            // and only if the session is still current when the task runs.
            Task.Run(() =>
                {
                    if (_focusSessionGeneration.IsCurrent(focusSession))
                    {
                        FocusChanged?.Invoke(processName, false, null, string.Empty, Array.Empty<string>(), string.Empty);
                    }
                    else
                    {
                        Logger.Trace($"Skipping stale unsupported-application callback - Process={processName} / Session={focusSession.Generation}");
                    }
                })
                .ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        Logger.Trace(t.Exception, "Task.Run Exception");
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void FocusEventDelegate(nint hwnd)
        {
            FocusSessionContext focusSession;
            CancellationToken token;

            // The session swap happens under the focus lock so that a new session number and its
            // token always go together.
            lock (_focusSessionSync)
            {
                focusSession = _focusSessionGeneration.Begin();

                var newCts = new CancellationTokenSource();
                token = newCts.Token;
                // The old source is swapped out atomically, then cancelled and disposed; failures
                // are only logged.
                var old = Interlocked.Exchange(ref _focusEventCts, newCts);
                try
                {
                    old.Cancel();
                    old.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "Failed to cancel previous focus session");
                }
            }

            // The hook thread does only the session swap; the rest of the focus handling runs on
            // the thread pool with the captured session and token.
            _ = Task.Run(() => ProcessFocusEventAsync(hwnd, focusSession, token));
        }

        private void RemoveAllListeners()
        {
            // UIA handler removal is queued on the worker thread, while the scroll and window-move
            // hooks are unhooked on the calling thread.
            _workerThread?.Run(() =>
            {
                _automationComponents.Automation?.RemoveAllEventHandlers();
            });

            ScrollHook.TryUnHookStatic();
            WindowMoveHook.TryUnHookStatic();
        }

        private bool ProcessIgnored(string processName, IUIAutomationElement? sender, AutomationComponents automationComponents)
        {
            try
            {
                if (sender != null)
                {
                    // Only explorer, compared case-sensitively and with a non-null sender, can be
                    // ignored, and only when ElementHelper finds a class to skip through the tree
                    // walker.
                    if (processName.Equals("explorer"))
                    {
                        Logger.Trace("ProcessIgnored Explorer - Process = " + processName + " / ClassName = " + sender.CurrentClassName);
                        if (ElementHelper.ContainsClassToSkip(sender, automationComponents.TreeWalker))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.Debug(e, "Error while checking Ignored process:");
                // Any failure while checking counts as ignored.
                return true;
            }
        }

        private bool IsAppEnabled(string appName)
        {
            // True when any enabled process matches the name; an empty bag gives false.
            return _enabledProcesses.Any(x => x.HasProcessName(appName));
        }

        /// <summary>
        /// Refreshes the text selection information from UIA.
        /// Does not invoke SelectionChanged event - callers should handle continuation.
        /// </summary>
        public void RefreshTextSelection()
        {
            // Fire-and-forget on the worker thread; errors from the archetype are logged at trace
            // level.
            _workerThread.ExecuteSync(() =>
            {
                try
                {
                    _currentApp?.RefreshTextSelection();
                }
                catch (Exception ex)
                {
                    Logger.Trace(ex, "RefreshTextSelectionAfterFocus failed");
                }
            }, waitForResult: false); // Don't wait - don't block calling thread
        }

        public PositionRectangle? GetCurrentElementPosition()
        {
            // Returns null when thread-safe support is off; otherwise queries the archetype on the
            // caller's thread and turns exceptions into null.
            if (!ThreadSafeSupported) return null;
            try
            {
                return _currentApp?.GetPosition();
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "GetCurrentElementPosition failed");
                return null;
            }
        }

        public void RefreshWindowSize()
        {
            try
            {
                // Runs on the caller's thread; failures are logged as warnings and not rethrown.
                _currentApp?.RefreshWindowSize();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "RefreshWindowSize failed");
            }
        }

        private static bool IsOwnProcess(string processName)
        {
            return string.Equals(processName, OwnProcessName, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsOwnProcessOrWebView(string processName)
        {
            // The WebView2 host process is treated the same as this application's own process.
            return IsOwnProcess(processName) ||
                   string.Equals(processName, "msedgewebview2", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps the window to a process id through ProcessHelper, then opens the Process; on true
        /// the caller owns the Process and must dispose it.
        /// </summary>
        private static bool TryResolveFocusedProcess(nint hwnd, out Process? process, out string processName)
        {
            process = null;
            processName = string.Empty;

            try
            {
                var processId = ProcessHelper.GetRequiredProcessId(Convert.ToInt32(WinHook.GetWindowThreadProcessId(hwnd)));
                process = Process.GetProcessById(processId);
                processName = process.ProcessName ?? string.Empty;
            }
            catch (Exception)
            {
                // On any failure the partly opened Process is disposed and the method reports
                // false with a null process.
                process?.Dispose();
                process = null;
                return false;
            }

            // A process with an empty name also counts as a failure and is disposed.
            if (string.IsNullOrEmpty(processName))
            {
                process.Dispose();
                process = null;
                return false;
            }

            return true;
        }

        public void GetCurrentSentencePhraseAndPosition(List<SentenceRange> sentenceRanges, Action<List<SentenceRange>, List<PositionRectangle>, List<string>, Paragraph[], MainSentenceProperties> callback)
        {
            // Runs on the worker thread; the callback is skipped when there is no app, the caret
            // index is -1, no fallback sentence exists or no positions are found.
            _automationComponents.WorkerThread.Run(() =>
            {
                MainSentenceProperties info = new MainSentenceProperties();
                List<SentenceRange> sentences = sentenceRanges;
                var caretIndex = -1;
                var phrase = string.Empty;
                // TotalSentences counts the caller's ranges, or 0 when the list is null.
                info.TotalSentences = sentenceRanges?.Count ?? 0;
                if (_currentApp == null) return;

                // For Word in insider mode or testing group 2, Word's own selection sentence
                // replaces the caller's ranges and supplies the phrase.
                if (_currentApp.ApplicationType == SupportedProcess.MicrosoftWord &&
                    (_appSettingsContext.GetInsiderMode() || _appSettingsContext.GetTestingGroup() == 2))
                {
                    var res = _currentApp.GetSentenceSelectionIndexAndText();
                    if (res != null && res.Length > 0)
                    {
                        sentences =
                        [
                            new SentenceRange
                            {
                                Start = res.Start,
                                End = res.End,
                                Length = res.Length
                            }
                        ];

                        phrase = res.Phrase;
                    }
                    else
                    {
                        // If Word gives nothing, the caller's ranges are kept as they are, and the
                        // method stops only when they are null or empty.
                        caretIndex = -1;
                        Logger.Info("Failed to get sentence info from Word.");
                        if (sentences == null || sentences.Count == 0) return;
                    }
                }
                else
                {
                    // -1 aborts, -2 keeps all ranges and triggers paragraph handling below, and
                    // any other index picks the range that contains it with both ends inclusive,
                    // e.g. ranges 0-10 and 11-25 with caret 11 pick 11-25.
                    caretIndex = _currentApp.GetCaretOrSelectionIndex(_appSettingsContext.GetInsiderMode());
                    Logger.Info($"Caret Index: {caretIndex}");
                    if (caretIndex == -1) return;
                    else if (caretIndex != -2)
                        sentences =
                        [
                            sentenceRanges?.Find(r => r.Start <= caretIndex && r.End >= caretIndex)
                        ];
                }

                // The full text is fetched only when the caret index is -2, split on newline
                // characters with empty entries kept.
                var texts = (
                        caretIndex == -2
                        ? _currentApp?.GetAllText(CancellationToken.None)?.Split(Constants.NewLineChars, StringSplitOptions.None)
                        : []
                    ) ?? [];

                var paragraphs = texts.Length > 0
                    ? CommonMethods.ProcessParagraphs(texts)
                    : [];

                Logger.Info($"Sentence Range: {sentences.FirstOrDefault()?.Start} - {sentences.LastOrDefault()?.End}");

                // With no containing range outside Word, a caret past the last range's end takes
                // the last range; otherwise the first range starting after the caret, e.g. ranges
                // 0-10 and 20-30 with caret 15 or 40 both give 20-30.
                if (sentences.FirstOrDefault() == null && _currentApp.ApplicationType != SupportedProcess.MicrosoftWord)
                {
                    var lastSentence = sentenceRanges?.OrderByDescending(r => r.End).FirstOrDefault();
                    if (lastSentence != null && caretIndex > lastSentence.End)
                    {
                        sentences = [lastSentence];
                        Logger.Info($"Adjusted Sentence Range: {sentences.FirstOrDefault()?.Start} - {sentences.LastOrDefault()?.End}");
                    }
                    else
                    {
                        var nextSentence = sentenceRanges?.OrderBy(r => r.Start).FirstOrDefault(r => r.Start > caretIndex);
                        // No range starts after the caret, so nothing is reported.
                        if (nextSentence == null) return;
                        sentences = [nextSentence];
                        Logger.Debug($"Adjusted Sentence Range (caret in gap, prefer right): {sentences.FirstOrDefault()?.Start} - {sentences.LastOrDefault()?.End}");
                    }
                }

                // One position query covers the span from the first sentence start to the last
                // sentence end; the phrase is non-empty only on the Word path.
                var positions = _currentApp.GetOnScreenTextPosition(sentences.FirstOrDefault().Start, sentences.LastOrDefault().End, AutomationConstants.DocumentRangeIndex, phrase);

                if (positions is { Count: > 0 })
                {
                    // Each non-null sentence's text is read back from the document by index.
                    var phrases = sentences.Where(s => s != null)
                        .Select(s => _currentApp.GetPhraseFromDocumentByIndex(s.Start, s.End)).ToList();

                    info.SentenceStartIndex = sentences.FirstOrDefault().Start;
                    info.SentenceEndIndex = sentences.LastOrDefault().End;
                    info.SelectedSentenceCount = sentences.Count;
                    // UseParagraphs is true only when the -2 path produced paragraphs.
                    info.UseParagraphs = paragraphs.Length > 0;

                    Task.Run(() => { callback(sentences, positions, phrases, paragraphs, info); }).ContinueWith(t =>
                    {
                        if (t.Exception != null)
                        {
                            Logger.Trace(t.Exception, "Task.Run Exception");
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }
            });
        }      

        /// <summary>
        /// Runs on the caller's thread; a null app or an exception gives false with a null
        /// selection.
        /// </summary>
        public bool TryGetExactSelection(out ExactTextSelection? selection)
        {
            ExactTextSelection? result = null;

            try
            {
                _currentApp?.TryGetUserSelection(out result);
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "TryGetTextSelection failed");
            }

            selection = result;
            return selection != null;
        }
        #endregion
    }    
}
