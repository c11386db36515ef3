/*
 * Settings-tab banner inviting the user to log in or sign up. An impression is tracked when the
 * instance is built. The primary command opens the login page and the secondary command opens the
 * brand's sign-up address in the browser, and both record the same pair of tap events first.
 */
using CommunityToolkit.Mvvm.Input;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.LanguageResource;

namespace DraleDex.ViewModels.HostApp.Components.TabContent.Banners;

public partial class LogInSignUpBannerViewModel : IBannerViewModel
{
    /// <summary>
    /// Recomputed on every read, so it follows the current localization.
    /// </summary>
    public string LogInForTheFullExperienceText =>
        LocalizationProvider.GetLocalizedString("LogInForTheFullExperience").InsertBrandName();
    private readonly IAnalytics _analytics;
    private readonly IBrandSpecificConstants _brandSpecificConstants;
    private readonly OpenLoginPage _openLoginPage;

    public LogInSignUpBannerViewModel(IAnalytics analytics, IBrandSpecificConstants brandSpecificConstants,
        OpenLoginPage openLoginPage)
    {
        _analytics = analytics;
        _brandSpecificConstants = brandSpecificConstants;
        _openLoginPage = openLoginPage;

        _analytics.TrackEvent("shown_ui_element", "app-settings", "system", properties: new()
        {
            { "element", "login" }
        });
    }

    [RelayCommand]
    private void Primary()
    {
        TrackTappedElement();

        _openLoginPage();
    }

    [RelayCommand]
    private void Secondary()
    {
        TrackTappedElement();

        CommonMethods.OpenUrl(_brandSpecificConstants.SignUpUrl);
    }

    /// <summary>
    /// Both buttons share this method, so analytics cannot tell a login tap from a sign-up tap on
    /// this banner.
    /// </summary>
    private void TrackTappedElement()
    {
        _analytics.TrackEvent("tapped_ui_element", "app-settings", "user", "", "", new()
        {
            { "element", "login" }
        });

        _analytics.TrackEvent("tapped_login_button", "app-settings", "user");
    }
}
