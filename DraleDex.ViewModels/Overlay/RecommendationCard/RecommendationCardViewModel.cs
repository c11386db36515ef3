/*
 * Drives the popup card that shows one writing recommendation next to a clicked highlight in an
 * overlay. ShowRecommendationCard looks the recommendation up by id in RecommendationsToShow,
 * records an "opened" analytics event, and then, on the UI dispatcher, fills the bound properties
 * (placement, width mode, phrase, category, diffs, classified suggestions) and opens the card. The
 * apply, ignore and toolbox commands act on SelectedRecommendation through delegates supplied by
 * the owner, and each closes the card through CloseRecommendationCard, which resets the red-line
 * area and the sentence highlights. Every analytics event from one opening carries the same
 * suggestion id, generated when the card opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.Common.Models.ErrorCard;
using DraleDex.LanguageResource;
using DraleDex.ViewModels.Overlay.Helpers;
using Microsoft.Web.WebView2.Wpf;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NLog;
using static DraleDex.Common.Helpers.BrandNameHelper;
namespace DraleDex.ViewModels.Overlay.RecommendationCard;

public partial class RecommendationCardViewModel : ObservableObject, IDisposable, IRecCardOps
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly IAnalytics _analytics;
    private readonly OpenLoginPage _openLoginPage;
    private readonly OpenPremiumAction _openPremiumUpgradeAction;
    private readonly IAppSettings _appSettingsContext;
    private readonly TriggerToolbox _triggerToolbox;
    private readonly UpdateRedLineAreaVisibility _updateRedLineAreaVisibility;
    private readonly ClearSentenceHighlights _clearSentenceHighlights;
    /// <summary>
    /// Candidate recommendations supplied from outside; ShowRecommendationCard only searches this
    /// list and never changes it.
    /// </summary>
    private List<MainError> _recommendationsToShow = [];
    /// <summary>
    /// Regenerated on each successful opening, so the opened, accepted and ignored events of one
    /// card share one grammarSuggestionId.
    /// </summary>
    private string _recommendationSuggestionId = string.Empty;
    public string CurrentActiveApplication { get; set; } = string.Empty;

    #region Properties

    public List<MainError> RecommendationsToShow
    {
        get => _recommendationsToShow;
        set => SetProperty(ref _recommendationsToShow, value);
    }

    [ObservableProperty] private bool _recommendationCardIsOpen;
    [ObservableProperty] private Visibility _doMoreVisibility;

    public string DoMoreInButtonText =>
        LocalizationProvider.GetLocalizedString("DoMoreIn").InsertBrandName();

    [ObservableProperty] private MainError _selectedRecommendation;
    [ObservableProperty] private string _categoryName;
    [ObservableProperty] private List<TextDiff> _textDiffs;
    [ObservableProperty] private SuggestionDisplay _suggestion;
    [ObservableProperty] private string _recommendationPhrase;
    [ObservableProperty] private Rect _recommendationCardPlacementRectangle;
    [ObservableProperty] private bool _isCurrentRecSentenceLevel;
    /// <summary>
    /// Sentence-level recommendations get the wider 420 layout and word-level ones get 250,
    /// matching the two locked-suggestion backgrounds.
    /// </summary>
    public double RecommendationCardWidth => IsCurrentRecSentenceLevel ? 420 : 250;

    public string IconMute => AssetsHelper.IconMute;
    public string BrandIcon => AssetsHelper.BrandIcon;
    public string UpgradeToPremiumIcon => AssetsHelper.UpgradeToPremiumIcon;

    public string LockedSuggestionBackground420 => AssetsHelper.LockedSuggestionBackground420Image;
    public string LockedSuggestionBackground250 => AssetsHelper.LockedSuggestionBackground250Image;

    /// <summary>
    /// Set by the owner; receives the error and the chosen suggestion text.
    /// </summary>
    public Action<Error, string> ApplyRecommendation { get; set; }
    public Action<Error> IgnoreRecommendation { get; set; }

    #endregion Properties

    public RecommendationCardViewModel(
        IAnalytics analytics,
        IAppSettings appSettingsContext,
        UpdateRedLineAreaVisibility updateRedLineAreaVisibility,
        TriggerToolbox triggerToolbox,
        OpenLoginPage openLoginPage,
        OpenPremiumAction openPremiumUpgradeAction,
        ClearSentenceHighlights clearSentenceHighlights
    )
    {
        _analytics = analytics;
        _appSettingsContext = appSettingsContext;
        _updateRedLineAreaVisibility = updateRedLineAreaVisibility;
        _triggerToolbox = triggerToolbox;
        DoMoreVisibility = Visibility.Visible;
        IsCurrentRecSentenceLevel = false;
        // Placeholder values give bindings non-null objects before the first card is shown.
        SelectedRecommendation = new MainError(new Error());
        Suggestion = new SuggestionDisplay();
        _openLoginPage = openLoginPage;
        _openPremiumUpgradeAction = openPremiumUpgradeAction;
        _clearSentenceHighlights = clearSentenceHighlights;
    }

    public void ShowRecommendationCard(
        string recommendationId,
        System.Drawing.Rectangle clickedHighlightPosition,
        double leftPosition,
        double topPosition
    )
    {
        // Ids are compared exactly, and errors with a null id never match; an unknown id leaves
        // the card untouched and sends no analytics.
        var recommendationsToShow = RecommendationsToShow.ToList()
            .Where(x => x.CoreError.Id != null && x.CoreError.Id.Equals(recommendationId));
        if (!recommendationsToShow.Any())
        {
            return;
        }
        var recommendation = recommendationsToShow.FirstOrDefault();
        // The new id is set before tracking so the "opened" event already carries it.
        _recommendationSuggestionId = Guid.NewGuid().ToString();

        TrackRecommendationCardAnalitics(
            recommendation,
            "opened",
            "underline-click"
        );
        Logger.Debug($"ShowRecommendationCard, Left: {leftPosition}, Top: {topPosition}");

        // Invoke is synchronous, so the card is fully populated and open when this method returns.
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Only the issue type "RECOMMENDATION", in any letter case, counts as sentence level.
            bool isSentenceLevel = recommendation?.CoreError?.Rule.IssueType != null &&
                 recommendation.CoreError.Rule.IssueType.Equals("RECOMMENDATION", StringComparison.OrdinalIgnoreCase);

            // Offsets the highlight into overlay coordinates. For example, Left 100, Top 50, Width
            // 40, Height 20 with offsets 10 and 5 gives X 88, Y 45, Width 42 and Height 18, since
            // 20 − max(2, 2) = 18; a height of 30 would trim 3 instead.
            RecommendationCardPlacementRectangle = new Rect()
            {
                Width = clickedHighlightPosition.Width + 2,
                Height = clickedHighlightPosition.Height - Math.Max(2f, (float)(clickedHighlightPosition.Height * 0.1)),
                X = clickedHighlightPosition.Left - 2 - leftPosition,
                Y = clickedHighlightPosition.Top - topPosition,
            };

            IsCurrentRecSentenceLevel = isSentenceLevel;
            // RecommendationCardWidth is computed, so its change has to be raised by hand after
            // the sentence-level flag changes.
            OnPropertyChanged(nameof(RecommendationCardWidth));

            RecommendationPhrase = recommendation?.CoreError?.OriginalPhrase ?? string.Empty;
            SelectedRecommendation = recommendation;
            CategoryName = recommendation?.CoreError?.Rule.Category.Name ?? string.Empty;
            // Keeps null entries and entries whose Removed flag is null or false; when the rule
            // has no diffs, TextDiffs becomes null.
            TextDiffs = recommendation?.CoreError?.Rule.TextDiffs?
                .Where(d => d == null || !d.Removed.GetValueOrDefault())
                .ToList();

            // Classification depends on the login and premium state read at this moment, so
            // reopening the card reflects changes to either.
            Suggestion = SuggestionDiffHelper.DiffAndClassifySuggestions(
                SelectedRecommendation,
                _appSettingsContext.IsUserLoggedIn(),
                _appSettingsContext.GetLoginUser().IsPremium
            );

            // The red-line area is shown only for word-level recommendations and is tied to this
            // recommendation's id.
            _updateRedLineAreaVisibility?.Invoke(!isSentenceLevel, recommendationId);

            RecommendationCardIsOpen = true;
        });
    }

    public void CloseRecommendationCard(bool ignoreCloseActionTracking)
    {
        // Returns early when the card is already closed, so the reset callbacks do not fire twice.
        if (!RecommendationCardIsOpen)
        {
            return;
        }
        RecommendationCardIsOpen = false;
        _updateRedLineAreaVisibility?.Invoke(false, null);
        _clearSentenceHighlights?.Invoke();
    }


    [RelayCommand]
    private void Login()
    {
        _openLoginPage();
    }

    [RelayCommand]
    private void UpgradeToPremium()
    {
        _openPremiumUpgradeAction("recommendation-card");
    }

    [RelayCommand]
    private void TriggerToolbox()
    {
        // The id is read before closing, and the card is closed before the toolbox is triggered
        // with it.
        var toolboxTriggerId = SelectedRecommendation?.CoreError?.Id;
        CloseRecommendationCard(true);
        _triggerToolbox?.Invoke(toolboxTriggerId);
    }

    [RelayCommand]
    private void ApplySuggestion(object obj)
    {
        try
        {
            // A parameter that is not a string is ignored without tracking or closing.
            if (obj is not string suggestion)
            {
                return;
            }

            TrackRecommendationCardAnalitics(SelectedRecommendation, "accepted", "accept_individual_expanded");

            // Applying is queued on the current thread's dispatcher instead of running inline, so
            // the card closes first.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                ApplyRecommendation(SelectedRecommendation.CoreError, suggestion);
            }));

            CloseRecommendationCard(true);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Cant Fix Suggestion error");
        }
    }

    [RelayCommand]
    private void IgnoreSuggestion()
    {
        // Exceptions from tracking, closing or the ignore callback are logged and not rethrown.
        try
        {
            TrackRecommendationCardAnalitics(SelectedRecommendation, "ignored", "ignored_individual_expanded");
            CloseRecommendationCard(true);
            IgnoreRecommendation(SelectedRecommendation.CoreError);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Can not Ignore Suggestion error");
        }
    }

    /// <summary>
    /// Shared by the opened, accepted and ignored events; only action and actionSource differ
    /// between them.
    /// </summary>
    private void TrackRecommendationCardAnalitics(MainError recommendation, string action, string actionSource)
    {
        // Category name, category id and short description are lowercased before they are sent.
        _analytics.TrackCustom("grmr/card_interaction", new Dictionary<string, object>()
        {
            { "action", action },
            { "actionSource", actionSource },
            { "active_app", CurrentActiveApplication },
            { "productSource", "windows-app-active" },
            { "errorCategory", recommendation.ShortDescription.ToLower() },
            { "superCategory", recommendation.CoreError.Rule.Category.Name.ToLower() },
            { "internalErrorCategory", recommendation.CoreError.Rule.Category.Id.ToLower() },
            { "grammarSuggestionId", _recommendationSuggestionId },
            { "type", "recommendation"},
            { "modelId", recommendation.CoreError.Rule.ModelId },
            { "gcLanguage", recommendation.CoreError.Language.Code }
        });
    }
    public void Dispose()
    {
    }
}
