/*
 * Backs the home tab of the host app. It builds four localized AI prompt cards and sets the
 * visibility of the AI area, the back-to-school banner and the right column from Flags.IsGalvavio,
 * the login user's premium status and a regional promotion window. It rebuilds the motivation
 * panel whenever the event aggregator reports focus, enabled-app, banner or login changes. When a
 * motivation exists, the app enablement area is made compact. The prompt command sends either a
 * card's prompt or the typed text to the injected chat opener, and clears only typed text
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.AppSettings;
using DraleDex.Common.BrandSpecific;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.LanguageResource;
using DraleDex.ViewModels.HostApp.Components.Helpers;
using DraleDex.ViewModels.HostApp.Components.Motivations;
using NLog;
using DraleDex.Common.Helpers;

namespace DraleDex.ViewModels.HostApp.Components.TabContent;

public partial class HomeTabContentViewModel : ObservableObject
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IAppSettings _appSettings;
    private readonly IAnalytics _analytics;
    private readonly IEventAggregator _eventAggregator;
    private readonly ISimpleMotivationProvider _simpleMotivationProvider;
    private readonly IBrandSpecificConstants _brandSpecificConstants;
    /// <summary>
    /// Invoked with the prompt text to open the chat. Calls go through a null-conditional, so a
    /// null value skips the chat but typed input is still cleared.
    /// </summary>
    private OpenHostAppChat? _openHostAppChat;

    /// <summary>
    /// update only via UpdateMotivation method
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private SimpleMotivationViewModel? _currentMotivationViewModel;

    /// <summary>
    /// Each edit re-runs CanOpenAiChat, so the send command is enabled only while the text has a
    /// non-whitespace character.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(OpenAiChatWithUserPromptCommand))]
    private string _userInputValue = string.Empty;

    /// <summary>
    /// Tracks whether a motivation is available. Only UpdateMotivation sets it.
    /// </summary>
    [ObservableProperty]
    private bool _isVisible = true;

    [ObservableProperty]
    private ObservableCollection<AiChatPredefinedPromptCard> _aiChatPredefinedPromptCards = [];

    [ObservableProperty]
    private Visibility _aiComponentsVisibility;

    [ObservableProperty]
    private Visibility _backToSchoolBannerVisibility = Visibility.Collapsed;

    [ObservableProperty]
    private Visibility _rightColumnVisibility;

    public HomeTabContentViewModel(IAppSettings appSettings,
        IEventAggregator eventAggregator,
        IAnalytics analytics,
        ISimpleMotivationProvider simpleMotivationProvider,
        AppEnablementAreaViewModel appEnablementArea,
        OpenHostAppChat openHostAppChat,
        IBrandSpecificConstants brandSpecificConstants)
    {
        _appSettings = appSettings;
        _eventAggregator = eventAggregator;
        _analytics = analytics;
        _simpleMotivationProvider = simpleMotivationProvider;
        _brandSpecificConstants = brandSpecificConstants;
        _openHostAppChat = openHostAppChat;
        AppEnablementArea = appEnablementArea;

        // Each of these events re-queries the motivation provider, so the panel follows focus,
        // enabled-app and banner changes. Subscription lambdas ignore the event payload.
        eventAggregator.Subscribe<HostAppWindowInFocusEvent>(_ => UpdateMotivation());
        eventAggregator.Subscribe<EnabledAppsChangedEvent>(_ => UpdateMotivation());
        eventAggregator.Subscribe<TryItBannerShownEvent>(_ => UpdateMotivation());
        eventAggregator.Subscribe<PrivacyPolicyBannerAug2026AcceptedEvent>(_ => UpdateMotivation());

        // Cards are built once here. Their text is not rebuilt on later events.
        InitializePredefinedPromptCards();
        UpdateUIElementsVisibility();
        // A login change can alter premium status, which feeds the banner decision. WelcomeText is
        // a computed getter, so it needs an explicit change notification here.
        eventAggregator.Subscribe<LoginUserChangedEvent>(_ =>
        {
            UpdateMotivation();
            UpdateUIElementsVisibility();
            OnPropertyChanged(nameof(WelcomeText));
        });
    }

    /// <summary>
    /// Recomputed on every read. Only the login handler raises a change notification for it.
    /// </summary>
    public string WelcomeText { get => BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("Welcome")); }

    public string WorksWithYourAppsText { get => BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("WorksWithYourApps")); }

    public AppEnablementAreaViewModel AppEnablementArea { get; }

    public string ChatArrowIcon { get => AssetsHelper.ChatArrowIcon; }

    public string BrandLogo { get => AssetsHelper.BrandLogo; }

    public string PromotionImage { get => AssetsHelper.PromotionImage; }

    /// <summary>
    /// EU users get a separate resource key. No change notification is raised for this property.
    /// </summary>
    public string BackToSchoolBannerText => LocalizationProvider.GetLocalizedString(
        _appSettings.IsUserInEuCountry() ? "BackToSchoolBannerTextEu" : "BackToSchoolBannerText");

    /// <summary>
    /// The command parameter decides the source: a card sends its own prompt, and anything else,
    /// including null, sends UserInputValue.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanOpenAiChat))]
    private void OpenAiChatWithUserPrompt(object? sender)
    {
        string? promptToSend;

        if (sender is AiChatPredefinedPromptCard clickedCard)
        {
            promptToSend = clickedCard.PredefinedPrompt;
        }
        else
        {
            promptToSend = UserInputValue;
        }

        // Repeats the CanExecute rule, because Execute can be called directly without checking
        // CanExecute first.
        if (string.IsNullOrWhiteSpace(promptToSend))
        {
            return;
        }

        // OpenAiChat
        _openHostAppChat?.Invoke(promptToSend);

        // Clears only the typed draft. Clicking a card leaves whatever the user had typed.
        if (sender is not AiChatPredefinedPromptCard)
        {
            UserInputValue = string.Empty;
        }
    }

    [RelayCommand]
    private void OpenBackToSchoolLink()
    {
        CommonMethods.OpenUrl(_brandSpecificConstants.BackToSchoolPromotionLink);
    }

    public void RefreshMotivation()
    {
        UpdateMotivation();
    }

    private void UpdateUIElementsVisibility()
    {
        // A null login user counts as non-premium, because null != true. The banner therefore
        // needs the flag, a non-premium or absent user and the promotion window.
        var inPromotionPeriod = Flags.IsGalvavio && _appSettings.GetLoginUser()?.IsPremium != true && IsWithinBackToSchoolPromotionPeriod();

        BackToSchoolBannerVisibility = inPromotionPeriod ? Visibility.Visible : Visibility.Collapsed;

        // The AI components and the banner are mutually exclusive: when the flag is set, exactly
        // one of them is visible.
        AiComponentsVisibility =
            Flags.IsGalvavio && !inPromotionPeriod
            ? Visibility.Visible
            : Visibility.Collapsed;

        RightColumnVisibility =
            Flags.IsGalvavio
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private bool IsWithinBackToSchoolPromotionPeriod()
    {
        // EU and non-EU users have separate start and end values.
        var (startDate, endDate) = _appSettings.IsUserInEuCountry()
            ? (_brandSpecificConstants.EUCountriesPromotionPeriodStart, _brandSpecificConstants.EUCountriesPromotionPeriodEnd)
            : (_brandSpecificConstants.NonEUCountriesPromotionPeriodStart, _brandSpecificConstants.NonEUCountriesPromotionPeriodEnd);

        var currentDate = DateTime.Now;

        // Uses local time. The end is inclusive of its whole day: an end value at midnight of day
        // D admits a time of 23:59 on D, since that is before midnight of D+1.
        return currentDate >= startDate && currentDate < endDate.AddDays(1);
    }

    /// <summary>
    /// Same test as the guard in OpenAiChatWithUserPrompt, so the UI state and the execution check
    /// agree.
    /// </summary>
    private bool CanOpenAiChat(object? sender)
    {
        if (sender is AiChatPredefinedPromptCard clickedCard)
        {
            return !string.IsNullOrWhiteSpace(clickedCard.PredefinedPrompt);
        }
        else
        {
            return !string.IsNullOrWhiteSpace(UserInputValue);
        }
    }

    private void UpdateMotivation()
    {
        // A new SimpleMotivationViewModel is created on every call, even when the provider returns
        // the same motivation.
        var motivation = _simpleMotivationProvider.GetMotivation();
        if (motivation != null)
        {
            IsVisible = true;
            CurrentMotivationViewModel = new SimpleMotivationViewModel(motivation, _analytics);
            // The enablement area shrinks while a motivation is shown and takes the full length
            // when none is.
            AppEnablementArea.ShowFullLengthArea = false;
        }
        else
        {
            IsVisible = false;
            AppEnablementArea.ShowFullLengthArea = true;
        }
    }

    /// <returns>true if shown an notice</returns>
    public bool TryShowPrivacyPolicyBannerAndTrackIfShown()
    {
        // Refreshes first, so the check reflects the provider's current answer rather than a stale
        // panel.
        UpdateMotivation();
        // Recognized only by the motivation name "terms-update". Any other motivation returns
        // false without tracking.
        if (CurrentMotivationViewModel?.MotivationName == "terms-update")
        {
            _analytics.TrackEvent("shown_ui_element", "app-home", "system", properties: new Dictionary<string, object>()
            {
                ["element"] = "terms-update",
            });
            DateTime now = DateTime.Now;
            // Both bounds are inclusive here, unlike the promotion check. Outside this window the
            // analytics event is still sent but the last-shown time is not stored.
            if (now >= _brandSpecificConstants.NoticePeriodStart && now <= _brandSpecificConstants.PolicyEffectiveDate)
            {
                _appSettings.SetPrivacyPolicyBannerAug2026LastShown(now);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Ids run 1 to 4. Header, text and prompt come from localized resources, and two texts also
    /// get the brand name inserted.
    /// </summary>
    private void InitializePredefinedPromptCards()
    {
        var predefinedCards = new List<AiChatPredefinedPromptCard>
        {
            new AiChatPredefinedPromptCard
            {
                Id = 1,
                Header = LocalizationProvider.GetLocalizedString("BrainstormNewIdeas"),
                Text = BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("CollaborateWithBrand")),
                Icon = AssetsHelper.AiChatIcon,
                PredefinedPrompt = LocalizationProvider.GetLocalizedString("SuggestCreativeIdeasAIPrompt")
            },
            new AiChatPredefinedPromptCard
            {
                Id = 2,
                Header = LocalizationProvider.GetLocalizedString("GenerateAnImageOfACuteCat"),
                Text = LocalizationProvider.GetLocalizedString("CreateAnyImageYouCanImagine"),
                Icon = AssetsHelper.ImageGenIcon,
                PredefinedPrompt = LocalizationProvider.GetLocalizedString("CreateAnImageAIPrompt")
            },
            new AiChatPredefinedPromptCard
            {
                Id = 3,
                Header = LocalizationProvider.GetLocalizedString("BrowseTheWebForWritingTips"),
                Text = BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("LetBrandSearchForYou")),
                Icon = AssetsHelper.WebIcon,
                PredefinedPrompt = LocalizationProvider.GetLocalizedString("PracticalTipsAIPrompt")
            },
            new AiChatPredefinedPromptCard
            {
                Id = 4,
                Header = LocalizationProvider.GetLocalizedString("ParaphraseYourWriting"),
                Text = LocalizationProvider.GetLocalizedString("RewriteTextsInANewTone"),
                Icon = AssetsHelper.AiChatParaphraseIcon,
                PredefinedPrompt = LocalizationProvider.GetLocalizedString("RewriteTextAIPrompt")
            },
        };

        // Adding to the existing collection raises CollectionChanged for each card, so a bound
        // view picks them up without the property being replaced.
        foreach (var card in predefinedCards)
        {
            AiChatPredefinedPromptCards.Add(card);
        }
    }
}
