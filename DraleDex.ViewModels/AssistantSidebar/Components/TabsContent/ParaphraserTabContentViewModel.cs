using System.ComponentModel;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.AppSettings;
using DraleDex.Analytics;
using DraleDex.Common;
using static DraleDex.Common.Constants;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.Common.Models.CoreServices.Paraphrasing;
using DraleDex.Common.Services;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.LanguageResource;
using DraleDex.ViewModels.Common.ViewModels;
using LogManager = NLog.LogManager;
using Logger = NLog.Logger;

namespace DraleDex.ViewModels.AssistantSidebar.Components.TabsContent;

/// <summary>
/// Tab content for the Assistant Sidebar "Paraphraser" tab.
///
/// Inherits <see cref="SidebarTabViewModelBase"/>: it exposes the accent + analytics
/// metadata like the other sidebar tabs and disposes its subscriptions and selection
/// observers on teardown.
///
/// Owns: paraphrase state (Idle/Paraphrasing/Result/Error), a selected-text input
/// (<see cref="Selection"/>), the upgrade/login card view-models, the lock state for
/// the active word limit, premium gate, mode availability, and Copy. Visibility is bound
/// to computed properties (<c>Show*</c>).
/// </summary>
public partial class ParaphraserTabContentViewModel : SidebarTabViewModelBase, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IParaphraserService _paraphraser;
    private readonly IAppSettings _appSettings;
    private readonly IAnalytics _analytics;
    private readonly IEventAggregator _eventAggregator;
    private readonly IDetectedLanguageProvider _detectedLanguageProvider;
    private readonly OpenPremiumUpgradeWithAppAction _openPremiumUpgradeAction;
    private readonly OpenLoginPage _openLoginPage;
    private readonly TimeSpan _selectionTrackingDelay;

    private CancellationTokenSource? _requestCancellation;
    private CancellationTokenSource? _copyFeedbackCancellation;
    private CancellationTokenSource? _selectionTrackingCancellation;
    private IReadOnlyList<string> _alternatives = Array.Empty<string>();
    private int _alternativeIndex;
    private bool _disposed;
    private bool _selectedModeInitialized;

    // ---------------------------------------------------------------------
    // Sidebar tab metadata
    // ---------------------------------------------------------------------

    public override AssistantSidebarTab Tab => AssistantSidebarTab.Paraphraser;
    public override int Order => 2;
    public override string AutomationId => "Paraphraser";
    public override SidebarTabAccent Accent { get; } = new(
        new[] { "BrandSubtle", "AccentsAccent2Subtle" },
        new[] { "BrandDefault", "AccentsAccent2Default" });
    public override SidebarTabAnalytics Analytics { get; } = new("assistant_interaction", "opened-paraphraser-assistant", "clicked-paraphraser");

    protected override string DisplayNameKey => "SidebarTabParaphraser";
    public override string IconPath => AssetsHelper.IconParaphraser;

    /// <summary>Icon for the header microcopy (the Paraphraser assistant logo).</summary>
    public string ContentIconPath => AssetsHelper.DocBotIcon;

    /// <summary>Rephrase button glyph (refresh style).</summary>
    public string RephraseIconPath => AssetsHelper.IconRefresh;

    /// <summary>Copy button glyph.</summary>
    public string CopyIconPath => AssetsHelper.IconCopy;

    public string SpinnerIconPath => AssetsHelper.SpinnerIcon;
    public string LoadingIconPath => AssetsHelper.LoadingIcon;

    /// <summary>
    /// Source of truth for the input text and its live word count.
    /// </summary>
    public TextSelectionInputViewModel Selection { get; }

    public IReadOnlyList<ParaphraseModeOption> Modes { get; } = ParaphraseModeOption.FromToolboxModes();

    /// <summary>
    /// Shared card owning the upgrade/login card's fixed copy. Always loaded; which
    /// action it offers is driven by <see cref="ShowsLoginForRestriction"/> /
    /// <see cref="ShowsUpgradeForRestriction"/>.
    /// </summary>
    public ParaphrasingWordLimitCardViewModel WordLimitCard { get; } = new();

    public ParaphrasingModeNotAvailableCardViewModel ModeNotAvailableCard { get; } = new();

    // ---------------------------------------------------------------------
    // Observable state
    // ---------------------------------------------------------------------

    /// <summary>
    /// Selected paraphrase mode.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ResultSummaryText))]
    private ParaphraseModeOption? _selectedMode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIdle))]
    [NotifyPropertyChangedFor(nameof(IsParaphrasing))]
    [NotifyPropertyChangedFor(nameof(HasResult))]
    [NotifyPropertyChangedFor(nameof(HasError))]
    [NotifyPropertyChangedFor(nameof(ShowsResultLayout))]
    [NotifyPropertyChangedFor(nameof(ShowsLoadingPlaceholder))]
    [NotifyPropertyChangedFor(nameof(ShowsParaphraseText))]
    [NotifyPropertyChangedFor(nameof(ShowsIdleContent))]
    [NotifyPropertyChangedFor(nameof(ShowsEmptySelectionHint))]
    [NotifyPropertyChangedFor(nameof(ShowsReadyHint))]
    [NotifyPropertyChangedFor(nameof(ShowsPrimaryAction))]
    [NotifyPropertyChangedFor(nameof(ShowsModeLock))]
    [NotifyPropertyChangedFor(nameof(ShowsLoginForModeLock))]
    [NotifyPropertyChangedFor(nameof(ShowsUpgradeForModeLock))]
    [NotifyPropertyChangedFor(nameof(ShowsLoginForRestriction))]
    [NotifyPropertyChangedFor(nameof(ShowsUpgradeForRestriction))]
    private ParaphraserState _state = ParaphraserState.Idle;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsLoadingPlaceholder))]
    [NotifyPropertyChangedFor(nameof(ShowsParaphraseText))]
    [NotifyPropertyChangedFor(nameof(ResultSummaryText))]
    private ParaphraseResult? _result;

    [ObservableProperty] private string _errorMessage = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CopyButtonText))]
    private bool _isCopied;

    /// <summary>
    /// True while the selected text has exceeded the current user's limit.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsIdleContent))]
    [NotifyPropertyChangedFor(nameof(ShowsEmptySelectionHint))]
    [NotifyPropertyChangedFor(nameof(ShowsReadyHint))]
    [NotifyPropertyChangedFor(nameof(ShowsPrimaryAction))]
    [NotifyPropertyChangedFor(nameof(ShowsLoginForRestriction))]
    [NotifyPropertyChangedFor(nameof(ShowsUpgradeForRestriction))]
    private bool _isWordLimitExceeded;

    /// <summary>
    /// True while the selected mode is unavailable for the current user.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsIdleContent))]
    [NotifyPropertyChangedFor(nameof(ShowsEmptySelectionHint))]
    [NotifyPropertyChangedFor(nameof(ShowsReadyHint))]
    [NotifyPropertyChangedFor(nameof(ShowsPrimaryAction))]
    [NotifyPropertyChangedFor(nameof(ShowsModeLock))]
    [NotifyPropertyChangedFor(nameof(ShowsLoginForModeLock))]
    [NotifyPropertyChangedFor(nameof(ShowsUpgradeForModeLock))]
    [NotifyPropertyChangedFor(nameof(ShowsLoginForRestriction))]
    [NotifyPropertyChangedFor(nameof(ShowsUpgradeForRestriction))]
    private bool _isModeLocked;

    // ---------------------------------------------------------------------
    // View-driven visibility (drives Visibility in the XAML)
    // ---------------------------------------------------------------------

    public bool IsIdle => State == ParaphraserState.Idle;
    public bool IsParaphrasing => State == ParaphraserState.Paraphrasing;
    public bool HasResult => State == ParaphraserState.Result;
    public bool HasError => State == ParaphraserState.Error;

    /// <summary>True while the inline result area (loading skeleton or text) is showing.</summary>
    public bool ShowsResultLayout => State is ParaphraserState.Paraphrasing or ParaphraserState.Result;

    /// <summary>
    /// True while the request runs and no result text is available yet.
    /// </summary>
    public bool ShowsLoadingPlaceholder => IsParaphrasing && Result == null;

    /// <summary>True once the result text is available, replacing the loading reveal.</summary>
    public bool ShowsParaphraseText => ShowsResultLayout && Result != null;

    /// <summary>
    /// True while idle and neither the word limit nor the mode lock applies.
    /// </summary>
    public bool ShowsIdleContent =>
        IsIdle
        && !IsWordLimitExceeded
        && !IsModeLocked;

    /// <summary>True while idle with nothing selected — shows the "select text to continue" subtext.</summary>
    public bool ShowsEmptySelectionHint =>
        ShowsIdleContent
        && !Selection.HasSelection;

    /// <summary>
    /// True while idle with text selected — shows the ready subtext,
    /// swapped in where the "select text" hint was.
    /// </summary>
    public bool ShowsReadyHint =>
        ShowsIdleContent
        && Selection.HasSelection;

    /// <summary>
    /// True while the primary Paraphrase button should show. Hidden once a paraphrase
    /// exists (in flight or resolved) in favour of the Rephrase/Copy actions.
    /// </summary>
    public bool ShowsPrimaryAction =>
        !ShowsResultLayout
        && !IsWordLimitExceeded
        && !IsModeLocked;

    /// <summary>
    /// True while mode unavailable CTA should show (not logged-in or premium-required for the mode).
    /// </summary>
    public bool ShowsModeLock =>
        IsModeLocked
        && !IsWordLimitExceeded
        && !ShowsResultLayout
        && !HasError;

    public bool ShowsLoginForWordLimit => IsWordLimitExceeded && !_appSettings.IsUserLoggedIn();
    public bool ShowsUpgradeForWordLimit => IsWordLimitExceeded && _appSettings.IsUserLoggedIn();
    public bool ShowsLoginForModeLock => ShowsModeLock && !_appSettings.IsUserLoggedIn();
    public bool ShowsUpgradeForModeLock => ShowsModeLock && _appSettings.IsUserLoggedIn();

    /// <summary>Whether active limit/mode CTA should show Log In (aggregate bindings).</summary>
    public bool ShowsLoginForRestriction => ShowsLoginForWordLimit || ShowsLoginForModeLock;

    /// <summary>Whether active limit/mode CTA should show Get Premium.</summary>
    public bool ShowsUpgradeForRestriction => ShowsUpgradeForWordLimit || ShowsUpgradeForModeLock;

    /// <summary>Copy button label, switching to "Copied" briefly after copying.</summary>
    public string CopyButtonText => LocalizationProvider.GetLocalizedString(IsCopied ? "ParaphraserCopied" : "ParaphraserCopy");

    public string SelectionWordCountText => string.Format(LocalizationProvider.GetLocalizedString("ParaphraserWordCount"), Selection.WordCount);

    /// <summary>
    /// Mode name and word count of the displayed result.
    /// </summary>
    public string ResultSummaryText =>
        Result != null && SelectedMode != null
            ? $"{SelectedMode.DisplayName} · {string.Format(LocalizationProvider.GetLocalizedString("ParaphraserWordCount"), TextStatistics.CountWords(Result.ParaphrasedText))}"
            : string.Empty;

    /// <summary>
    /// Localized login CTA shown for logged-out users.
    /// </summary>
    public string LoginButtonText => LocalizationProvider.GetLocalizedString("LogIn");

    /// <summary>
    /// Localized upgrade CTA shown for freemium users.
    /// </summary>
    public string GetPremiumButtonText => LocalizationProvider.GetLocalizedString("UpgradeToPremium");

    public string UpgradeToPremiumIcon => AssetsHelper.UpgradeToPremiumIcon;

    // ---------------------------------------------------------------------
    // Construction
    // ---------------------------------------------------------------------

    /// <summary>
    /// Composition constructor for the Assistant Sidebar host.
    /// </summary>
    public ParaphraserTabContentViewModel(
        IParaphraserService paraphraser,
        TextSelectionInputViewModel selection,
        IAppSettings appSettings,
        IAnalytics analytics,
        IEventAggregator eventAggregator,
        IDetectedLanguageProvider detectedLanguageProvider,
        OpenPremiumUpgradeWithAppAction openPremiumUpgradeAction,
        OpenLoginPage openLoginPage)
        : this(
            paraphraser,
            selection,
            appSettings,
            analytics,
            eventAggregator,
            detectedLanguageProvider,
            openPremiumUpgradeAction,
            openLoginPage,
            TimeSpan.FromSeconds(1))
    {
    }

    internal ParaphraserTabContentViewModel(
        IParaphraserService paraphraser,
        TextSelectionInputViewModel selection,
        IAppSettings appSettings,
        IAnalytics analytics,
        IEventAggregator eventAggregator,
        IDetectedLanguageProvider detectedLanguageProvider,
        OpenPremiumUpgradeWithAppAction openPremiumUpgradeAction,
        OpenLoginPage openLoginPage,
        TimeSpan selectionTrackingDelay)
    {
        _paraphraser = paraphraser;
        _appSettings = appSettings;
        _analytics = analytics;
        _eventAggregator = eventAggregator;
        _detectedLanguageProvider = detectedLanguageProvider;
        _openPremiumUpgradeAction = openPremiumUpgradeAction;
        _openLoginPage = openLoginPage;
        _selectionTrackingDelay = selectionTrackingDelay;
        Selection = selection;
        Selection.MinimumWordCount = 0;
        Selection.PropertyChanged += OnSelectionPropertyChanged;
        _eventAggregator.Subscribe<LoginUserChangedEvent>(OnLoginUserChanged);

        SelectedMode = Modes.FirstOrDefault();
        RefreshWordLimitState();
        RefreshModeLockState();
    }

    /// <summary>
    /// Selection changes drive everything: a new non-empty text resets to Idle (so neither a
    /// stalled nor a resolved paraphrase lingers over a changed selection) and refreshes the
    /// word-limit restriction; word count changes refresh the label, hints and command state.
    /// </summary>
    private void OnSelectionPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(TextSelectionInputViewModel.Text):
                if (!string.IsNullOrEmpty(Selection.Text))
                {
                    ResetToIdle();
                }

                RefreshWordLimitState(TextStatistics.CountWords(Selection.Text));
                if (IsSelected)
                {
                    ScheduleSelectionTracking();
                }

                break;
            case nameof(TextSelectionInputViewModel.WordCount):
                OnPropertyChanged(nameof(SelectionWordCountText));
                OnPropertyChanged(nameof(ShowsEmptySelectionHint));
                OnPropertyChanged(nameof(ShowsReadyHint));
                RefreshWordLimitState();
                ParaphraseCommand.NotifyCanExecuteChanged();
                break;
        }
    }

    /// <summary>
    /// A paraphrase can run whenever there is a selection, the selection is under the word limit, the
    /// active toolbox mode is available for the current plan, and it is not already in flight.
    /// </summary>
    private bool CanParaphrase() =>
        Selection.HasSelection
        && !IsWordLimitExceeded
        && !IsModeLocked
        && State != ParaphraserState.Paraphrasing;

    /// <summary>
    /// Runs one paraphrase (Rephrase when a result is already showing) off the current selection.
    /// The result is discarded silently if the request was cancelled in the meantime.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanParaphrase))]
    private async Task ParaphraseAsync()
    {
        RefreshWordLimitState();
        RefreshModeLockState();
        if (IsWordLimitExceeded || IsModeLocked || SelectedMode == null)
        {
            return;
        }

        bool isRephrase = HasResult;
        if (isRephrase && TryShowNextCachedAlternative())
        {
            TrackSuccessfulParaphrase(Result!, true, SelectedMode);
            return;
        }

        CancelRunningRequest();
        var cancellation = new CancellationTokenSource();
        _requestCancellation = cancellation;

        var dialect = _appSettings.GetLanguageVariantEnglish()?.LanguageVariantId
                ?[^2..]
                .ToUpperInvariant()
                ?? string.Empty;
        if (dialect.Equals("GB", StringComparison.OrdinalIgnoreCase))
        {
            dialect = "UK";
        }
        var request = new ParaphraseRequest
        {
            Text = Selection.Text,
            ModeId = SelectedMode.ModeId,
            SourceLanguage = GetBaseLanguageCode(_detectedLanguageProvider.LanguageCode),
            Dialect = dialect
        };

        State = ParaphraserState.Paraphrasing;
        ParaphraseCommand.NotifyCanExecuteChanged();
        CopyCommand.NotifyCanExecuteChanged();

        ParaphraseResult result;
        try
        {
            result = await _paraphraser.ParaphraseAsync(request, cancellation.Token);
        }
        catch (OperationCanceledException)
        {
            return; // a newer request (or a reset) superseded this one
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "Paraphrasing failed.");
            result = ParaphraseResult.Failed(
                ApiResults.UnknownError,
                exception.Message);
        }

        if (cancellation.IsCancellationRequested || !ReferenceEquals(cancellation, _requestCancellation))
        {
            return;
        }

        Apply(result);
        if (result.IsSuccess)
        {
            TrackSuccessfulParaphrase(Result!, isRephrase, SelectedMode);
        }

        ParaphraseCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// The API expects base language codes, while the detection layer reports
    /// dialect-qualified ones (e.g. "en-US") — strip the dialect suffix.
    /// </summary>
    private static string GetBaseLanguageCode(string? languageCode)
    {
        if (string.IsNullOrWhiteSpace(languageCode))
        {
            return "en";
        }

        int separatorIndex = languageCode.IndexOfAny(new[] { '-', '_' });
        return (separatorIndex > 0 ? languageCode[..separatorIndex] : languageCode).ToLowerInvariant();
    }

    private bool CanCopy() => HasResult && !string.IsNullOrEmpty(Result?.ParaphrasedText);

    [RelayCommand(CanExecute = nameof(CanCopy))]
    private async Task CopyAsync()
    {
        string? text = Result?.ParaphrasedText;
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        try
        {
            System.Windows.Clipboard.SetText(text);
        }
        catch (Exception exception)
        {
            Logger.Warn(exception, "Copying the paraphrase to the clipboard failed.");
            return;
        }

        TrackResultAction("clicked-copy");

        // Transient "Copied" marker on the action button: swap the label for a beat.
        CancelCopyFeedback();
        var cancellation = new CancellationTokenSource();
        _copyFeedbackCancellation = cancellation;
        IsCopied = true;
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(2), cancellation.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        if (!ReferenceEquals(cancellation, _copyFeedbackCancellation))
        {
            return;
        }

        _copyFeedbackCancellation = null;
        cancellation.Dispose();
        IsCopied = false;
    }

    private bool TryShowNextCachedAlternative()
    {
        if (_alternatives.Count <= 1 || Result == null)
        {
            return false;
        }

        _alternativeIndex = (_alternativeIndex + 1) % _alternatives.Count;
        CancelCopyFeedback();
        Result = WithDisplayedAlternative(Result, _alternatives, _alternativeIndex);
        CopyCommand.NotifyCanExecuteChanged();
        return true;
    }

    private void Apply(ParaphraseResult result)
    {
        CancelCopyFeedback();
        if (result.IsSuccess)
        {
            _alternatives = ResolveAlternatives(result);
            _alternativeIndex = 0;
            Result = WithDisplayedAlternative(result, _alternatives, 0);
            ErrorMessage = string.Empty;
            State = ParaphraserState.Result;
        }
        else
        {
            ClearCachedAlternatives();
            Result = null;
            ErrorMessage = string.IsNullOrWhiteSpace(result.Message)
                ? LocalizationProvider.GetLocalizedString("ParaphraserGenericError")
                : result.Message;
            State = ParaphraserState.Error;
        }

        CopyCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Abandons any in-flight request and drops the result/error, returning to the
    /// idle state ready for a fresh selection.
    /// </summary>
    private void ResetToIdle()
    {
        CancelRunningRequest();
        CancelCopyFeedback();
        ClearCachedAlternatives();
        Result = null;
        ErrorMessage = string.Empty;
        State = ParaphraserState.Idle;
        ParaphraseCommand.NotifyCanExecuteChanged();
        CopyCommand.NotifyCanExecuteChanged();
    }

    private void ClearCachedAlternatives()
    {
        _alternatives = Array.Empty<string>();
        _alternativeIndex = 0;
    }

    private static IReadOnlyList<string> ResolveAlternatives(ParaphraseResult result)
    {
        var alternatives = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (string alternative in result.Alternatives)
        {
            if (!string.IsNullOrWhiteSpace(alternative) && seen.Add(alternative))
            {
                alternatives.Add(alternative);
            }
        }

        if (!string.IsNullOrWhiteSpace(result.ParaphrasedText) && seen.Add(result.ParaphrasedText))
        {
            alternatives.Insert(0, result.ParaphrasedText);
        }

        return alternatives;
    }

    private static ParaphraseResult WithDisplayedAlternative(
        ParaphraseResult source,
        IReadOnlyList<string> alternatives,
        int index)
    {
        string displayedText = alternatives.Count > 0
            ? alternatives[index]
            : source.ParaphrasedText;
        return new ParaphraseResult
        {
            Status = source.Status,
            Message = source.Message,
            OriginalText = source.OriginalText,
            ParaphrasedText = displayedText,
            Alternatives = alternatives,
            ModelId = source.ModelId,
            SubmissionId = source.SubmissionId,
            SourceLanguage = source.SourceLanguage
        };
    }

    private void CancelRunningRequest()
    {
        CancellationTokenSource? pending = _requestCancellation;
        _requestCancellation = null;
        if (pending == null)
        {
            return;
        }

        pending.Cancel();
        pending.Dispose();
    }

    private void CancelCopyFeedback()
    {
        CancellationTokenSource? pending = _copyFeedbackCancellation;
        _copyFeedbackCancellation = null;
        if (pending != null)
        {
            pending.Cancel();
            pending.Dispose();
        }

        IsCopied = false;
    }

    // EventAggregator raises this on the publisher's thread, and the Login/"Go Premium" affordances live in
    // the view model's PropertyChanged notifications — marshal onto the UI dispatcher so those bindings
    // refresh regardless of which thread published.
    private void OnLoginUserChanged(LoginUserChangedEvent loginUserChangedEvent)
    {
        Dispatcher? dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(() =>
            {
                RefreshWordLimitState();
                RefreshModeLockState();
            });
            return;
        }

        RefreshWordLimitState();
        RefreshModeLockState();
    }

    [RelayCommand]
    private void Login()
    {
        _analytics.TrackEvent("tapped_login_button", RestrictionAnalyticsContext, "user", CurrentActiveApplication);
        _openLoginPage();
    }

    [RelayCommand]
    private void GetPremium() => _openPremiumUpgradeAction(RestrictionAnalyticsContext, CurrentActiveApplication);

    private string RestrictionAnalyticsContext =>
        IsWordLimitExceeded
            ? "assistant-paraphraser-word-limit"
            : "assistant-paraphraser-mode";

    protected override void OnActivated()
    {
        RefreshWordLimitState();
        RefreshModeLockState();
        ScheduleSelectionTracking();
    }

    protected override void OnDeactivated() => CancelSelectionTracking();

    private void RefreshWordLimitState(int? wordCount = null)
    {
        IsWordLimitExceeded = ParaphrasingLimits.IsExceeded(
            wordCount ?? Selection.WordCount,
            _appSettings.GetLoginUser()?.IsPremium ?? false);
        OnPropertyChanged(nameof(ShowsLoginForWordLimit));
        OnPropertyChanged(nameof(ShowsUpgradeForWordLimit));
        OnPropertyChanged(nameof(ShowsModeLock));
        OnPropertyChanged(nameof(ShowsLoginForModeLock));
        OnPropertyChanged(nameof(ShowsUpgradeForModeLock));
        OnPropertyChanged(nameof(ShowsLoginForRestriction));
        OnPropertyChanged(nameof(ShowsUpgradeForRestriction));
        ParaphraseCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Recomputes mode lock from the active <see cref="SelectedMode"/> (<see cref="ParaphraseModeOption.FreeUserAvailable"/>).
    /// </summary>
    private void RefreshModeLockState()
    {
        IsModeLocked = SelectedMode != null
            && ParaphrasingLimits.IsModeLocked(
                SelectedMode.FreeUserAvailable,
                _appSettings.GetLoginUser()?.IsPremium ?? false);
        ModeNotAvailableCard.SetContent(
            SelectedMode?.NotAvailableHeader ?? Array.Empty<FormattedTextSegment>(),
            SelectedMode?.NotAvailableMessage ?? string.Empty);

        OnPropertyChanged(nameof(ShowsLoginForWordLimit));
        OnPropertyChanged(nameof(ShowsUpgradeForWordLimit));
        OnPropertyChanged(nameof(ShowsLoginForModeLock));
        OnPropertyChanged(nameof(ShowsUpgradeForModeLock));
        OnPropertyChanged(nameof(ShowsLoginForRestriction));
        OnPropertyChanged(nameof(ShowsUpgradeForRestriction));
        ParaphraseCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Starts an idle-debounce window after activation or text edits. Existing within-app
    /// selection remains the source of truth; this only supplies tab analytics.
    /// </summary>
    private void ScheduleSelectionTracking()
    {
        CancelSelectionTracking();
        if (!IsSelected || string.IsNullOrWhiteSpace(Selection.Text))
        {
            return;
        }

        var cancellation = new CancellationTokenSource();
        _selectionTrackingCancellation = cancellation;
        _ = DebounceSelectionTrackingAsync(cancellation);
    }

    private async Task DebounceSelectionTrackingAsync(CancellationTokenSource cancellation)
    {
        try
        {
            await Task.Delay(_selectionTrackingDelay, cancellation.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        if (!ReferenceEquals(cancellation, _selectionTrackingCancellation) || !IsSelected || !Selection.HasSelection)
        {
            return;
        }

        _selectionTrackingCancellation = null;
        cancellation.Dispose();
        TrackSelectionChanged(Selection.WordCount);
    }

    private void TrackSelectionChanged(int wordCount)
    {
        _analytics.TrackAction(
            "pphr_interaction",
            "selected-text",
            "selected-text",
            "user",
            CurrentActiveApplication,
            new Dictionary<string, object>
            {
                ["actionSurface"] = "assistant",
                ["wordCount"] = wordCount
            });
    }

    private void TrackSuccessfulParaphrase(
        ParaphraseResult result,
        bool isRephrase,
        ParaphraseModeOption mode)
    {
        if (mode == null)
        {
            return;
        }

        _analytics.TrackAction(
            "pphr_interaction",
            "submitted-selected-text",
            isRephrase ? "clicked-rephrase" : "clicked-paraphrase",
            "user",
            CurrentActiveApplication,
            BuildResultAnalyticsProperties(result, mode));
    }

    private void TrackResultAction(string actionSource)
    {
        if (Result == null || SelectedMode == null)
        {
            return;
        }

        _analytics.TrackAction(
            "pphr_interaction",
            "selected-text",
            actionSource,
            "user",
            CurrentActiveApplication,
            BuildResultAnalyticsProperties(Result, SelectedMode));
    }

    private static Dictionary<string, object> BuildResultAnalyticsProperties(
        ParaphraseResult result,
        ParaphraseModeOption mode)
    {
        return new Dictionary<string, object>
        {
            ["submissionId"] = result.SubmissionId,
            ["modelId"] = result.ModelId,
            ["mode"] = mode.DisplayName.ToUpperInvariant(),
            ["strength"] = mode.ModeId,
            ["language"] = result.SourceLanguage,
            ["actionSurface"] = "assistant"
        };
    }

    private void CancelSelectionTracking()
    {
        CancellationTokenSource? pending = _selectionTrackingCancellation;
        _selectionTrackingCancellation = null;
        if (pending == null)
        {
            return;
        }

        pending.Cancel();
        pending.Dispose();
    }

    partial void OnSelectedModeChanged(ParaphraseModeOption? oldValue, ParaphraseModeOption? newValue)
    {
        if (_selectedModeInitialized && oldValue != null && newValue != null && oldValue.ModeId != newValue.ModeId)
        {
            _analytics.TrackAction(
                "pphr_interaction",
                "opened-new-mode",
                "clicked-pphr-mode",
                "user",
                CurrentActiveApplication,
                new Dictionary<string, object>
                {
                    ["actionSurface"] = "assistant",
                    ["mode"] = newValue.DisplayName.ToUpperInvariant(),
                    ["strength"] = newValue.ModeId,
                    ["previousMode"] = oldValue.DisplayName.ToUpperInvariant()
                });
        }

        _selectedModeInitialized = true;
        RefreshModeLockState();

        if (State != ParaphraserState.Idle)
        {
            ResetToIdle();
        }
    }

    // ---------------------------------------------------------------------
    // Disposal
    // ---------------------------------------------------------------------

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        Selection.PropertyChanged -= OnSelectionPropertyChanged;
        _eventAggregator.Unsubscribe<LoginUserChangedEvent>(OnLoginUserChanged);
        Selection.Dispose();
        CancelRunningRequest();
        CancelCopyFeedback();
        CancelSelectionTracking();
    }
}
