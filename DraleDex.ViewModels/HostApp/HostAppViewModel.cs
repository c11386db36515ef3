/*
 * Main window view model that owns tab selection, the visibility of the optional tabs, the account
 * popup and the privacy banner bookkeeping. Every change to `SelectedTabIndex` goes through
 * `OnSelectedTabIndexChanged`. That hook stores the tab in the static `_lastSelectedTab`, raises
 * `SelectedTabContent`, tries the banner on Home and records analytics. `EnsureValidSelectedTab`
 * sends a selected tab that is hidden back to Home, and runs after construction, after activation
 * and after `SelectTab`. Closing the window stamps the banner's last-shown date when the banner
 * appeared this session and the current time is inside the policy window.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.AppSettings;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using NLog;
using DraleDex.LanguageResource;
using DraleDex.ViewModels.HostApp.Components;
using DraleDex.ViewModels.HostApp.Components.Helpers;
using DraleDex.ViewModels.HostApp.Components.TabContent;

namespace DraleDex.ViewModels.HostApp;

public partial class HostAppViewModel : ObservableObject, IDisposable
{
    private static readonly Logger? Logger = LogManager.GetCurrentClassLogger();
    private readonly IAppSettings _appSettings;
    private readonly IEventAggregator _eventAggregator;
    private readonly IAnalytics _analytics;
    private readonly HideAssistantSidebar _hideAssistantSidebar;
    private readonly IBrandSpecificConstants _brandSpecificConstants; // Injected

    public string SuccessAnimation => AssetsHelper.SuccessLottieAnimation;

    /// <summary>
    /// Set when the Home tab reports that it showed the banner, or through
    /// `MarkPrivacyBannerShownThisSession`; `Closed` reads it.
    /// </summary>
    private bool _privacyBannerShownThisSession = false;

    [ObservableProperty]
    private System.Windows.Visibility _chatVisibility;

    [ObservableProperty]
    private bool _hasTaskbarBadge;

    [ObservableProperty]
    private System.Windows.Visibility _writingStudioVisibility;

    /// <summary>
    /// Gets the tabs
    /// </summary>
    public HostAppTabs Tabs { get; }

    public AccountSettingsViewModel? AccountPopupMenu { get; }

    [ObservableProperty]
    private int _selectedTabIndex;

    [ObservableProperty]
    private System.Windows.Visibility _insiderVisibility;

    // Create a static variable that remembers the last selected tab
    private static HostAppTab _lastSelectedTab = HostAppTab.Home;

    /// <summary>
    /// Gets the selected tab content
    /// </summary>
    public object? SelectedTabContent => SelectedTabIndex switch
    {
        (int)HostAppTab.Chat => (object?)Tabs.Chat ?? Tabs.Home,
        (int)HostAppTab.Insider => Tabs.Insider,
        (int)HostAppTab.Settings => Tabs.Settings,
        (int)HostAppTab.WritingStudio => Tabs.WritingStudio,
        _ => Tabs.Home
    };

    /// <summary>
    /// Gets the icon for settings
    /// </summary>
    public string IconSettings => AssetsHelper.IconSetting1;

    /// <summary>
    /// Gets the icon for account
    /// </summary>
    public string IconAccount => AssetsHelper.Account;

    /// <summary>
    /// Gets the icon for home
    /// </summary>
    public string IconHome => AssetsHelper.IconHome;

    /// <summary>
    /// Gets the icon for chat
    /// </summary>
    public string IconChat => AssetsHelper.IconChat;

    /// <summary>
    /// Gets the icon for writing studio
    /// </summary>
    public string IconWritingStudio => AssetsHelper.IconWritingStudio;

    /// <summary>
    /// Gets the icon for glasses
    /// </summary>
    public string IconGlasses => AssetsHelper.IconPicky;

    /// <summary>
    /// Gets the Home tab header
    /// </summary>
    public string HomeTabHeader => LocalizationProvider.GetLocalizedString("Home");

    /// <summary>
    /// Gets the Chat tab header
    /// </summary>
    public string ChatTabHeader => LocalizationProvider.GetLocalizedString("Chat");

    /// <summary>
    /// Gets the Settings tab header
    /// </summary>
    public string SettingsTabHeader => LocalizationProvider.GetLocalizedString("Settings");

    /// <summary>
    /// Gets the Account tab header
    /// </summary>
    public string AccountTabHeader => LocalizationProvider.GetLocalizedString("Account");

    /// <summary>
    /// Gets the Insider tab header
    /// </summary>
    public string InsiderTabHeader => LocalizationProvider.GetLocalizedString("Insider");

    /// <summary>
    /// Gets the Writing Studio tab header
    /// </summary>
    public string WritingStudioTabHeader => LocalizationProvider.GetLocalizedString("WritingStudio");

    /// <summary>
    /// Gets the window title
    /// </summary>
    public string WindowTitle => BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("ApplicationDisplayName"));

    /// <summary>
    /// Handles window activation
    /// </summary>
    [RelayCommand]
    private void Activated()
    {
        _eventAggregator.Publish<AppWindowInFocusEvent>(new AppWindowInFocusEvent());
        _eventAggregator.Publish<HostAppWindowInFocusEvent>(new HostAppWindowInFocusEvent());

        // A banner attempt is made on activation only while Home is selected; `== true` treats a
        // null `Tabs` or `Home` as not shown.
        if (SelectedTabIndex == (int)HostAppTab.Home)
        {
            if (Tabs?.Home?.TryShowPrivacyPolicyBannerAndTrackIfShown() == true)
            {
                _privacyBannerShownThisSession = true;
            }
        }
        // Insider mode is read again on every activation, so a settings change takes effect here;
        // the check that follows then moves a selected Insider tab that is now hidden to Home.
        InsiderVisibility = _appSettings.GetInsiderMode() ? Visibility.Visible : Visibility.Collapsed;

        EnsureValidSelectedTab();
        _hideAssistantSidebar?.Invoke();
    }

    /// <summary>
    /// Opens the account menu popup
    /// </summary>
    [RelayCommand]
    private void OpenAccountMenuPopup()
    {
        AccountPopupMenu.IsAccountMenuPopupOpen = true;
        _analytics.TrackAction("app_interaction", "opened-profile", "clicked-profile", "user");
    }

    /// <summary>
    /// Handles window closed event
    /// </summary>
    [RelayCommand]
    private void Closed()
    {
        // Every close marks the try-it banner as shown, whatever tab was open.
        _appSettings.SetTryItBannerShown(true);
        DateTime now = DateTime.Now;

        if (_privacyBannerShownThisSession)
        {
            // The effective date is an exclusive lower bound and the grace end is an inclusive
            // upper bound. If `now` equals `PolicyEffectiveDate` the window is not active; if it
            // equals `GracePeriodEnd` it is.
            bool isBeforeEffectiveDate = now <= _brandSpecificConstants.PolicyEffectiveDate;
            bool isAfterGracePeriodEnd = now > _brandSpecificConstants.GracePeriodEnd;
            bool isWithinActivePeriod = !isBeforeEffectiveDate && !isAfterGracePeriodEnd;

            if (isWithinActivePeriod)
            {
                // Only the first showing is recorded, and a date that is already stored is never
                // overwritten.
                if (_appSettings.GetPrivacyPolicyBannerAug2026LastShown() == null)
                {
                    _appSettings.SetPrivacyPolicyBannerAug2026LastShown(now);
                }
            }
        }
    }

    /// <summary>
    /// Initializes a new instance of the HostAppViewModel class
    /// </summary>
    public HostAppViewModel(
        IAppSettings appSettings,
         IEventAggregator eventAggregator,
        IAnalytics analytics,
        AccountSettingsViewModel accountSettingsViewModel,
        HostAppTabs tabs,
       HideAssistantSidebar hideAssistantSidebar,
       IBrandSpecificConstants brandSpecificConstants)
    {
        // Writing the backing field skips `OnSelectedTabIndexChanged`, which reads `Tabs.Chat`
        // without a null check while `Tabs` is still unassigned. So the restored tab triggers no
        // analytics and no banner attempt here.
        _selectedTabIndex = (int)_lastSelectedTab;
        _insiderVisibility = Visibility.Collapsed;

        _appSettings = appSettings;
        _eventAggregator = eventAggregator;
        _brandSpecificConstants = brandSpecificConstants; // Store injected instance

        // Accepting the privacy banner clears the taskbar badge.
        _eventAggregator.Subscribe<PrivacyPolicyBannerAug2026AcceptedEvent>(@event =>
        {
            HasTaskbarBadge = false;
        });

        _analytics = analytics;
        _hideAssistantSidebar = hideAssistantSidebar;

        AccountPopupMenu = accountSettingsViewModel;
        Tabs = tabs;

        // The Chat tab is optional, so its selected flag is set from the restored index only when
        // it exists.
        if (Tabs.Chat != null)
        {
            Tabs.Chat.IsSelected = SelectedTabIndex == (int)HostAppTab.Chat;
        }

        // The visibilities must be set before `EnsureValidSelectedTab`. A restored index that
        // points at a hidden tab then falls back to Home, and that assignment runs the change
        // hook, since `Tabs` is set by now.
        InsiderVisibility = _appSettings.GetInsiderMode() ? Visibility.Visible : Visibility.Collapsed;
        ChatVisibility = Tabs.Chat != null ? Visibility.Visible : Visibility.Collapsed;
        WritingStudioVisibility = Tabs.WritingStudio != null ? Visibility.Visible : Visibility.Collapsed;

        EnsureValidSelectedTab();

        // Tab switch requests from elsewhere in the app go through the same validation as
        // `SelectTab`.
        _eventAggregator.Subscribe<SwitchHostAppRequestedTabEvent>(OnSwitchTabRequested);
    }

    private void OnSwitchTabRequested(SwitchHostAppRequestedTabEvent switchTabEvent)
    {
        SelectTab(switchTabEvent.TargetTab);
    }

    /// <summary>
    /// If Chat is requested while `Tabs.Chat` is null, the index becomes Chat and then Home. The
    /// change hook runs twice, and only the second run, for Home, can show the banner.
    /// </summary>
    public void SelectTab(HostAppTab tab)
    {
        SelectedTabIndex = (int)tab;
        EnsureValidSelectedTab();
    }

    private void EnsureValidSelectedTab()
    {
        // At most one branch can apply, because the index holds a single value; any other tab is
        // left as it is.
        if (SelectedTabIndex == (int)HostAppTab.Insider && InsiderVisibility != Visibility.Visible)
        {
            SelectedTabIndex = (int)HostAppTab.Home;
        }
        else if (SelectedTabIndex == (int)HostAppTab.Chat && ChatVisibility != Visibility.Visible)
        {
            SelectedTabIndex = (int)HostAppTab.Home;
        }
        else if (SelectedTabIndex == (int)HostAppTab.WritingStudio && WritingStudioVisibility != Visibility.Visible)
        {
            SelectedTabIndex = (int)HostAppTab.Home;
        }
    }

    /// <summary>
    /// Lets other code record that the banner was shown this session, so `Closed` can stamp the
    /// date.
    /// </summary>
    public void MarkPrivacyBannerShownThisSession()
    {
        _privacyBannerShownThisSession = true;
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// The generated setter calls this only when the value actually changes, so selecting the
    /// current tab again records no analytics.
    /// </summary>
    partial void OnSelectedTabIndexChanged(int value)
    {
        // Save the selected tab whenever it changes
        if (Enum.IsDefined(typeof(HostAppTab), value))
        {
            // An index outside `HostAppTab` is not stored, so the next instance restores the last
            // valid tab.
            _lastSelectedTab = (HostAppTab)value;
        }

        // `SelectedTabContent` is computed from the index, so binding clients only see it change
        // when it is raised by hand here.
        OnPropertyChanged(nameof(SelectedTabContent));

        if (value == (int)HostAppTab.Home)
        {
            if (Tabs?.Home?.TryShowPrivacyPolicyBannerAndTrackIfShown() == true)
            {
                _privacyBannerShownThisSession = true;
            }
        }

        if (Tabs.Chat != null)
        {
            // The Chat tab's selected flag is updated on every change, so it is cleared when the
            // user leaves Chat.
            Tabs.Chat.IsSelected =  value == (int)HostAppTab.Chat;
            if (value == (int)HostAppTab.Chat)
            {
                _analytics.TrackAction(
                    "app_interaction",
                    "opened-ai-chat",
                    "clicked-ai-chat",
                    "user"
                );
            }
        }

        // Writing studio analytics are recorded only when that optional tab exists.
        if (Tabs.WritingStudio != null && value == (int)HostAppTab.WritingStudio)
        {
            _analytics.TrackAction(
                "app_interaction",
                "opened-writing-studio",
                "clicked-writing-studio",
                "user"
            );
        }
    }
}
