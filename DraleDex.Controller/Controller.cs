using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.Common.Models.CoreServices.Paraphrasing;
using DraleDex.Common.Services;
using DraleDex.Controller.Helpers;
using DraleDex.Controller.Models;
using DraleDex.CoreChecker;
using DraleDex.CoreChecker.Helpers.Model;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.Hooks;
using DraleDex.LanguageResource;
using DraleDex.TrayIconUtility;
using DraleDex.UIAccess;
using DraleDex.UIAccess.Common;
using DraleDex.UIAccess.Common.Extensions;
using DraleDex.UIAccess.Common.Model;
using DraleDex.ViewModels.AICursor;
using DraleDex.ViewModels.AssistantSidebar.Components.TabsContent;
using DraleDex.ViewModels.AuthWall;
using DraleDex.ViewModels.FloatingWidget;
using DraleDex.ViewModels.Overlay;
using DraleDex.ViewModels.Overlay.ErrorCard;
using DraleDex.ViewModels.Overlay.RecommendationCard;
using DraleDex.ViewModels.Overlay.ToolboxCardViewModel;
using DraleDex.ViewModels.TrayAppWindow;
using Galvavio.CoreServices;
using Microsoft.Toolkit.Uwp.Notifications;
using NLog;
using Language = DraleDex.Common.Models.CoreChecker.Language;
using Point = System.Drawing.Point;

namespace DraleDex.Controller
{
    /// <summary>
    /// Follows the focused text field through IAutomation, checks its text with the core checker and
    /// shows the result: underlines on the overlay, the counts on the floating widget, the tray icon and
    /// the grammar tab, the error and recommendation cards on click or hover. It applies what the cards
    /// and the toolbox ask for in the target application.
    /// Built by DI on the UI thread or on the "MainLtThread" worker, so it captures no dispatcher and
    /// takes nothing that needs the side panel.
    /// </summary>
    public class Controller : IController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Typing is checked once it pauses this long.
        /// </summary>
        private const int TextCheckDelayMs = 300;

        private readonly IAutomation _automation;
        private readonly IAsyncCoreChecker _coreChecker;
        private readonly IAppSettings _appSettings;
        private readonly IEventAggregator _eventAggregator;
        private readonly IAuthWallService _authWallService;
        private readonly IOverlayOps _overlay;
        private readonly IErrorCardOps _errorCard;
        private readonly IRecCardOps _recommendationCard;
        private readonly IToolboxCardOps _toolboxCard;
        private readonly FloatingWidgetViewModel _floatingWidget;
        private readonly TrayIcon _trayIcon;
        private readonly TrayAppWindowViewModel _trayAppWindowViewModel;
        private readonly GrammarCheckerTabContentViewModel _grammarCheckerTab;
        private readonly MouseHook _mouseHook;
        private readonly HoverDetectionService _hoverDetectionService;
        private readonly UnderlineClickInterceptor _clickInterceptor;
        private readonly DetectedLanguageProvider _detectedLanguageProvider;
        private readonly TranslationService _translationService;
        private const string UserExperienceEnhancementToast = "showUserExperienceEnhancement";
        private readonly IBrandSpecificMethods _brandSpecificMethods;
        private readonly IParaphraserService _paraphraserService;
        // Galvavio only: the AI cursor follows the caret
        private readonly IAICursor? _aiCursor;

        private readonly ControllerWorkState _workState = new();
        private readonly PositionRenderGeneration _positionRenderGeneration = new();
        private readonly object _sync = new();

        private CurrentApplication _currentApplication = new();
        private CancellationTokenSource _checkCancellationTokenSource = new();
        private volatile bool _sidebarOpen;
        private bool _lastPickyMode;

        /// <summary>
        /// The error the grammar tab last scrolled to; its area stays highlighted across redraws.
        /// </summary>
        private string? _focusedErrorId;

        private string? _openCardId;

        public Controller(IAutomation automation, IAsyncCoreChecker coreChecker, IAppSettings appSettings,
            IEventAggregator eventAggregator, IAuthWallService authWallService, IOverlayOps overlay,
            IErrorCardOps errorCard, IRecCardOps recommendationCard, IToolboxCardOps toolboxCard,
            FloatingWidgetViewModel floatingWidget, TrayIcon trayIcon, TrayAppWindowViewModel trayAppWindowViewModel,
            GrammarCheckerTabContentViewModel grammarCheckerTab, MouseHook mouseHook,
            HoverDetectionService hoverDetectionService, UnderlineClickInterceptor clickInterceptor,
            DetectedLanguageProvider detectedLanguageProvider, TranslationService translationService,
            IBrandSpecificMethods brandSpecificMethods,
            IParaphraserService paraphraserService, IAICursor? aiCursor = null)
        {
            _automation = automation;
            _coreChecker = coreChecker;
            _appSettings = appSettings;
            _eventAggregator = eventAggregator;
            _authWallService = authWallService;
            _overlay = overlay;
            _errorCard = errorCard;
            _recommendationCard = recommendationCard;
            _toolboxCard = toolboxCard;
            _floatingWidget = floatingWidget;
            _trayIcon = trayIcon;
            _trayAppWindowViewModel = trayAppWindowViewModel;
            _grammarCheckerTab = grammarCheckerTab;
            _mouseHook = mouseHook;
            _hoverDetectionService = hoverDetectionService;
            _clickInterceptor = clickInterceptor;
            _detectedLanguageProvider = detectedLanguageProvider;
            _translationService = translationService;
            _brandSpecificMethods = brandSpecificMethods;
            _paraphraserService = paraphraserService;
            _aiCursor = aiCursor;

            _lastPickyMode = _appSettings.GetPickyMode();

            _errorCard.FixError = ErrorControl_FixError;
            _errorCard.IgnoreError = ErrorControl_IgnoreError;
            _errorCard.AddErrorToDictionary = ErrorControl_AddErrorToDictionary;
            _errorCard.TurnOffSuggestions = ErrorControl_TurnOffSuggestions;
            _recommendationCard.ApplyRecommendation = ErrorControl_FixError;
            _recommendationCard.IgnoreRecommendation = ErrorControl_IgnoreError;
            _grammarCheckerTab.FixError = ErrorControl_FixError;
            _grammarCheckerTab.IgnoreError = ErrorControl_IgnoreError;
            _grammarCheckerTab.AddErrorToDictionary = ErrorControl_AddErrorToDictionary;
            _grammarCheckerTab.TurnOffSuggestions = ErrorControl_TurnOffSuggestions;
            _grammarCheckerTab.ApplyRecommendation = ErrorControl_FixError;
            _grammarCheckerTab.IgnoreRecommendation = ErrorControl_IgnoreError;

            _automation.FocusChanged += IAutomation_FocusChanged;
            _automation.TextChanged += IAutomation_TextChanged;
            _automation.PositionChanged += IAutomation_PositionChanged;
            _automation.ScrollChanged += IAutomation_ScrollChanged;
            _automation.WindowSizeChanged += IAutomation_WindowSizeChanged;
            _automation.TextSelectionChanged += IAutomation_TextSelectionChanged;
            _automation.CleanOverlay += CleanOverlay;

            _eventAggregator.Subscribe<PickyModeChangedEvent>(OnPickyModeChanged);

            _hoverDetectionService.HoverStarted += OnHoverStarted;
            _hoverDetectionService.HoverEnded += OnHoverEnded;
            _clickInterceptor.UnderlineHitTest = _overlay.HitTestUnderlines;
            _mouseHook.Listener = this;
        }

