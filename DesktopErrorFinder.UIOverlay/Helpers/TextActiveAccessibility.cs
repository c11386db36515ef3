/*
 * Links UI automation events from the focused application to a text checker, an overlay that draws
 * error markers over that window, and the tray icon and tray window state. Automation events
 * update the cached app name, full text, visible text ranges, text id and window rectangle, and
 * post the full text to the checker. The checker's result event keeps only errors that fall inside
 * a visible range. It asks automation for each one's on-screen rectangles and adds the errors to
 * the overlay. Overlay card actions (fix, ignore, add to dictionary) go back to automation or the
 * checker and then update the tray icon. A cancellation token source, renewed on window changes,
 * results, ignores and moves, keeps position callbacks from an older pass from adding markers, and
 * two dispatcher timers debounce window moves and end the tray icon animation.
 */
using H.NotifyIcon;
using DraleDex.Analytics;
using DraleDex.UIAccess;
using DraleDex.UIAccess.Common.Model;
using Microsoft.Toolkit.Uwp.Notifications;
using NLog;
using DesktopErrorFinder.Analysis;
using DesktopErrorFinder.AppSettings;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.Common.Models;
using DesktopErrorFinder.CoreChecker;
using DesktopErrorFinder.UIOverlay.ViewModels;
using DesktopErrorFinder.WindowsApi.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace DesktopErrorFinder.UIOverlay.Helpers
{
    /// <summary>
    /// Subscribes to automation, checker and overlay view model events in the constructor; Dispose
    /// detaches only the three overlay card handlers and stops automation.
    /// </summary>
    public class TextActiveAccessibility : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static, so every instance shares the view model assigned by the most recently
        /// constructed one.
        /// </summary>
        private static OverlayViewModel _overlayViewModelViewModel;
        private readonly TrayAppWindowViewModel _trayAppWindowViewModel;

        private readonly IChecker _checker;
        private readonly IAnalyzer _analyzer;
        private readonly IAppSettings _appSettingsContext;
        private readonly IAnalytics _analytics;

        /// <summary>
        /// Set on each window change from the enabled apps in settings; while null, text changes
        /// and scroll ends post nothing to the checker.
        /// </summary>
        private SupportedProcess _currentProcess;
        /// <summary>
        /// Restarted on every position change and stopped in its own tick, so it fires once, 250 ms
        /// after the last move event.
        /// </summary>
        private DispatcherTimer _errorPositionOnWindowMoveTimer;
        /// <summary>
        /// Restarted whenever text is posted; its 1 s tick ends the tray animation once the checker
        /// is no longer busy.
        /// </summary>
        private DispatcherTimer _iconAnimationTimer;

        private readonly IAutomation _automation;

        public Action<string> SettingsAction { get; set; }
        public Action SessionInvalidatedAction { get; set; }

        /// <summary>
        /// Language of the last non-empty result, kept so the tray flag still shows a language when
        /// a later result is empty.
        /// </summary>
        private CoreLanguage _previousLanguageFlag;
        private readonly NotifyIconHelper _notifyIconHelper;

        /// <summary>
        /// Set on window change and scroll end; the next HandleErrors then clears the overlay's
        /// errors and re-adds all filtered ones instead of adding only new ones.
        /// </summary>
        private bool _needFullRebuild = false;

        private string _currentApplicationName;
        private string _currentFullText;
        private string[] _currentVisibleTexts;
        private string _currentTextId = String.Empty;
        private PositionRectangle _currentWindowPosition;
        /// <summary>
        /// Replaced by RenewUiCancellationToken; cancelling the old source marks position lookups
        /// started under it as stale.
        /// </summary>
        private CancellationTokenSource _rebuildUiCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Replaced on each RequestRedraw so that, of several requests within 100 ms, only the last
        /// one redraws.
        /// </summary>
        private CancellationTokenSource _requestRedrawToken = new CancellationTokenSource();
        /// <summary>
        /// Count of the latest checker result before filtering to visible ranges, so errors
        /// scrolled out of view still count toward the tray badge.
        /// </summary>
        private int _totalErrorCount = 0;

        public TextActiveAccessibility(IAutomation automation, OverlayViewModel overlayViewModel, IAppSettings appSettingsContext, 
                                        TrayAppWindowViewModel trayAppWindowViewModelObject, IChecker checker, IAnalyzer analyzer, 
                                        NotifyIconHelper notifyIconHelper, IAnalytics analytics)
        {
            // Any exception is logged and the subscriptions after the failing step are not made.
            try
            {
                _automation = automation;
                _overlayViewModelViewModel = overlayViewModel;
                _trayAppWindowViewModel = trayAppWindowViewModelObject;
                _analyzer = analyzer;
                _checker = checker;
                _notifyIconHelper = notifyIconHelper;
                _appSettingsContext = appSettingsContext;
                _analytics = analytics;

                _overlayViewModelViewModel.FixError += ErrorControl_FixError;
                _overlayViewModelViewModel.IgnoreError += ErrorControl_IgnoreError;
                _overlayViewModelViewModel.AddErrorToDictionary += ErrorControl_AddErrorToDictionary;
                overlayViewModel.OpenCloseAction += OnOpenCloseErrorCardAction;

                // Both timers run on the application dispatcher, so their ticks touch the view
                // models on the UI thread.
                _errorPositionOnWindowMoveTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
                _errorPositionOnWindowMoveTimer.Tick += errorPositionOnWindowMove_Tick;
                _errorPositionOnWindowMoveTimer.Interval = TimeSpan.FromMilliseconds(250);

                _iconAnimationTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
                _iconAnimationTimer.Tick += (sender, e) => { IconAnimationTimer_Tick(); };
                _iconAnimationTimer.Interval = TimeSpan.FromMilliseconds(1000);

                _automation.TextChanged += IAutomation_TextChanged;
                _automation.WindowChanged += IAutomation_WindowChanged;
                _automation.ScrollChanged += IAutomation_ScrollChanged;
                _automation.PositionChanged += IAutomation_PositionChanged;
                _automation.TextInForegroundChanged += IAutomation_OnTextInForegroundChanged;

                // The tray view model gets the same checker instance this class listens to.
                trayAppWindowViewModelObject.Checker = _checker;
                _checker.ErrorResult += IChecker_TextCheckResult;
                _checker.CurrentDispatcher = Application.Current.Dispatcher;
                _checker.ServerError += IChecker_GetServerResponseError;
                _checker.PaidSubscription += IChecker_PaidSubscription;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to initialize");
            }
        }

        /// <summary>
        /// Reports the card action to both analytics sinks with the app name and the current full
        /// text length, so it relies on a window change having already cached the text.
        /// </summary>
        private void OnOpenCloseErrorCardAction(bool open)
        {
            _analyzer.TrackEvent(open ? "open_error-card" : "close_error-card", _currentApplicationName, "", 
                _currentFullText.Length.ToString(), "");

            _analytics.TrackEvent(open ? "suggestion_card_shown" : "suggestion_card_closed", "error_card", "action", _currentApplicationName, _currentFullText.Length.ToString());
        }

        /// <summary>
        /// Regaining the foreground re-posts the cached text under the cached id so markers return;
        /// losing it hides the whole overlay.
        /// </summary>
        private void IAutomation_OnTextInForegroundChanged(bool isInForeground)
        {
            if (isInForeground)
            {
                Logger.Trace($"IAutomation_OnTextInForegroundChanged - isInForeground = {isInForeground} / Full Text Chars = {_currentFullText.Length}" +
                             $"  / Text Id = {_currentTextId}");
                _checker.PostFullText(_currentFullText, _currentTextId);
            }
            else
            {
                Logger.Trace($"IAutomation_OnTextInForegroundChanged - isInForeground={isInForeground}");
                CleanOverlay();
            }
        }

        /// <summary>
        /// An identical rectangle is ignored. A new one is cached, markers are cleared and the
        /// timer restarted, so a drag producing many events triggers one rebuild 250 ms after the
        /// last event.
        /// </summary>
        private void IAutomation_PositionChanged(PositionRectangle rectangle, string[] visibleTexts)
        {
            Logger.Trace($"IAutomation_PositionChanged - New PosRect = {rectangle} / Current PosRect = {_currentWindowPosition} / VisibleTexts = {visibleTexts.Length}");

            // Check whether rectangle == _currentWindowPosition
            if (_currentWindowPosition.Equals(rectangle))
            {
                Logger.Trace($"IAutomation_PositionChanged Current Position = New Position");
            }
            else
            {
                _currentWindowPosition = rectangle;
                _currentVisibleTexts = visibleTexts;
                _overlayViewModelViewModel.CloseErrorPopup();
                _overlayViewModelViewModel.ClearErrors();
                _errorPositionOnWindowMoveTimer.Stop();
                _errorPositionOnWindowMoveTimer.Start();
            }
            
        }

        /// <summary>
        /// Entry point for a focus change. The token is renewed first so callbacks from the
        /// previous window are discarded, then state is cached and the tray status set. Then the
        /// app is blocked (unsupported or not enabled), paused (checking disabled), or checked in
        /// full.
        /// </summary>
        private void IAutomation_WindowChanged(string application, bool checkingEnabled, PositionRectangle? windowPosition, 
                                                string fullText, string[] texts, bool textInFocus, string textId)
        {
            Logger.Trace($"IAutomation_WindowChanged - App = {application} / Checking Enabled = {checkingEnabled} / Position = {windowPosition}");

            RenewUiCancellationToken();
            _currentApplicationName = application;
            _currentFullText = fullText;
            _currentVisibleTexts = texts;
            _currentTextId = textId;

            // Without a position the last known rectangle stays and is used to place the overlay.
            if (windowPosition.HasValue)
            {
                _currentWindowPosition = windowPosition.Value;
                Logger.Trace($"IAutomation_WindowChanged - _currentWindowPosition = {windowPosition.Value}");
            }

            // Supported means the name equals the string form of an entry in automation's
            // supported list, compared with plain Equals.
            var supported = _automation.SupportedApplicationList.Any(x => x.ToString().Equals(application));
            Logger.Trace($"IAutomation_WindowChanged - Supported = {supported}");
            CheckCurrentAppStatus(supported, application);

            if (supported)
            {
                _analytics.TrackEvent("active_app_changed", "user", "action", application);
                _trayAppWindowViewModel.ServerErrVisibility = Visibility.Collapsed;

                // A supported app that is not enabled in settings yields null and leaves the tray
                // icon blocked.
                _currentProcess = VerifyProcess(application);
                Logger.Trace($"IAutomation_WindowChanged - Current Process is Null = { _currentProcess == null } / TrayAppWindow VM is Null = { _trayAppWindowViewModel == null}");
                if (_currentProcess == null || _trayAppWindowViewModel == null)
                {
                    _iconAnimationTimer.Stop();
                    _notifyIconHelper.Blocked();
                    CleanOverlay();
                    return;
                }

                _trayAppWindowViewModel.RunningProcess = new RunningProcess
                {
                    ProcessIcon = _currentProcess.Icon,
                    ProcessName = application,
                    ProcessTitle = _currentProcess.Description,
                    IsAllowToCheck = _currentProcess.IsAllowToCheck
                };

                Logger.Trace($"IAutomation_WindowChanged - New Running Process - ProcessIcon = {_currentProcess.Icon} / " +
                              $"ProcessName = {application} / ProcessTitle = {_currentProcess.Description} / IsAllowToCheck = {_currentProcess.IsAllowToCheck}");

                _trayAppWindowViewModel.SetCurrentAppStatus();
                Logger.Trace($"IAutomation_WindowChanged - Finished _trayAppWindowViewModel.SetCurrentAppStatus()");

                if (checkingEnabled)
                {
                    // The hint toast is sent only for apps that qualify and that settings report
                    // as not yet notified.
                    if (CommonMethods.AppShowsForUserEnhancementHint(application) && !_appSettingsContext.UserExperienceNotifiedPerApp(application))
                    {
                        Logger.Trace($"IAutomation_WindowChanged - Shwoing User Experience Enhancement Notification");
                        SendUserExperienceEnhancementNotification(application);
                    }

                    Logger.Trace($"IAutomation_WindowChanged - Cleaning Overlay");
                    // Overlay is cleared, moved and focused before posting. The rebuild flag is
                    // set first so the result for this text replaces all markers.
                    CleanOverlay();
                    Logger.Trace($"IAutomation_WindowChanged - Updating Overlay Position = {_currentWindowPosition.ToRectangle()}");
                    _overlayViewModelViewModel.UpdateOverlayPosition(_currentWindowPosition.ToRectangle());

                    Logger.Trace($"IAutomation_WindowChanged - Set Overlay isFocused = True");
                    _overlayViewModelViewModel.isFocused = true;

                    _needFullRebuild = true;
                    Logger.Trace($"IAutomation_WindowChanged - PostFullText - CurrentFullText Chars = {_currentFullText.Length} / Text Id = {textId}");
                    _checker.PostFullText(_currentFullText, textId, true);

                    Logger.Trace($"IAutomation_WindowChanged - Restart Icon Animation Timer");
                    RestartIconAnimationTimer();
                }
                else
                {
                    Logger.Trace("IAutomation_WindowChanged - Checking Enabled = False");
                    Logger.Trace($"IAutomation_WindowChanged - Stop Icon Animation Timer");
                    _iconAnimationTimer.Stop();
                    Logger.Trace("IAutomation_WindowChanged - Set Notify Icon Helper to Paused");
                    _notifyIconHelper.Paused();
                    Logger.Trace("IAutomation_WindowChanged - Cleaning Overlay");
                    CleanOverlay();
                }
            }
            else
            {
                // Leaving for an unsupported app withdraws any pending hint toast by the same tag
                // that SendUserExperienceEnhancementNotification sets.
                ToastNotificationManagerCompat.History.Remove("showUserExperienceEnhancement");

                Logger.Trace($"IAutomation_WindowChanged - Stop Icon Animation Timer");
                _iconAnimationTimer.Stop();
                Logger.Trace("IAutomation_WindowChanged - Set Notify Icon Helper to Blocked");
                _notifyIconHelper.Blocked();
                Logger.Trace("IAutomation_WindowChanged - Cleaning Overlay");
                CleanOverlay();
            }
        }

        private void SendUserExperienceEnhancementNotification(string application)
        {
            // Title is the description from Constants.SupportedApps, or the raw process name when
            // no entry matches.
            var processDescription = Constants.SupportedApps.FirstOrDefault(x => x.ProcessName.Equals(application))?.Description ?? application;

            // The button carries action and appName arguments for whoever handles toast
            // activation; the tag lets the toast be removed from history later.
            new ToastContentBuilder()
            .AddText(processDescription)
                .AddText(LanguageResource.LocalizationProvider.GetLocalizedString("EnhanceUserExperienceDescription"))
                .AddButton(new ToastButton()
                    .SetContent(LanguageResource.LocalizationProvider.GetLocalizedString("ShowMe"))
                    .AddArgument("action", "showUserExperienceEnhancement")
                    .AddArgument("appName", application))
                .SetToastDuration(ToastDuration.Short)
            .Show(toast =>
            {
                toast.Tag = "showUserExperienceEnhancement";
            });
        }

        /// <summary>
        /// Closes the popup, drops focus, clears markers and hides the overlay; used wherever the
        /// current window is not being checked.
        /// </summary>
        private void CleanOverlay()
        {
            _overlayViewModelViewModel.CloseErrorPopup();
            _overlayViewModelViewModel.isFocused = false;
            _overlayViewModelViewModel.ClearErrors();
            _overlayViewModelViewModel.Hide();
        }

        /// <summary>
        /// The text is cached in every case, but it is posted only when the current process is
        /// enabled and allowed to check, which also restarts the busy animation.
        /// </summary>
        private void IAutomation_TextChanged(string fullText, string[] visibleTexts)
        {
            _currentFullText = fullText;
            _currentVisibleTexts = visibleTexts;

            if (_currentProcess != null && _currentProcess.IsAllowToCheck)
            {
                _overlayViewModelViewModel.CloseErrorPopup();
                RestartIconAnimationTimer();
                _checker.PostFullText(fullText, _currentTextId);
            }
        }

        /// <summary>
        /// Swaps the found and not-found visibilities; the inequality guards avoid setting a
        /// property to the value it already has.
        /// </summary>
        private void CheckCurrentAppStatus(bool isVisible, string application)
        {
            if (_trayAppWindowViewModel == null)
            {
                Logger.Trace($"CheckCurrentAppStatus - _trayAppWindowViewModel == null");
                return;
            }

            if (isVisible)
            {
                if (_trayAppWindowViewModel.CurrentAppFound != Visibility.Visible)
                {
                    _trayAppWindowViewModel.CurrentAppFound = Visibility.Visible;
                }

                if (_trayAppWindowViewModel.CurrentAppNotFound != Visibility.Collapsed)
                {
                    _trayAppWindowViewModel.CurrentAppNotFound = Visibility.Collapsed;
                }

                // Uses the count from the previous result, since no new result exists yet for this
                // window.
                _trayAppWindowViewModel.HideShowFlag(_totalErrorCount > 0);
                Logger.Trace($"CheckCurrentAppStatus - isVisible = {isVisible} / App = {application}");
            }
            else
            {
                if (_trayAppWindowViewModel.CurrentAppFound != Visibility.Collapsed)
                {
                    _trayAppWindowViewModel.CurrentAppFound = Visibility.Collapsed;
                }

                if (_trayAppWindowViewModel.CurrentAppNotFound != Visibility.Visible)
                {
                    _trayAppWindowViewModel.CurrentAppNotFound = Visibility.Visible;
                }

                _trayAppWindowViewModel.ServerErrVisibility = Visibility.Collapsed;                

                _trayAppWindowViewModel.HideShowFlag(false);
                Logger.Trace($"CheckCurrentAppStatus - isVisible = {isVisible} / App = {application}");
            }

            Logger.Trace($"CheckCurrentAppStatus - Setting Tray Window Current App Status");
            _trayAppWindowViewModel.SetCurrentAppStatus();
        }

        /// <summary>
        /// Cancels the current source and stores a new one; callers pass its token to the work they
        /// start next.
        /// </summary>
        private CancellationTokenSource RenewUiCancellationToken()
        {
            _rebuildUiCancellationTokenSource.Cancel();
            return _rebuildUiCancellationTokenSource = new CancellationTokenSource();
        }

        private SupportedProcess VerifyProcess(string elementProcessName)
        {
            return _appSettingsContext.GetEnabledApps().FirstOrDefault(x => x.ProcessName.EqualTo(elementProcessName));
        }

        /// <summary>
        /// Re-posting the text makes the next result go through FilterErrors again against the
        /// visible texts cached when scrolling ended.
        /// </summary>
        private void UpdateErrorPositionOnScroll()
        {
            Logger.Trace($"UpdateErrorPositionOnScroll");

            _checker.PostFullText(_currentFullText, _currentTextId);
        }

        /// <summary>
        /// Moves the overlay, then re-queries positions for the errors already shown under a fresh
        /// token.
        /// </summary>
        private void UpdateErrorPositionOnWindowMove()
        {
            Logger.Trace($"UpdateErrorPositionOnWindowMove");

            _overlayViewModelViewModel.UpdateOverlayPosition(_currentWindowPosition.ToRectangle());
            var ct = RenewUiCancellationToken();

            InitDrawError(ct.Token);
        }

        /// <summary>
        /// Iterates a snapshot because ErrorsToShow can change while lookups run. On cancellation
        /// the view model is told and the loop stops; each position callback replaces the error's
        /// rectangles and requests a debounced redraw.
        /// </summary>
        private void InitDrawError(CancellationToken cancellationToken)
        {
            Logger.Trace($"InitDrawError");

            foreach (var error in _overlayViewModelViewModel.ErrorsToShow.ToList())
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    _overlayViewModelViewModel.HandleCancellationRequested();
                    return;
                }

                if (error != null)
                {
                    _automation.GetOnScreenPositions(error.StartInRange,
                                                     error.EndInRange,
                                                     error.ContainingRange,
                                                     error.CoreError.originalPhrase,
                                                     (list) =>
                                                     {
                                                         var transformedPositions = new List<Rectangle>();
                                                         list.ForEach((e) =>
                                                         {
                                                             var ee = e.ToRectangle();
                                                             transformedPositions.Add(ee);
                                                         });

                                                         error.Positions = transformedPositions;
                                                         RequestRedraw();
                                                     });
                }
            }
        }

        /// <summary>
        /// Debounce: if ten callbacks arrive within 100 ms, each cancels the previous delay and
        /// only the last one reaches ReDraw.
        /// </summary>
        private void RequestRedraw()
        {
            Logger.Trace($"RequestRedraw");

            _requestRedrawToken.Cancel();
            _requestRedrawToken = new CancellationTokenSource();

            // ContinueWith also runs after a cancelled delay, so the continuation checks the
            // current source and returns if a newer request cancelled it.
            Task.Delay(TimeSpan.FromMilliseconds(100), _requestRedrawToken.Token).ContinueWith(c =>
            {
                if (_requestRedrawToken.IsCancellationRequested)
                {
                    return;
                }

                _overlayViewModelViewModel.ReDraw();
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Tracks the suggestion before the null check, so a card click with no fix text is still
        /// counted.
        /// </summary>
        private void ErrorControl_FixError(CoreMatch error, string fixText)
        {
            Logger.Trace($"ErrorControl_FixError");

            try
            {
                Logger.Info("Fix error");

                _analytics.TrackEvent("suggestion_applied", "error_card", "action", _currentApplicationName);

                if (fixText is null) return;

                // The red line entry is removed right away, before the text replacement reports
                // back.
                var redLineError = _overlayViewModelViewModel.RedLineErrorList.FirstOrDefault((x) => x.Id == error.id);
                if (redLineError != null) _overlayViewModelViewModel.RedLineErrorList.Remove(redLineError);

                var errorToShow = _overlayViewModelViewModel.ErrorsToShow.FirstOrDefault((e) => e.CoreError.id == error.id);

                // Automation replaces the original phrase at the error's range offsets with
                // fixText. The callback removes the error from the overlay whether or not it
                // worked and reports success or failure.
                _automation.Replace(
                    errorToShow.StartInRange,
                    errorToShow.EndInRange,
                    errorToShow.ContainingRange,
                    errorToShow.CoreError.originalPhrase,
                    fixText,
                    (result) =>
                    {
                        _overlayViewModelViewModel.ErrorsToShow.Remove(errorToShow);
                        _analyzer.TrackEvent((result) ? "apply_suggestion" : "failed_to_correct", _currentApplicationName);
                        if (result) _analytics.TrackEvent("suggestion_text_inserted", "error_card", "event", _currentApplicationName);
                    });
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to fix error " + ex.Message            );

            }
        }

        /// <summary>
        /// Removes the first red line entry with this id; does nothing if none matches.
        /// </summary>
        private void RemoveErrorFromRedline(string id)
        {
            Logger.Trace("RemoveErrorFromRedline");

            var redLineError = _overlayViewModelViewModel.RedLineErrorList.FirstOrDefault((x) => x.Id == id);

            if (redLineError != null)
            {
                _overlayViewModelViewModel.RedLineErrorList.Remove(redLineError);
            }
        }

        /// <summary>
        /// Removes the error, redraws the rest under a fresh token, tells the checker to ignore
        /// this rule for this phrase, and updates the tray icon.
        /// </summary>
        private void ErrorControl_IgnoreError(CoreMatch error)
        {
            _analytics.TrackEvent("suggestion_ignored", "error_card", "action", _currentApplicationName);
            Logger.Trace($"ErrorControl_IgnoreError");

            try
            {
                // First throws when no shown error has this CoreError; the catch below logs it.
                var errorToShow = _overlayViewModelViewModel.ErrorsToShow.First(e => e.CoreError == error);
                _overlayViewModelViewModel.ErrorsToShow.Remove(errorToShow);
                var ct = RenewUiCancellationToken();
                InitDrawError(ct.Token);
                _checker.SetIgnoreRule(errorToShow.CoreError.rule.id, errorToShow.CoreError.originalPhrase);
                RemoveErrorFromRedline(error.id);

                _analyzer.TrackEvent("ignore_suggestion", _currentApplicationName);
                FinishTrayIcon();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to ignore error");
            }
        }

        /// <summary>
        /// Like ignoring, but the phrase goes to the dictionary and the remaining markers are not
        /// re-positioned.
        /// </summary>
        private void ErrorControl_AddErrorToDictionary(CoreMatch error)
        {
            _analytics.TrackEvent("dictionary_added", "error_card", "action", _currentApplicationName);
            Logger.Trace($"ErrorControl_AddErrorToDictionary");

            try
            {
                _overlayViewModelViewModel.ErrorsToShow.Remove(
                    _overlayViewModelViewModel.ErrorsToShow.First(e => e.CoreError == error)
                );
                _checker.AddToDictionary(error.originalPhrase);
                RemoveErrorFromRedline(error.id);

                _analyzer.TrackEvent("add_to_dictionary", _currentApplicationName);
                FinishTrayIcon();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to add error to dictionary");
            }
        }

        public string GetCurrentAppName()
        {
            return _currentApplicationName;
        }

        /// <summary>
        /// Answers from the cached name via the IsSupportedApp extension, not from automation's
        /// supported list.
        /// </summary>
        public bool CurrentAppSupported()
        {
            return _currentApplicationName.IsSupportedApp();
        }

        /// <summary>
        /// Only the fix, ignore and dictionary handlers are removed here.
        /// </summary>
        public void Dispose()
        {
            Logger.Trace($"Dispose");

            _overlayViewModelViewModel.FixError -= ErrorControl_FixError;
            _overlayViewModelViewModel.IgnoreError -= ErrorControl_IgnoreError;
            _overlayViewModelViewModel.AddErrorToDictionary -= ErrorControl_AddErrorToDictionary;

            _automation.Stop();
        }

        /// <summary>
        /// Renewing first means position lookups from earlier results stop adding their errors once
        /// this result arrives.
        /// </summary>
        private void IChecker_TextCheckResult(List<ErrorToShow> errorsToShow)
        {
            Logger.Trace($"IChecker_TextCheckResult");
            var ct = RenewUiCancellationToken();
            HandleErrors(errorsToShow, ct.Token);
        }

        /// <summary>
        /// Stores the unfiltered count, finishes the tray icon unless the checker is still busy,
        /// and filters to visible ranges. It then removes shown errors that are no longer reported
        /// and adds errors with rectangles fetched asynchronously.
        /// </summary>
        private void HandleErrors(List<ErrorToShow> errorsToShow, CancellationToken token)
        {
            Logger.Trace($"HandleErrors");
            _totalErrorCount = errorsToShow.Count;
            if (!_checker.IsRunningInBackground)
            {
                FinishTrayIcon();
            }

            errorsToShow = FilterErrors(errorsToShow);
            _trayAppWindowViewModel.HideShowFlag(false);

            // Contains uses ErrorToShow equality, so errors that equal a reported one stay on
            // screen without a new lookup.
            foreach (var e in _overlayViewModelViewModel.ErrorsToShow.ToList().Where(e => !errorsToShow.Contains(e)))
            {
                _overlayViewModelViewModel.ErrorsToShow.Remove(e);
            }

            // A newer result or window change has taken over; the rest would only add stale
            // markers.
            if (token.IsCancellationRequested)
            {
                return;
            }

            List<ErrorToShow> errorsToAdd;

            // Full rebuild re-adds every filtered error and resets the flag, so later results only
            // add errors the overlay doesn't have.
            if (_needFullRebuild)
            {
                _overlayViewModelViewModel.ErrorsToShow.Clear();
                errorsToAdd = errorsToShow.ToList();
                InitDrawError(token);
                _needFullRebuild = false;
            }
            else
            {
                errorsToAdd = errorsToShow.FindAll(e => !_overlayViewModelViewModel.ErrorsToShow.Contains(e));
            }

            errorsToAdd.ForEach(e =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                if (e != null)
                {
                    _automation.GetOnScreenPositions(e.StartInRange,
                                                     e.EndInRange,
                                                     e.ContainingRange,
                                                     e.CoreError.originalPhrase,
                                                     (list) =>
                                                     {
                                                         // Checked both before and after building the
                                                         // rectangles, because the lookup completes later and
                                                         // the token may have been cancelled meanwhile.
                                                         if (!token.IsCancellationRequested)
                                                         {
                                                             var transformedPositions = new List<Rectangle>();
                                                             list.ForEach(l =>
                                                             {
                                                                 var ll = l.ToRectangle();
                                                                 transformedPositions.Add(ll);
                                                             });
                                                             e.Positions = transformedPositions;
                                                             if (!token.IsCancellationRequested)
                                                             {
                                                                 _overlayViewModelViewModel.ErrorsToShow.Add(e);
                                                             }
                                                         }
                                                     });
                }
            });

            // Tray flag follows the language of the first filtered error. With none, the previous
            // language is shown again if one was seen, otherwise the flag is hidden.
            if (errorsToShow is not null && errorsToShow.Count > 0)
            {
                var pp = errorsToShow.Select(x => x?.CoreError);
                var firstError = pp.ToList();
                _previousLanguageFlag = firstError[0].language;
                _trayAppWindowViewModel.UpdateFlag(firstError[0].language);
            }
            else if (_previousLanguageFlag != null)
            {
                _trayAppWindowViewModel.ErrorCount = 1;
                _trayAppWindowViewModel.UpdateFlag(_previousLanguageFlag);
            }
            else
            {
                _trayAppWindowViewModel.HideShowFlag(false);
            }
        }

        /// <summary>
        /// Walks the visible texts in order, finding each in the full text after the end of the
        /// previous match. It keeps errors lying wholly inside that span whose phrase occurs in it,
        /// and stores the range index and offsets relative to the range start.
        /// </summary>
        private List<ErrorToShow> FilterErrors(List<ErrorToShow> errorsToShow)
        {
            Logger.Trace($"FilterErrors");

            var result = new List<ErrorToShow>();
            var counter = 0;
            // Example: full text "Hello wrld. Bye" with one visible text "wrld. Bye". IndexOf from
            // 0 gives 6 and counter becomes 15. An error with start 6 and end 10 passes and gets
            // StartInRange 0 and EndInRange 4.
            for (var index = 0; index < _currentVisibleTexts.Length; index++)
            { 
                var rangeText = _currentVisibleTexts[index];

                if (string.IsNullOrEmpty(rangeText)) continue;

                
                // Once a match reaches the end of the full text, the remaining ranges can't be
                // found and are skipped.
                if (counter >= _currentFullText.Length) continue;

                var startCounter = _currentFullText.IndexOf(rangeText, counter, StringComparison.CurrentCulture);

                if (startCounter != -1)
                {
                    counter = startCounter + rangeText.Length;
                    var filteredErrors = errorsToShow.FindAll(e => e.CoreError.start >= startCounter &&
                                                                   e.CoreError.end <= startCounter + rangeText.Length &&
                                                                   rangeText.Contains(e.CoreError.originalPhrase));
                    filteredErrors.ForEach(e => {e.ContainingRange = index;});
                    filteredErrors.ForEach(e =>
                    {
                        e.StartInRange = e.CoreError.start - startCounter;
                        e.EndInRange = e.CoreError.end - startCounter;
                    });

                    result.AddRange(filteredErrors);
                }
                else
                {
                    // Errors in a range that can't be located are dropped from this result.
                    Logger.Debug($"range not found in full text");
                }
            }

            return result;
        }

        /// <summary>
        /// Recomputes range-relative offsets from the first ordinal occurrence of the containing
        /// range's text in the full text.
        /// </summary>
        private void AlignPosition(ErrorToShow errorToShow)
        {
            if (errorToShow.ContainingRange > _currentVisibleTexts.Length) return;

            var startCounter = _currentFullText.IndexOf(_currentVisibleTexts[errorToShow.ContainingRange], StringComparison.Ordinal);

            errorToShow.StartInRange = errorToShow.CoreError.start - startCounter;
            errorToShow.EndInRange = errorToShow.CoreError.end - startCounter;
        }

        /// <summary>
        /// A 403 with reason InvalidCredentials logs the user out and raises
        /// SessionInvalidatedAction. Any other error shows its status, reason and response in the
        /// tray and sets the failed icon; a null error is ignored.
        /// </summary>
        private void IChecker_GetServerResponseError(CoreServerError error)
        {
            if (error is not null)
            {
                if (error.status == 403 && error.reason.EqualTo("InvalidCredentials"))
                {
                    _analytics.TrackEvent("session_invalidated", "lifecycle", "event", "");
                    _appSettingsContext.DeleteLoginUser();
                    SessionInvalidatedAction.Invoke();
                }
                else
                {
                    _notifyIconHelper.StopAnimationIcon();
                    _notifyIconHelper.Fail();
                    _trayAppWindowViewModel.ServerErrVisibility = Visibility.Visible;
                    _trayAppWindowViewModel.ServerErrStatusCode = error.status.ToString();
                    _trayAppWindowViewModel.ServerErrReason = error.reason;
                    _trayAppWindowViewModel.ServerError = error.response;
                }
            }
        }

        /// <summary>
        /// Scroll start clears markers; scroll end caches the new visible texts and re-checks.
        /// </summary>
        private void IAutomation_ScrollChanged(bool started, string[] visibleTexts)
        {
            Logger.Trace($"IAutomation_ScrollChanged");

            if (started)
            {
                ScrollingStart();
            }
            else
            {
                _currentVisibleTexts = visibleTexts;
                ScrollingEnd();
            }
        }

        /// <summary>
        /// Only enabled, checkable processes re-check; the flag makes the next result replace all
        /// markers since range offsets have shifted.
        /// </summary>
        private void ScrollingEnd()
        {
            Logger.Trace($"ScrollingEnd");

            if (_currentProcess is not null && _currentProcess.IsAllowToCheck)
            {
                UpdateErrorPositionOnScroll();

                if (!_needFullRebuild)
                {
                    _needFullRebuild = true;
                }
            }
        }

        private void ScrollingStart()
        {
            Logger.Trace($"ScrollingStart");

            _overlayViewModelViewModel.CloseErrorPopup();
            _overlayViewModelViewModel.ClearErrors();
        }

        private void errorPositionOnWindowMove_Tick(object sender, EventArgs e)
        {
            Logger.Trace($"errorPositionOnWindowMove_Tick");

            // Stopping here makes the move timer one-shot per burst of position changes.
            _errorPositionOnWindowMoveTimer.Stop();
            UpdateErrorPositionOnWindowMove();
        }

        private void RestartIconAnimationTimer()
        {
            Logger.Trace($"RestartIconAnimationTimer");

            _notifyIconHelper.StartAnimationIcon();
            _iconAnimationTimer.Stop();
            _iconAnimationTimer.Start();
        }

        /// <summary>
        /// While the checker is still busy the timer keeps running, so the state is checked again a
        /// second later.
        /// </summary>
        private void IconAnimationTimer_Tick()
        {
            Logger.Trace($"IconAnimationTimer_Tick");

            if (_checker.IsRunningInBackground) return;

            _iconAnimationTimer.Stop();
            FinishTrayIcon();
        }

        /// <summary>
        /// Shows the error count badge when the last result had errors, otherwise the done state.
        /// </summary>
        private void FinishTrayIcon()
        {
            Logger.Trace($"FinishTrayIcon - Total Error Count = {_totalErrorCount}");

            _notifyIconHelper.StopAnimationIcon();
            if (_totalErrorCount > 0)
            {
                _notifyIconHelper.UpdateErrorCount(_totalErrorCount);
            }
            else
            {
                _notifyIconHelper.Done();
            }
        }

        /// <summary>
        /// Works only for a logged-in user. The global flag records whether the reply should open
        /// settings, since the checker reports back through IChecker_PaidSubscription.
        /// </summary>
        public void CheckForPaidSubscription(bool showSettings = false)
        {
            Logger.Trace($"CheckForPaidSubscription - Show Settings = {showSettings}");

            if (_appSettingsContext is null) return;

            if (_appSettingsContext.IsUserLoggedIn())
            {
                Flags.ShowSettingsWindow = showSettings;
                _checker.CheckForPaidSubscription(showSettings);
            }
        }

        /// <summary>
        /// isPremium is only logged. Settings open once per request, and the flag is cleared so
        /// later replies don't reopen them.
        /// </summary>
        private void IChecker_PaidSubscription(bool isPremium)
        {
            Logger.Trace($"IChecker_PaidSubscription - is Premium = {isPremium}");

            if (Flags.ShowSettingsWindow)
            {
                SettingsAction.Invoke("");
                Flags.ShowSettingsWindow = false;
            }
        }
    }
}
