/*
 * View model for the auth wall window. On construction it captures the copy variant and reports
 * that the wall was shown. The Primary command opens the login page. The Secondary command records
 * a skip, opens the host app past the wall and asks the view to close. A login change closes the
 * wall once IAuthWallService no longer wants it shown. All analytics events use the auth_wall
 * category. Dispose unsubscribes from the login change event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.Common.Helpers;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.LanguageResource;
using NLog;

namespace DraleDex.ViewModels.AuthWall;

public partial class AuthWallViewModel : ObservableObject, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IAnalytics _analytics;
    private readonly IEventAggregator _eventAggregator;
    private readonly IAuthWallService _authWallService;
    private readonly OpenLoginPage _openLoginPage;
    private readonly OpenHostApp _openHostApp;
    private readonly OpenHostAppBypassingAuthWall _openHostAppBypassingAuthWall;
    /// <summary>
    /// Read once in the constructor, so the header and the text always come from the same variant
    /// even if settings change later.
    /// </summary>
    private readonly AuthWallCopyVariant _copyVariant;

    /// <summary>
    /// Raised to ask the view to close the window; this view model never closes it directly.
    /// </summary>
    public event EventHandler? OnRequestClose;

    public string WindowTitle => BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("OnboardingWindowTitle"));

    public string AuthWallImage => AssetsHelper.AuthWallImage;

    public string AuthWallHeaderImage => AssetsHelper.OnboardingApplicationsImage;

    public string AuthWallHeader => LocalizationProvider.GetLocalizedString(GetHeaderResourceKey());

    public string AuthWallText => LocalizationProvider.GetLocalizedString(GetTextResourceKey());

    public string PrimaryActionTitle => LocalizationProvider.GetLocalizedString("AuthWallPrimaryAction");

    public string SecondaryActionTitle => LocalizationProvider.GetLocalizedString("Skip");

    /// <summary>
    /// Visible only for testing group 2, as decided by the service.
    /// </summary>
    public bool SecondaryActionVisible => _authWallService.ShouldShowSkipButton();

    public AuthWallViewModel(
        IAnalytics analytics,
        IEventAggregator eventAggregator,
        IAuthWallService authWallService,
        OpenLoginPage openLoginPage,
        OpenHostApp openHostApp,
        OpenHostAppBypassingAuthWall openHostAppBypassingAuthWall)
    {
        _analytics = analytics;
        _eventAggregator = eventAggregator;
        _authWallService = authWallService;
        _openLoginPage = openLoginPage;
        _openHostApp = openHostApp;
        _openHostAppBypassingAuthWall = openHostAppBypassingAuthWall;
        _copyVariant = _authWallService.GetCopyVariant();

        // Tracked on each construction, so every new instance counts as one showing.
        TrackShown();
        _eventAggregator.Subscribe<LoginUserChangedEvent>(OnLoginUserChanged);
    }

    [RelayCommand]
    private void Primary()
    {
        TrackTappedLogin();
        // The window stays open here; it closes later through OnLoginUserChanged once the login is
        // reflected in settings.
        _openLoginPage.Invoke();
    }

    [RelayCommand]
    private void Secondary()
    {
        TrackSkipped();
        // The skip is saved before the host app opens, so ShouldShowAuthWall already returns false
        // at that point.
        _authWallService.SkipAuthWall();
        _openHostAppBypassingAuthWall.Invoke("clicked-skip", true);
        RequestClose();
    }

    private string GetHeaderResourceKey()
    {
        // LoggedOut has no case here and uses the default keys. For example, testing group 2 with
        // no prior login gives "AuthWallTestingGroup2Header", while a prior login gives
        // "AuthWallHeader".
        return _copyVariant switch
        {
            AuthWallCopyVariant.TestingGroup1 => "AuthWallTestingGroup1Header",
            AuthWallCopyVariant.TestingGroup2 => "AuthWallTestingGroup2Header",
            _ => "AuthWallHeader"
        };
    }

    private string GetTextResourceKey()
    {
        return _copyVariant switch
        {
            AuthWallCopyVariant.TestingGroup1 => "AuthWallTestingGroup1Text",
            AuthWallCopyVariant.TestingGroup2 => "AuthWallTestingGroup2Text",
            _ => "AuthWallText"
        };
    }

    private void OnLoginUserChanged(LoginUserChangedEvent e)
    {
        // Does not read e directly; it asks the service, which is true only while no one is logged
        // in and the wall has not been skipped.
        if (_authWallService.ShouldShowAuthWall())
        {
            return;
        }

        // Queued on the WPF application dispatcher, so opening the host app and raising the close
        // request run on the UI thread, whichever thread published the event.
        System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
        {
            _openHostApp.Invoke("navigated_from_auth_wall", true);
            RequestClose();
        });
    }

    private void RequestClose()
    {
        OnRequestClose?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Called by the view when the window closes, so every close path, including the ones started
    /// by RequestClose, is tracked as a close.
    /// </summary>
    public void OnWindowClosing()
    {
        TrackClosed();
    }

    private void TrackShown()
    {
        _analytics.TrackEvent(
            eventName: "shown_ui_element",
            category: "auth_wall",
            action: "system",
            properties: new Dictionary<string, object> { { "element", "auth_wall" } });
    }

    private void TrackTappedLogin()
    {
        _analytics.TrackEvent(
            eventName: "tapped_ui_element",
            category: "auth_wall",
            action: "user",
            properties: new Dictionary<string, object> { { "element", "login" } });

        // A login tap reports two events: the generic tapped element event and a dedicated login
        // button event.
        _analytics.TrackEvent(
            eventName: "tapped_login_button",
            category: "auth_wall",
            action: "user");
    }

    private void TrackSkipped()
    {
        _analytics.TrackEvent(
            eventName: "tapped_ui_element",
            category: "auth_wall",
            action: "user",
            properties: new Dictionary<string, object> { { "element", "skip" } });
    }

    private void TrackClosed()
    {
        _analytics.TrackEvent(
            eventName: "tapped_ui_element",
            category: "auth_wall",
            action: "user",
            properties: new Dictionary<string, object> { { "element", "close" } });
    }

    public void Dispose()
    {
        // A failure to unsubscribe is only traced, so disposal never throws.
        try
        {
            _eventAggregator.Unsubscribe<LoginUserChangedEvent>(OnLoginUserChanged);
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "Failed to unsubscribe LoginUserChangedEvent handler");
        }
    }
}
