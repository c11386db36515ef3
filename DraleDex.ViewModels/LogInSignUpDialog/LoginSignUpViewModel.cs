/*
 * Backs the login and sign-up dialog. Each button command records an analytics event, opens the
 * brand's login or sign-up URL in a browser, then closes the dialog through CloseAction, which the
 * view must assign before either command runs. The Activated command publishes a focus event on
 * the event aggregator when the dialog's window becomes active.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.AppSettings;
using DraleDex.Analytics;
using DraleDex.EventAggregator;

namespace DraleDex.ViewModels.LogInSignUpDialog;

using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.EventAggregator.Events;

public partial class LoginSignUpViewModel : ObservableObject
{
    private readonly IAppSettings _appSettingsContext;
    private readonly IAnalytics _analytics;
    private readonly IEventAggregator _eventAggregator;
    private readonly IBrandSpecificConstants _brandSpecificConstants;

    /// <summary>
    /// The toolkit generates a public AppIcon property with change notification from this field; it
    /// is set once in the constructor.
    /// </summary>
    [ObservableProperty]
    private string _appIcon;

    public Action? CloseAction { get; set; }

    public LoginSignUpViewModel(
        IAppSettings appSettingsContext,
        IAnalytics analytics,
        IEventAggregator eventAggregator,
        IBrandSpecificConstants brandSpecificConstants
    )
    {
        _appSettingsContext = appSettingsContext;
        _analytics = analytics;
        _eventAggregator = eventAggregator;
        _brandSpecificConstants = brandSpecificConstants;

        //Set the App Icon
        AppIcon = AssetsHelper.ApplicationIcon;
    }

    /// <summary>
    /// RelayCommand generates LoginCommand, SignupCommand and ActivatedCommand from these private
    /// methods for binding.
    /// </summary>
    [RelayCommand]
    private void Login()
    {
        //Track Analytics
        _analytics.TrackEvent("clicked_login_button", "login_signup", "user", "", "");
        OpenUrlAndCloseDialog(_brandSpecificConstants.LoginUrl);
    }

    [RelayCommand]
    private void Signup()
    {
        //Track Analytics
        _analytics.TrackEvent("clicked_sign_up_button", "login_signup", "user", "", "");
        OpenUrlAndCloseDialog(_brandSpecificConstants.SignUpUrl);
    }

    [RelayCommand]
    private void Activated()
    {
        _eventAggregator.Publish(new AppWindowInFocusEvent());
    }

    /// <summary>
    /// Shared by both commands, so every path that opens a URL also closes the dialog.
    /// </summary>
    private void OpenUrlAndCloseDialog(string url)
    {
        //Open Url in a browser window
        CommonMethods.OpenUrl(url);
        CloseAction();
    }
}
