/*
 * Builds the account menu and keeps its login-related display state in step with the app settings.
 * The constructor turns each provider item into an AccountSettingsItemViewModel. The item named
 * "feedback" goes to FeedbackSeparatedItem, and every other item goes into the menu collection.
 * RefreshUserStates recomputes the button text, automation id, email and premium flag. It runs
 * once at construction, again on every LoginUserChangedEvent, and after a logout performed through
 * the LogInLogOut command.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NLog;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.LanguageResource;
using DraleDex.ViewModels.HostApp.Components.Helpers;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;

namespace DraleDex.ViewModels.HostApp.Components;

public partial class AccountSettingsViewModel : ObservableObject
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly IAppSettings _appSettings;
    private readonly IAccountSettingsProvider _accountSettingsProvider;
    private readonly OpenLoginPage _openLoginPage;
    private readonly IEventAggregator _eventAggregator;
    private readonly IAnalytics _analytics;
    [ObservableProperty] private ObservableCollection<AccountSettingsItemViewModel> _accountSettingsViewModels = new();
    public AccountSettingsItemViewModel? FeedbackSeparatedItem { get; set; }
    [ObservableProperty] private string _logInLogOutText;
    [ObservableProperty] private string _logInLogOutAutomationId;
    [ObservableProperty] private string _accountEmail = string.Empty;
    [ObservableProperty] private bool _isPremium;
    [ObservableProperty] private bool _isAccountMenuPopupOpen;

    public AccountSettingsViewModel(IAppSettings appSettings, IAccountSettingsProvider accountSettingsProvider, OpenLoginPage openLoginPage, IEventAggregator eventAggregator, IAnalytics analytics)
    {
        _appSettings = appSettings;
        _accountSettingsProvider = accountSettingsProvider;
        _openLoginPage = openLoginPage;
        _eventAggregator = eventAggregator;
        _analytics = analytics;

        // Items are added in the order the provider returns them.
        foreach (var accountsettingItem in _accountSettingsProvider.GetAccountSettingItems())
        {
            var itemVm = new AccountSettingsItemViewModel(
                accountsettingItem.ItemIcon,
                accountsettingItem.ItemText,
                accountsettingItem.Name,
                () =>
                {
                    // The popup closes after the item's action, and it closes even when
                    // ClickAction is null.
                    accountsettingItem.ClickAction?.Invoke();
                    IsAccountMenuPopupOpen = false;
                },
                accountsettingItem.LockedCondition ?? (() => false),
                accountsettingItem.HideCondition ?? (() => false),
                _eventAggregator,
                analytics);
            // If several items are named "feedback", each overwrites the last, so only the final
            // one is kept.
            if (accountsettingItem.Name == "feedback")
                FeedbackSeparatedItem = itemVm;
            else
                AccountSettingsViewModels.Add(itemVm);
        }

        // The properties are filled before the subscription below, so the view has values before
        // any login event arrives.
        RefreshUserStates();

        eventAggregator.Subscribe<LoginUserChangedEvent>(_ => RefreshUserStates());
    }

    private void RefreshUserStates()
    {
        var isUserLoggedIn = _appSettings.IsUserLoggedIn();
        // Because ?? binds tighter than ?:, the empty-string fallback applies only to the "LogIn"
        // lookup.
        LogInLogOutText = isUserLoggedIn
            ? LocalizationProvider.GetLocalizedString("Logout")
            : LocalizationProvider.GetLocalizedString("LogIn") ?? "";

        LogInLogOutAutomationId = isUserLoggedIn ? "LogoutButton" : "LoginButton";
        // With no logged-in user, the email becomes empty and IsPremium becomes false.
        AccountEmail = _appSettings.GetLoginUser()?.UserName ?? string.Empty;
        IsPremium = _appSettings.GetLoginUser()?.IsPremium ?? false;
    }

    [RelayCommand]
    private void LogInLogOut()
    {
        // The popup is closed first, whichever branch runs.
        IsAccountMenuPopupOpen = false;

        if (_appSettings.IsUserLoggedIn())
        {
            _appSettings.DeleteLoginUser();
            // Refreshing here flips the button to the login text right after the user is deleted.
            RefreshUserStates();
            _analytics.TrackEvent("tapped_logout_button", "account", "user", "", "");

        }
        else
        {
            // This branch does not refresh; new login state arrives through the
            // LoginUserChangedEvent handler.
            _openLoginPage();
            _analytics.TrackEvent("tapped_login_button", "account", "user", "", "");
        }
    }
}
