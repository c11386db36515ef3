/*
 * Backs the launch window's user area: interaction item view models, the ready-to-use flag, and
 * the account image, label and login/logout text. Items are wrapped once in the constructor and
 * never rebuilt. The state properties are read from settings at construction. Enabled-apps changes
 * refresh all of them, while login-user changes refresh only the user state. The login/logout
 * command either deletes the stored user and refreshes at once, or opens the login page without
 * refreshing here.
 */
using DraleDex.Common.Models.ViewControl;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.AppSettings;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using NLog;
using DraleDex.LanguageResource;

namespace DraleDex.ViewModels.LaunchWindow.Components;

public partial class UserInteractionAreaViewModel : ObservableObject
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly IAppSettings _appSettings;
    private readonly IInteractionItemsProvider _interactionItemsProvider;
    private readonly OpenLoginPage _openLoginPage;
    private readonly IEventAggregator _eventAggregator;
    private readonly IAnalytics _analytics;
    
    [ObservableProperty]
    private bool _readyToUse;
    
    [ObservableProperty]
    private ObservableCollection<InteractionItemViewModel> _interactionItemViewModels = new();
    
    [ObservableProperty]
    private ImageSource? _profileImage;
    
    /// <summary>
    /// This field and AccountLabel are not initialized here. The constructor's RefreshStates call
    /// assigns both before construction ends.
    /// </summary>
    [ObservableProperty]
    private string _logInLogOutText;
    
    [ObservableProperty]
    private string _accountLabel;

    [ObservableProperty]
    private string _readyToUseTooltip = LocalizationProvider.GetLocalizedString("ReadyToUseTooltip");
    
    public UserInteractionAreaViewModel(IAppSettings appSettings, IInteractionItemsProvider interactionItemsProvider, OpenLoginPage openLoginPage, IEventAggregator eventAggregator, IAnalytics analytics)
    {
        _appSettings = appSettings;
        _interactionItemsProvider = interactionItemsProvider;
        _openLoginPage = openLoginPage;
        _eventAggregator = eventAggregator;
        _analytics = analytics;
        
        // A null item list from the provider counts as empty. Missing lock or hide conditions
        // default to never locked or never hidden. The click delegate tolerates a null
        // ClickAction.
        foreach (var interactionItem in _interactionItemsProvider.GetInteractionItems()??new List<InteractionItem>())
        {
            InteractionItemViewModels.Add(new InteractionItemViewModel(interactionItem.ItemIcon, interactionItem.ItemText, interactionItem.Name, () => interactionItem.ClickAction?.Invoke(), interactionItem.LockedCondition ?? (() => false), interactionItem.HideCondition??(()=>false), _eventAggregator, _analytics));
        }

        RefreshStates();
        
        _eventAggregator.Subscribe<EnabledAppsChangedEvent>(_ => RefreshStates());
        _eventAggregator.Subscribe<LoginUserChangedEvent>(_ => RefreshUserStates());
    }

    internal void RefreshStates()
    {
        RefreshEnabledAppsState();
        RefreshUserStates();
    }

    private void RefreshUserStates()
    {
        // When logged out, the login and sign-up texts are joined with a slash.
        LogInLogOutText = _appSettings.IsUserLoggedIn() ? LocalizationProvider.GetLocalizedString("Logout") : LocalizationProvider.GetLocalizedString("LogIn") + "/" + LocalizationProvider.GetLocalizedString("SignUpButton");
        
        // The premium image is used only for a logged-in premium user. A null user falls back to
        // the account image, and a missing application or resource leaves the image null.
        ProfileImage = _appSettings.IsUserLoggedIn() == true && _appSettings.GetLoginUser()?.IsPremium == true
            ? Application.Current?.TryFindResource("PremiumDrawingImage") as ImageSource
            : Application.Current?.TryFindResource("AccountDrawingImage") as ImageSource;

        // A logged-in user with no user object or no name gets an empty label rather than the
        // generic login title.
        AccountLabel = !_appSettings.IsUserLoggedIn()
            ? LocalizationProvider.GetLocalizedString("LoginTitle")
            : _appSettings.GetLoginUser()?.UserName ?? string.Empty;
    }
    
    private void RefreshEnabledAppsState()
    {
        ReadyToUse = _appSettings.GetEnabledApps().Any(x => x.CheckingEnabled);
    }
    
    [RelayCommand]
    private void LogInLogOut()
    {
        if (_appSettings.IsUserLoggedIn())
        {
            _appSettings.DeleteLoginUser();
            // Refreshes immediately so the text, image, label and ready flag reflect the logout
            // without waiting for an event.
            RefreshStates();
            _analytics.TrackEvent("tapped_logout_button", "launch-window", "user", "");
        }
        else
        {
            _openLoginPage();
            _analytics.TrackEvent("tapped_login_button", "launch-window", "user", "");
        }
    }
}