        #region Automation events

        public void IAutomation_FocusChanged(string processName, bool checkingEnabled, PositionRectangle? windowPosition,
            string fullText, string[] texts, string textId)
        {
            Logger.Trace($"IAutomation_FocusChanged - App = {processName} / Checking Enabled = {checkingEnabled} / Position = {windowPosition}");

            try
            {
                var supportedApplication = CommonMethods.GetSupportedApplicationFromProcessName(processName);
                var application = new CurrentApplication
                {
                    ProcessName = processName,
                    FullText = fullText ?? string.Empty,
                    VisibleTexts = texts ?? Array.Empty<string>(),
                    TextId = textId ?? string.Empty,
                    BoundingRectangle = windowPosition ?? new PositionRectangle(),
                    IsCheckingEnabled = checkingEnabled,
                    IsSupportedApplication = supportedApplication != null
                };

                lock (_sync)
                {
                    _currentApplication = application;
                    _workState.ResetPositionRefresh();
                    _positionRenderGeneration.Invalidate();
                }

                CancelTextCheck();
                CleanOverlay(false);
                UpdateTrayWindowApplication(application, supportedApplication);

                _overlay.CurrentActiveApplication = processName;
                _errorCard.CurrentActiveApplication = processName;
                _recommendationCard.CurrentActiveApplication = processName;
                _toolboxCard.CurrentActiveApplication = processName;

                if (!application.IsSupportedApplication)
                {
                    ToastNotificationManagerCompat.History.Remove(UserExperienceEnhancementToast);
                    _floatingWidget.Hide();
                    _trayIcon.Blocked();
                    return;
                }

                if (!application.IsCheckingEnabled || windowPosition == null)
                {
                    _floatingWidget.Hide();
                    _trayIcon.Paused();
                    return;
                }

                StartTextField(application);

                if (_brandSpecificMethods.AppShowsForUserEnhancementHint(supportedApplication!.Name)
                    && !_appSettings.UserExperienceNotifiedPerApp(supportedApplication.Name))
                {
                    SendUserExperienceEnhancementNotification(supportedApplication);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to handle focus change");
            }
        }

        /// <summary>
        /// The first time an app with a setup guide is checked, a toast offers the guide; MainApplication opens it.
        /// </summary>
        private static void SendUserExperienceEnhancementNotification(SupportedApplication application)
        {
            new ToastContentBuilder()
                .AddText(application.DisplayName)
                .AddText(LocalizationProvider.GetLocalizedString("EnhanceUserExperienceDescription"))
                .AddButton(new ToastButton()
                    .SetContent(LocalizationProvider.GetLocalizedString("ShowMe"))
                    .AddArgument("action", UserExperienceEnhancementToast)
                    .AddArgument("appName", application.Name))
                .SetToastDuration(ToastDuration.Short)
                .Show(toast => toast.Tag = UserExperienceEnhancementToast);
        }

        public void IAutomation_TextChanged(PositionRectangle newWindowPosition, string fullText, string[] visibleTexts)
        {
            var application = _currentApplication;
            if (!CanCheck(application)) return;

            lock (_sync)
            {
                application.FullText = fullText ?? string.Empty;
                application.VisibleTexts = visibleTexts ?? Array.Empty<string>();
                _positionRenderGeneration.Invalidate();
            }

            if (!application.BoundingRectangle.Equals(newWindowPosition) && !newWindowPosition.Equals(default(PositionRectangle)))
            {
                application.BoundingRectangle = newWindowPosition;
                _overlay.UpdateOverlayPosition(newWindowPosition.ToRectangle());
            }

            CloseCards();
            var textEmpty = string.IsNullOrWhiteSpace(application.FullText);
            RunOnUi(() => _floatingWidget.IsTextFieldEmpty = textEmpty);
            _floatingWidget.AnimateProgress();
            CheckText(application, TextCheckDelayMs);
        }

        public void IAutomation_PositionChanged(bool started, PositionRectangle newWindowPosition, string[] visibleTexts)
        {
            var application = _currentApplication;
            if (!CanCheck(application)) return;

            if (started)
            {
                HideUnderlines();
                return;
            }

            MoveToWindow(application, newWindowPosition, visibleTexts);
        }

        public void IAutomation_ScrollChanged(bool started, PositionRectangle newWindowPosition, string[] visibleTexts)
        {
            var application = _currentApplication;
            if (!CanCheck(application)) return;

            if (started)
            {
                HideUnderlines();
                return;
            }

            application.VisibleTexts = visibleTexts ?? Array.Empty<string>();
            RequestPositionRefresh();
        }

        public void IAutomation_WindowSizeChanged(PositionRectangle newWindowPosition, string[] visibleTexts)
        {
            var application = _currentApplication;
            if (!CanCheck(application)) return;

            HideUnderlines();
            MoveToWindow(application, newWindowPosition, visibleTexts);
        }

        private void IAutomation_TextSelectionChanged(PositionRectangle selectionPosition, bool degenerate, bool isAtStart)
        {
            if (!CanCheck(_currentApplication)) return;

            _floatingWidget.UpdateCaretPosition(selectionPosition);
            if (_aiCursor != null)
            {
                var textEmpty = string.IsNullOrEmpty(_currentApplication.FullText);
                RunOnUi(() =>
                {
                    _aiCursor.SetTextEmpty(textEmpty);
                    _aiCursor.SetSelectionDegenerate(degenerate);
                    _aiCursor.ShowAtPosition(selectionPosition.ToRectangle());
                });
            }
        }

        private void OnPickyModeChanged(PickyModeChangedEvent pickyModeChangedEvent)
        {
            if (pickyModeChangedEvent.PickyModeEnabled == _lastPickyMode) return;
            _lastPickyMode = pickyModeChangedEvent.PickyModeEnabled;

            var application = _currentApplication;
            if (CanCheck(application))
            {
                CheckText(application, 0);
            }
        }

        #endregion

        #region Checking

        private bool CanCheck(CurrentApplication application) =>
            application.IsSupportedApplication && application.IsCheckingEnabled && !_authWallService.ShouldShowAuthWall();

        /// <summary>
        /// Shows the overlay and the widget on a newly focused field and checks its text.
        /// </summary>
        private void StartTextField(CurrentApplication application)
        {
            if (_authWallService.ShouldShowAuthWall())
            {
                _floatingWidget.Hide();
                _trayIcon.Paused();
                return;
            }

            var textEmpty = string.IsNullOrWhiteSpace(application.FullText);
            _overlay.UpdateOverlayPosition(application.BoundingRectangle.ToRectangle());

            _floatingWidget.ResetForNewTextField(textEmpty);
            if (_appSettings.GetWidgetEnabled())
            {
                _floatingWidget.Show(application.BoundingRectangle, application.ProcessName, textEmpty);
            }

            if (_sidebarOpen)
            {
                _grammarCheckerTab.UpdateCards(Array.Empty<MainError>(), Array.Empty<MainError>());
                _grammarCheckerTab.UpdateCheckingState(textEmpty, !textEmpty, false, 0, false);
            }

            _trayIcon.Loading();
            CheckText(application, 0);
        }

        private CancellationToken RenewCheckToken()
        {
            var newSource = new CancellationTokenSource();
            var oldSource = Interlocked.Exchange(ref _checkCancellationTokenSource, newSource);
            oldSource.Cancel();
            return newSource.Token;
        }

        private void CancelTextCheck() => RenewCheckToken();

        /// <summary>
        /// Checks the field's current text after the given delay; a newer check or focus change cancels it.
        /// The work-state lease is open from here until the result (or the cancellation) arrives.
        /// </summary>
        private void CheckText(CurrentApplication application, int delayMs)
        {
            var token = RenewCheckToken();
            var lease = _workState.BeginTextCheck();
            _ = RunTextCheckAsync(application, lease, delayMs, token);
        }

        private async Task RunTextCheckAsync(CurrentApplication application, IDisposable lease, int delayMs, CancellationToken token)
        {
            try
            {
                if (delayMs > 0)
                {
                    await Task.Delay(delayMs, token).ConfigureAwait(false);
                }

                var text = application.FullText;
                if (string.IsNullOrWhiteSpace(text))
                {
                    lease.Dispose();
                    ApplyCheckResult(application, new List<Error>(), new List<Error>(), new List<SentenceRange>(), null, token);
                    return;
                }

                var result = await _coreChecker.CheckTextAsync(CreateTextFieldInfo(application), text).ConfigureAwait(false);
                lease.Dispose();
                if (token.IsCancellationRequested) return;
                if (!result.IsSuccessful)
                {
                    throw new InvalidOperationException("The core checker could not check the text");
                }

                // Apps such as Slack name text that isn't prose (code, links, quotes): no error is shown there
                var ignoreRanges = _automation.GetIgnoreRanges();
                var found = result.AllTextFieldErrors.Select(e => e.CoreError)
                    .Where(e => !TextSpan.OverlapsAny(ignoreRanges, e.Start, e.End)).ToList();
                ApplyCheckResult(application, found.Where(e => !e.IsRecommendation).ToList(),
                    found.Where(e => e.IsRecommendation).ToList(), result.SentenceRanges, result.DetectedLanguage, token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Logger.Error(e, "Text check failed");
                if (!token.IsCancellationRequested)
                {
                    _floatingWidget.UpdateErrorCount(-1, !_workState.IsTextCheckInProgress);
                    _trayIcon.Fail();
                }
            }
            finally
            {
                lease.Dispose();
            }
        }

        /// <summary>
        /// The field and the user's settings as the core needs them.
        /// </summary>
        private TextFieldInfo CreateTextFieldInfo(CurrentApplication application)
        {
            var loginUser = _appSettings.GetLoginUser();
            var motherTongue = _appSettings.GetMotherTongue();
            return new TextFieldInfo
            {
                TextId = application.TextId,
                User = new User { Email = loginUser?.UserName, Token = loginUser?.IdToken },
                IsPremium = loginUser?.IsPremium == true,
                PreferredLanguages = _appSettings.GetAllPreferredLanguages().Select(l => l.LanguageId).ToArray(),
                MotherTongue = new Language { Code = motherTongue?.LanguageId, Name = motherTongue?.LanguageName },
                IsPickyMode = _appSettings.GetPickyMode(),
                LanguageVariantEnglish = _appSettings.GetLanguageVariantEnglish()?.LanguageVariantId ?? string.Empty,
                LanguageVariantGerman = _appSettings.GetLanguageVariantGerman()?.LanguageVariantId ?? string.Empty,
                LanguageVariantCatalan = _appSettings.GetLanguageVariantCatalan()?.LanguageVariantId ?? string.Empty,
                LanguageVariantPortuguese = _appSettings.GetLanguageVariantPortuguese()?.LanguageVariantId ?? string.Empty,
                IsLanguageForced = _appSettings.GetOnlyUsePreferredLanguages()
            };
        }

        /// <summary>
        /// Stores a check result on the field it was made for and shows it.
        /// </summary>
        private void ApplyCheckResult(CurrentApplication application, List<Error> errors, List<Error> recommendations,
            List<SentenceRange> sentenceRanges, Language? language, CancellationToken token)
        {
            ErrorPositionRefreshResult refresh;
            lock (_sync)
            {
                if (token.IsCancellationRequested || !ReferenceEquals(application, _currentApplication)) return;

                refresh = CheckResultRules.Refresh(
                    errors.Select(CheckResultRules.ToMainError).ToList(),
                    recommendations.Select(CheckResultRules.ToMainError).ToList(),
                    application.FullText, application.VisibleTexts, sentenceRanges);
                StoreRefresh(application, refresh);
                _workState.ResetPositionRefresh();
            }

            if (language != null)
            {
                application.DetectedLanguage = language;
                UpdateDetectedLanguage(language);
            }

            PublishCounts(application, hasCheckResult: true);
            RenderUnderlines(application);
        }

        private static void StoreRefresh(CurrentApplication application, ErrorPositionRefreshResult refresh)
        {
            application.AllTextFieldErrors = refresh.AllTextFieldErrors;
            application.AllTextFieldRecommendations = refresh.AllTextFieldRecommendations;
            application.ErrorsToShow = refresh.VisibleErrors;
            application.RecommendationsToShow = refresh.VisibleRecommendations;
            application.SentenceRanges = refresh.SentenceRanges;
            application.TotalGrammarErrorCount = refresh.TotalGrammarErrorCount;
            application.TotalRecommendationsCount = refresh.TotalRecommendationsCount;
            application.TotalErrorCount = refresh.TotalGrammarErrorCount + refresh.TotalRecommendationsCount;
        }

        private void UpdateDetectedLanguage(Language language)
        {
            _detectedLanguageProvider.Update(language.Code);
            _toolboxCard.DetectedSourceLanguage = CommonMethods.GetTranslationLanguageFullNameFromLanguageCode(language);
            var supported = !string.IsNullOrEmpty(language.Code) &&
                            !"NoopLanguage".Equals(language.Name, StringComparison.OrdinalIgnoreCase);
            RunOnUi(() =>
            {
                _floatingWidget.IsLanguageSupported = supported;
                _trayAppWindowViewModel.UpdateFlag(language);
            });
        }

        /// <summary>
        /// Counts on the widget, the tray icon and, while it is open, the grammar tab.
        /// </summary>
        private void PublishCounts(CurrentApplication application, bool hasCheckResult)
        {
            var total = application.TotalErrorCount;
            var checking = _workState.IsTextCheckInProgress;
            var textEmpty = string.IsNullOrWhiteSpace(application.FullText);

            // An empty field has no count (-1), not zero errors.
            _floatingWidget.UpdateErrorCount(textEmpty ? -1 : total, !checking);
            if (_sidebarOpen)
            {
                _grammarCheckerTab.UpdateCards(application.AllTextFieldErrors, application.AllTextFieldRecommendations);
                _grammarCheckerTab.UpdateCheckingState(textEmpty, checking,
                    application.ErrorsToShow.Count + application.RecommendationsToShow.Count > 0, total, hasCheckResult);
            }

            if (!checking)
            {
                _trayIcon.FinishLoadingAndSetErrorCount(total);
            }
        }

        #endregion

        #region Underlines

        private void HideUnderlines()
        {
            _positionRenderGeneration.Invalidate();
            _hoverDetectionService.Reset();
            CloseCards();
            _toolboxCard.HideToolboxCard();
            _overlay.ClearSentenceHighlights();
            _overlay.ClearErrors();
        }

        private void MoveToWindow(CurrentApplication application, PositionRectangle newWindowPosition, string[] visibleTexts)
        {
            application.BoundingRectangle = newWindowPosition;
            application.VisibleTexts = visibleTexts ?? Array.Empty<string>();
            _overlay.UpdateOverlayPosition(newWindowPosition.ToRectangle());
            if (_appSettings.GetWidgetEnabled())
            {
                _floatingWidget.Show(newWindowPosition, application.ProcessName, string.IsNullOrWhiteSpace(application.FullText));
            }

            RequestPositionRefresh();
        }

        /// <summary>
        /// Recomputes which errors are visible and where, without a new check (after a scroll, move or resize).
        /// One refresh runs per generation; a newer request supersedes a running one.
        /// </summary>
        private void RequestPositionRefresh()
        {
            _workState.MarkPositionRefreshPending();
            Task.Run(RunPositionRefresh);
        }

        private void RunPositionRefresh()
        {
            if (!_workState.TryClaimPendingPositionRefresh(out var version)) return;

            try
            {
                CurrentApplication application;
                lock (_sync)
                {
                    application = _currentApplication;
                    var refresh = CheckResultRules.Refresh(application.AllTextFieldErrors ?? new List<MainError>(),
                        application.AllTextFieldRecommendations ?? new List<MainError>(),
                        application.FullText, application.VisibleTexts, application.SentenceRanges);
                    if (_workState.HasPositionRefreshAfter(version)) return;

                    StoreRefresh(application, refresh);
                }

                RenderUnderlines(application);
                _workState.ClearPositionRefresh(version);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Position refresh failed");
            }
        }

        /// <summary>
        /// Asks IAutomation where the visible errors are on screen and draws them. The positions arrive one
        /// by one; each is drawn only while this render is still the current one for the current field.
        /// </summary>
        private void RenderUnderlines(CurrentApplication application)
        {
            PositionRenderContext context;
            List<MainError> errors;
            lock (_sync)
            {
                context = _positionRenderGeneration.Begin(application);
                errors = application.ErrorsToShow.Concat(application.RecommendationsToShow).ToList();
                errors.ForEach(e => e.Positions = new List<Rectangle>());
            }

            PublishUnderlines(context);

            foreach (var error in errors)
            {
                _automation.GetOnScreenPositions(error.StartInRange, error.EndInRange, error.ContainingRange,
                    error.CoreError.OriginalPhrase, positions =>
                    {
                        lock (_sync)
                        {
                            if (!_positionRenderGeneration.IsCurrent(context, _currentApplication)) return;
                            error.Positions = positions.Select(p => p.ToRectangle()).ToList();
                        }

                        PublishUnderlines(context);
                    });
            }
        }

        /// <summary>
        /// Hands the positioned errors to the overlay and the cards, unless the render has gone stale.
        /// </summary>
        private void PublishUnderlines(PositionRenderContext context)
        {
            List<RedLineError> redLines;
            List<MainError> errors;
            List<MainError> recommendations;
            lock (_sync)
            {
                var application = context.Application;
                if (!_positionRenderGeneration.IsCurrent(context, _currentApplication)) return;

                errors = application.ErrorsToShow.Where(e => e.Positions.Count > 0).ToList();
                recommendations = application.RecommendationsToShow.Where(e => e.Positions.Count > 0).ToList();
                redLines = errors.Concat(recommendations)
                    .SelectMany(e => e.Positions.Select(pos =>
                        OverlayViewModel.CreateRedLineError(pos, _overlay.Left, _overlay.Top, e.CoreError.Id, e.ErrorColor)))
                    .ToList();
            }

            _errorCard.ErrorsToShow = errors;
            _recommendationCard.RecommendationsToShow = recommendations;
            _overlay.UpdateRedLineErrorList(redLines);

            var focusedErrorId = _focusedErrorId;
            if (focusedErrorId != null)
            {
                _overlay.UpdateRedLineAreaVisibility(true, focusedErrorId);
            }
        }

        /// <summary>
        /// The visible error or recommendation whose underline covers the screen point (physical pixels);
        /// the shortest one when several do.
        /// </summary>
        private MainError? HitTestError(Point screenPoint)
        {
            if (!_overlay.HitTestUnderlines(screenPoint)) return null;

            var point = ScreenHelper.ScaleForDpi(screenPoint);
            lock (_sync)
            {
                var application = _currentApplication;
                return application.ErrorsToShow.Concat(application.RecommendationsToShow)
                    .Where(e => e.Positions.Any(pos => pos.Contains(point)))
                    .OrderBy(e => e.CoreError.Length)
                    .FirstOrDefault();
            }
        }

        #endregion

        #region Mouse

        public void OnMouseEvent(int msg, Point pointerLocation)
        {
            if (msg != MouseHook.WM_MOUSEMOVE && msg != MouseHook.WM_LBUTTONDOWN) return;
            if (!CanCheck(_currentApplication)) return;

            try
            {
                var openCardId = GetOpenCardIdAt(pointerLocation);
                if (msg == MouseHook.WM_MOUSEMOVE)
                {
                    if (_hoverDetectionService.IsHoverEnabled)
                    {
                        _hoverDetectionService.Update(openCardId ?? HitTestError(pointerLocation)?.CoreError.Id);
                    }

                    return;
                }

                if (openCardId != null || IsOnToolbox(pointerLocation)) return;

                var error = HitTestError(pointerLocation);
                CloseCards();
                if (_toolboxCard.ToolboxCardIsOpen)
                {
                    _toolboxCard.HideToolboxCard();
                    _overlay.ClearSentenceHighlights();
                }

                if (error != null)
                {
                    OpenCard(error, pointerLocation);
                }
            }
            catch (Exception e)
            {
                Logger.Debug(e, "Mouse event handling failed");
            }
        }

        private void OnHoverStarted(string errorId)
        {
            var error = FindError(_currentApplication, errorId);
            if (error == null || GetOpenCardId() == errorId) return;

            CloseCards();
            OpenCard(error);
        }

        private void OnHoverEnded(string errorId)
        {
            if (GetOpenCardId() == errorId)
            {
                CloseCards();
            }
        }

        /// <summary>
        /// Opens the error's card at its underline (the one under the pointer when given).
        /// </summary>
        private void OpenCard(MainError error, Point? screenPoint = null)
        {
            var point = screenPoint.HasValue ? ScreenHelper.ScaleForDpi(screenPoint.Value) : (Point?)null;
            var position = error.Positions.FirstOrDefault(pos => point.HasValue && pos.Contains(point.Value));
            if (position.IsEmpty) position = error.Positions.FirstOrDefault();
            _openCardId = error.CoreError.Id;
            if (error.CoreError.IsRecommendation)
            {
                _recommendationCard.ShowRecommendationCard(error.CoreError.Id, position, _overlay.Left, _overlay.Top);
            }
            else
            {
                _errorCard.ShowErrorCard(error.CoreError.Id, position, _overlay.Left, _overlay.Top);
            }
        }

        /// <summary>
        /// Only the controller opens cards, so the id it last opened is the open card's while one is open.
        /// </summary>
        private string? GetOpenCardId()
        {
            return _errorCard.ErrorCardIsOpen || _recommendationCard.RecommendationCardIsOpen ? _openCardId : null;
        }

        /// <summary>
        /// The id of the open card when the point (physical pixels) lies on it.
        /// </summary>
        private string? GetOpenCardIdAt(Point screenPoint)
        {
            if (_errorCard.ErrorCardIsOpen && Contains(_overlay.RequestErrorCardBoundingRectangle, screenPoint) ||
                _recommendationCard.RecommendationCardIsOpen && Contains(_overlay.RequestRecommendationCardBoundingRectangle, screenPoint))
            {
                return GetOpenCardId();
            }

            return null;
        }

        private bool IsOnToolbox(Point screenPoint) =>
            _toolboxCard.ToolboxCardIsOpen &&
            (Contains(_overlay.RequestToolboxCardBoundingRectangle, screenPoint) ||
             _toolboxCard.IsDropDownOpen && Contains(_overlay.RequestToolboxDropDownBoundingRectangle, screenPoint));

        private static bool Contains(Func<Rectangle>? requestRectangle, Point screenPoint)
        {
            var rectangle = requestRectangle?.Invoke() ?? Rectangle.Empty;
            return !rectangle.IsEmpty && rectangle.Contains(screenPoint);
        }

        #endregion

        #region Cards

        private static MainError? FindError(CurrentApplication application, string errorId)
        {
            return application.ErrorsToShow.Concat(application.RecommendationsToShow)
                       .FirstOrDefault(e => e.CoreError.Id == errorId) ??
                   (application.AllTextFieldErrors ?? new List<MainError>())
                       .Concat(application.AllTextFieldRecommendations ?? new List<MainError>())
                       .FirstOrDefault(e => e.CoreError.Id == errorId);
        }

        private void CloseCards()
        {
            _errorCard.CloseErrorCard(true);
            _recommendationCard.CloseRecommendationCard(true);
        }

        /// <summary>
        /// Takes an error the user dealt with off the screen and out of the counts.
        /// </summary>
        private void RemoveError(CurrentApplication application, string errorId)
        {
            lock (_sync)
            {
                application.ErrorsToShow = application.ErrorsToShow.Where(e => e.CoreError.Id != errorId).ToList();
                application.RecommendationsToShow = application.RecommendationsToShow.Where(e => e.CoreError.Id != errorId).ToList();
                application.AllTextFieldErrors = (application.AllTextFieldErrors ?? new List<MainError>()).Where(e => e.CoreError.Id != errorId).ToList();
                application.AllTextFieldRecommendations = (application.AllTextFieldRecommendations ?? new List<MainError>()).Where(e => e.CoreError.Id != errorId).ToList();
                application.TotalGrammarErrorCount = application.AllTextFieldErrors.Count;
                application.TotalRecommendationsCount = application.AllTextFieldRecommendations.Count;
                application.TotalErrorCount = application.TotalGrammarErrorCount + application.TotalRecommendationsCount;
            }

            if (_focusedErrorId == errorId) _focusedErrorId = null;
            _overlay.RemoveRedLineErrors(errorId);
            _errorCard.ErrorsToShow = application.ErrorsToShow;
            _recommendationCard.RecommendationsToShow = application.RecommendationsToShow;
            PublishCounts(application, hasCheckResult: true);
        }

        public void ErrorControl_FixError(Error error, string fixText)
        {
            Logger.Trace("ErrorControl_FixError");

            try
            {
                if (fixText is null) return;

                var application = _currentApplication;
                var mainError = FindError(application, error.Id);
                if (mainError == null) return;

                RemoveError(application, error.Id);
                _automation.Replace(mainError.StartInRange, mainError.EndInRange, mainError.ContainingRange,
                    error.OriginalPhrase, fixText,
                    result =>
                    {
                        if (!result) Logger.Info("Failed to correct error " + error.Id);
                    });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to fix error");
            }
        }

        public void ErrorControl_IgnoreError(Error error)
        {
            Logger.Trace("ErrorControl_IgnoreError");

            try
            {
                var application = _currentApplication;
                _coreChecker.IgnoreRule(application.TextId, error.Rule.Id, error.OriginalPhrase);
                RemoveError(application, error.Id);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to ignore error");
            }
        }

        public void ErrorControl_AddErrorToDictionary(Error error)
        {
            Logger.Trace("ErrorControl_AddErrorToDictionary");

            try
            {
                var application = _currentApplication;
                _coreChecker.AddToDictionary(application.TextId, error.OriginalPhrase);
                RemoveError(application, error.Id);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to add error to dictionary");
            }
        }

        /// <summary>
        /// Ignores the error's rule for every phrase, so none of its suggestions show any more.
        /// </summary>
        private void ErrorControl_TurnOffSuggestions(Error error)
        {
            Logger.Trace("ErrorControl_TurnOffSuggestions");

            try
            {
                var application = _currentApplication;
                var ruleId = error.Rule.Id;
                _coreChecker.IgnoreRule(application.TextId, ruleId, "*");
                foreach (var sameRule in (application.AllTextFieldErrors ?? new List<MainError>())
                             .Concat(application.AllTextFieldRecommendations ?? new List<MainError>())
                             .Where(e => e.CoreError.Rule.Id == ruleId).ToList())
                {
                    RemoveError(application, sameRule.CoreError.Id);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to turn off suggestions");
            }
        }

        public void FocusErrorInDocument(MainError error)
        {
            if (error?.CoreError == null) return;

            _automation.ScrollRangeIntoView(error.StartInRange, error.EndInRange, error.ContainingRange,
                error.CoreError.OriginalPhrase, positions =>
                {
                    _focusedErrorId = error.CoreError.Id;
                    _overlay.UpdateRedLineAreaVisibility(false);
                    _overlay.UpdateRedLineAreaVisibility(true, error.CoreError.Id);
                });
        }

        #endregion

        #region Toolbox

        public void ProcessSentence(string? anchorErrorId = null)
        {
            var application = _currentApplication;
            if (!CanCheck(application)) return;

            var sentenceRanges = application.SentenceRanges ?? new List<SentenceRange>();
            var anchor = anchorErrorId == null ? null : FindError(application, anchorErrorId);
            if (anchor != null)
            {
                var anchorRanges = sentenceRanges
                    .Where(r => r.Start <= anchor.CoreError.Start && r.End >= anchor.CoreError.End).ToList();
                if (anchorRanges.Count > 0) sentenceRanges = anchorRanges;
            }

            _automation.GetCurrentSentencePhraseAndPosition(sentenceRanges, (ranges, positions, phrases, paragraphs, properties) =>
            {
                try
                {
                    if (!ReferenceEquals(application, _currentApplication)) return;

                    var mainSentence = new MainSentence
                    {
                        StartIndex = properties.SentenceStartIndex,
                        EndIndex = properties.SentenceEndIndex,
                        Phrases = ranges.Zip(phrases, (range, phrase) => new MainPhrase(range, phrase)).ToList(),
                        Paragraphs = paragraphs,
                        Positions = positions.Select(p => p.ToRectangle()).ToList(),
                        Properties = properties,
                        CombinedPhrases = GetSentenceText(application.FullText, properties, phrases)
                    };

                    CloseCards();
                    _overlay.SetSentenceHighlights(mainSentence);
                    _toolboxCard.ShowToolboxCard(mainSentence, _overlay.GetPositionRectfromUnderlins(mainSentence.Highlights));
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Failed to show the toolbox");
                }
            });
        }

        /// <summary>
        /// The text the toolbox works on: the whole text when the sentence is made of paragraphs, else the
        /// sentence's span of the full text (its phrases when the span is out of the text).
        /// </summary>
        private static string GetSentenceText(string fullText, MainSentenceProperties properties, List<string> phrases)
        {
            if (properties.UseParagraphs)
            {
                return fullText;
            }

            var start = properties.SentenceStartIndex;
            var end = properties.SentenceEndIndex;
            if (start >= 0 && end > start && end <= fullText.Length)
            {
                return fullText[start..end];
            }

            return string.Join(" ", phrases.Select(p => p.Trim()));
        }

        public void ReplaceMainSentence(MainSentence mainSentence, string replacementText)
        {
            Action<bool> onReplaced = result =>
            {
                if (!result) Logger.Info("Failed to replace the main sentence");
            };

            if (mainSentence.Properties.UseParagraphs)
            {
                _automation.ReplaceFullText(replacementText, onReplaced);
            }
            else
            {
                _automation.Replace(mainSentence.StartIndex, mainSentence.EndIndex, AutomationConstants.DocumentRangeIndex,
                    mainSentence.CombinedPhrases, replacementText, onReplaced);
            }
        }

        public void TriggerTranslationService(MainSentence mainSentence, TranslationLanguage targetLanguage, bool fromOptionChange, CancellationToken token)
        {
            try
            {
                var sourceLanguage = GetBaseLanguageCode(_detectedLanguageProvider.LanguageCode);
                string? modelId = null;
                var text = TransformText(mainSentence, part =>
                {
                    var (data, result, message) = _translationService
                        .TranslateAsync(part, sourceLanguage, targetLanguage.LanguageCode, token).GetAwaiter().GetResult();
                    if (data == null)
                    {
                        Logger.Info($"Translation failed: {result} {message}");
                        return null;
                    }

                    modelId ??= data.ModelId;
                    return string.Join(" ", data.TranslatedSentences.Select(s => s.Translation));
                });

                if (token.IsCancellationRequested) return;
                if (text == null)
                {
                    _toolboxCard.SetToolboxCardError();
                    return;
                }

                FillToolbox(mainSentence, targetLanguage, text, modelId);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Logger.Error(e, "Translation failed");
                if (!token.IsCancellationRequested) _toolboxCard.SetToolboxCardError();
            }
        }

        public void TriggerParaphrasingService(MainSentence mainSentence, ParaphrasingMode mode, bool fromOptionChange, CancellationToken token)
        {
            try
            {
                var isPremium = _appSettings.GetLoginUser()?.IsPremium == true;
                if (!ParaphrasingLimits.IsModeAvailable(mode.FreeUserAvailable, isPremium))
                {
                    _toolboxCard.SetToolboxCardModeNotAvailable(mode);
                    return;
                }

                if (ParaphrasingLimits.IsExceeded(TextStatistics.CountWords(mainSentence.CombinedPhrases), isPremium))
                {
                    _toolboxCard.SetToolboxCardWordCountExceeded();
                    return;
                }

                string? modelId = null;
                var text = TransformText(mainSentence, part =>
                {
                    var (paraphrased, partModelId) = ParaphraseAsync(part, mode, token).GetAwaiter().GetResult();
                    modelId ??= partModelId;
                    return paraphrased;
                });

                if (token.IsCancellationRequested) return;
                if (text == null)
                {
                    _toolboxCard.SetToolboxCardError();
                    return;
                }

                FillToolbox(mainSentence, mode, text, modelId);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Logger.Error(e, "Paraphrasing failed");
                if (!token.IsCancellationRequested) _toolboxCard.SetToolboxCardError();
            }
        }

        /// <summary>
        /// Galvavio paraphrases through the REST paraphraser, the other brand through the core checker.
        /// </summary>
        private async Task<(string? Text, string? ModelId)> ParaphraseAsync(string text, ParaphrasingMode mode, CancellationToken token)
        {
            if (Flags.IsGalvavio)
            {
                var dialect = _appSettings.GetLanguageVariantEnglish()?.LanguageVariantId?[^2..].ToUpperInvariant() ?? string.Empty;
                if (dialect.Equals("GB", StringComparison.OrdinalIgnoreCase)) dialect = "UK";

                var response = await _paraphraserService.ParaphraseAsync(new ParaphraseRequest
                {
                    Text = text, ModeId = mode.Id, Dialect = dialect,
                    SourceLanguage = GetBaseLanguageCode(_detectedLanguageProvider.LanguageCode)
                }, token);
                if (!response.IsSuccess)
                {
                    Logger.Info($"Paraphrasing failed: {response.Status} {response.Message}");
                    return (null, null);
                }

                return (response.ParaphrasedText, response.ModelId);
            }

            var result = await _coreChecker.ParaphraseAsync(text,
                GetBaseLanguageCode(_detectedLanguageProvider.LanguageCode), mode.ParaphrasingCommand);
            var suggestion = result?.Suggestions.FirstOrDefault();
            return (suggestion?.Text, suggestion?.ModelId);
        }

        /// <summary>
        /// Runs the service over the sentence, or paragraph by paragraph (keeping lists and empty lines) when
        /// the sentence is made of paragraphs. Null when a part fails.
        /// </summary>
        private static string? TransformText(MainSentence mainSentence, Func<string, string?> transform)
        {
            if (!mainSentence.Properties.UseParagraphs || mainSentence.Paragraphs.Length == 0)
            {
                return transform(mainSentence.CombinedPhrases);
            }

            foreach (var paragraph in mainSentence.Paragraphs.Where(p => !p.IsEmpty))
            {
                paragraph.ProcessedText = transform(paragraph.OriginalText);
                if (paragraph.ProcessedText == null) return null;
            }

            return CommonMethods.StitchParagraphs(mainSentence.Paragraphs);
        }

        private void FillToolbox(MainSentence mainSentence, ToolboxOption option, string text, string? modelId)
        {
            mainSentence.SelectedOption = option;
            mainSentence.SubmissionId = Guid.NewGuid().ToString();
            mainSentence.ModelId = modelId ?? string.Empty;
            _toolboxCard.UpdateToolboxCardFromService(text, mainSentence);
        }

        /// <summary>
        /// The services take base language codes, the detection reports dialect-qualified ones ("en-US").
        /// </summary>
        private static string GetBaseLanguageCode(string? languageCode)
        {
            if (string.IsNullOrWhiteSpace(languageCode))
            {
                return "en";
            }

            var separatorIndex = languageCode.IndexOfAny(new[] { '-', '_' });
            return (separatorIndex > 0 ? languageCode[..separatorIndex] : languageCode).ToLowerInvariant();
        }

        #endregion

        #region Host

        public void CleanOverlay(bool hideWidget = true)
        {
            Logger.Trace($"CleanOverlay - Hide Widget = {hideWidget}");

            _positionRenderGeneration.Invalidate();
            _hoverDetectionService.Reset();
            _focusedErrorId = null;
            CloseCards();
            _toolboxCard.HideToolboxCard();
            _overlay.ClearSentenceHighlights();
            _overlay.ClearErrors();
            _overlay.Hide();
            if (_aiCursor != null) RunOnUi(_aiCursor.Hide);
            if (hideWidget)
            {
                _floatingWidget.Hide();
            }
        }

        /// <summary>
        /// While the auth wall is due nothing is checked; once it is not, the current field is taken up again.
        /// </summary>
        public void RefreshAuthWallState()
        {
            var application = _currentApplication;
            if (_authWallService.ShouldShowAuthWall())
            {
                CancelTextCheck();
                CleanOverlay();
                if (application.IsSupportedApplication) _trayIcon.Paused();
                return;
            }

            if (application.IsSupportedApplication && application.IsCheckingEnabled)
            {
                StartTextField(application);
            }
        }

        public void NotifyHostWindowResized()
        {
            var application = _currentApplication;
            if (!CanCheck(application)) return;

            // Raises WindowSizeChanged with the new geometry, which moves the overlay and re-renders the underlines
            _automation.RefreshWindowSize();
        }

        public void SetSidebarOpen(bool isOpen)
        {
            _sidebarOpen = isOpen;
            if (isOpen)
            {
                PublishCounts(_currentApplication, hasCheckResult: _currentApplication.AllTextFieldErrors != null);
            }
            else
            {
                _focusedErrorId = null;
                _overlay.UpdateRedLineAreaVisibility(false);
            }
        }

        public bool CurrentAppSupported()
        {
            return _currentApplication.IsSupportedApplication;
        }

        public string GetCurrentProcessName()
        {
            return _currentApplication.ProcessName;
        }

        public HoverDetectionService GetHoverDetectionService()
        {
            return _hoverDetectionService;
        }

        public MouseHook GetMouseHook()
        {
            return _mouseHook;
        }

        private void UpdateTrayWindowApplication(CurrentApplication application, SupportedApplication? supportedApplication)
        {
            RunOnUi(() =>
            {
                if (supportedApplication != null)
                {
                    _trayAppWindowViewModel.SupportedApplication = new SupportedApplicationViewModel
                    {
                        ProcessName = application.ProcessName,
                        ApplicationName = supportedApplication.Name,
                        CheckingEnabled = application.IsCheckingEnabled
                    };
                }

                _trayAppWindowViewModel.UpdateAppStatus(application.IsSupportedApplication);
            });
        }

        private static void RunOnUi(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }

            dispatcher.BeginInvoke(action);
        }

        #endregion

        public void Dispose()
        {
            Logger.Trace("Dispose");

            _automation.FocusChanged -= IAutomation_FocusChanged;
            _automation.TextChanged -= IAutomation_TextChanged;
            _automation.PositionChanged -= IAutomation_PositionChanged;
            _automation.ScrollChanged -= IAutomation_ScrollChanged;
            _automation.WindowSizeChanged -= IAutomation_WindowSizeChanged;
            _automation.TextSelectionChanged -= IAutomation_TextSelectionChanged;
            _automation.CleanOverlay -= CleanOverlay;

            _eventAggregator.Unsubscribe<PickyModeChangedEvent>(OnPickyModeChanged);

            _hoverDetectionService.HoverStarted -= OnHoverStarted;
            _hoverDetectionService.HoverEnded -= OnHoverEnded;
            _clickInterceptor.UnderlineHitTest = null;
            _mouseHook.Listener = null;

            CancelTextCheck();
        }
    }
}
