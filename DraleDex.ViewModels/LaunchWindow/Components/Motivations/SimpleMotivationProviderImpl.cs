/*
 * Builds the fixed set of launch-window motivations and picks the one to show. Each GetMotivation
 * call rebuilds the list, so localized texts are read again, and every condition is evaluated
 * against settings at that moment. The first entry by ascending priority whose ShowCondition holds
 * is returned. The action delegates capture the injected settings and navigation delegates, and
 * several of them change settings such as enabled apps or the try-it banner flag. The last entry
 * has no condition, so with this list a lookup that completes always finds at least that fallback.
 */
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.LanguageResource;

namespace DraleDex.ViewModels.LaunchWindow.Components.Motivations;

public class SimpleMotivationProviderImpl(
      IAppSettings appSettings, 
    OpenLoginPage openLoginPage, 
    OpenPremiumAction openPremiumUpgradeAction, 
    OpenTryItAppAction openTryItAppAction) : ISimpleMotivationProvider
{
    private readonly IAppSettings _appSettings = appSettings;
    private readonly OpenLoginPage _openLoginPage = openLoginPage;
    private readonly OpenPremiumAction _openPremiumUpgradeAction = openPremiumUpgradeAction;
    private readonly OpenTryItAppAction _openTryItAppAction = openTryItAppAction;

    /// <summary>
    /// Returns fresh instances on every call. Priorities 0 to 4 are distinct, so the sort decides
    /// the order, not the list position.
    /// </summary>
    private List<SimpleMotivation> GetMotivations()
    {
        return
        [
            new()
            {
                // Enable-apps wins whenever no app entry has checking turned on. Its primary
                // action switches every listed app on by name, passing an empty string for a null
                // name, and it has no secondary action.
                Priority = 0,
                MotivationName = "enable-apps",
                IconPath = AssetsHelper.LaunchWindowMotivationLock,
                Title = BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("MotivationEnableAppsTitle")),
                Description = BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("MotivationEnableAppsDescription")),
                ShowCondition = () => _appSettings.GetEnabledApps().Any(x => x.CheckingEnabled) is false,
                PrimaryActionTitle = LocalizationProvider.GetLocalizedString("EnableAll"),
                PrimaryAction = () =>
                {
                    // Enable all apps 
                    _appSettings.GetEnabledApps().ForEach(app => _appSettings.SetAppEnabledState(app.Name ?? string.Empty, true));
                },
                SecondaryActionTitle = LocalizationProvider.GetLocalizedString("Later")
            },
            new()
            {
                Priority = 1,
                MotivationName = "tryApp",
                IconPath = AssetsHelper.FeatherIcon,
                Title = BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("MotivationTryAppTitle")),
                Description = BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("MotivationTryAppDescription")),
                ShowCondition = () => _appSettings.GetTryItBannerShown() is false && (_appSettings.IsUserLoggedIn() is false || _appSettings.GetLoginUser().IsPremium is false),
                PrimaryActionTitle = LocalizationProvider.GetLocalizedString("TryApp"),
                PrimaryAction = () =>
                {
                    // tryApp is offered only while the banner flag is unset and the user is logged
                    // out or not premium. Accepting turns on the app named "Notepad", opens the
                    // try-it flow and then sets the flag, so the next lookup skips this entry.
                    _appSettings.SetAppEnabledState("Notepad", true);
                    _openTryItAppAction.Invoke(BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("TryItText")));
                    _appSettings.SetTryItBannerShown(true);
                },
                SecondaryActionTitle = LocalizationProvider.GetLocalizedString("NoThanks"),
                SecondaryAction = () =>
                {
                    // Declining also sets the flag, so tryApp is not offered again whichever
                    // button is used.
                    _appSettings.SetTryItBannerShown(true);
                },
            },
            new()
            {
                Priority = 2,
                MotivationName = "login",
                IconPath = AssetsHelper.LaunchWindowMotivationLock,
                Title = LocalizationProvider.GetLocalizedString("MotivationLoginTitle"),
                Description = BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("MotivationLoginDescription")),
                ShowCondition = () => _appSettings.IsUserLoggedIn() is false,
                PrimaryActionTitle = LocalizationProvider.GetLocalizedString("LogIn"),
                PrimaryAction = () => _openLoginPage.Invoke(),
                SecondaryActionTitle = LocalizationProvider.GetLocalizedString("SignUpButton"),
                SecondaryAction = () => _openLoginPage.Invoke(),
            },
                new()
            {
                Priority = 3,
                MotivationName = "premium",
                IconPath = AssetsHelper.LaunchWindowMotivationUpgrade,
                Title = LocalizationProvider.GetLocalizedString("MotivationUpgradeToPremiumTitle"),
                Description = BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("MotivationUpgradeToPremiumDescription")),
                ShowCondition = () => _appSettings.GetLoginUser().IsPremium is false,
                PrimaryActionTitle = LocalizationProvider.GetLocalizedString("UpgradeToPremium"),
                PrimaryAction = () => _openPremiumUpgradeAction.Invoke("launch-window-home-nudge"),
                SecondaryActionTitle = LocalizationProvider.GetLocalizedString("Later")
            },
            // Fallback motivation can be used when there are no other motivations to show.
            new()
            {
                Priority = 4,
                MotivationName = "default-try-app",
                IconPath = AssetsHelper.FeatherIcon,
                Title = BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("MotivationTryAppTitle")),
                Description = BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("MotivationTryAppDescription")),
                PrimaryActionTitle = LocalizationProvider.GetLocalizedString("TryApp"),
                PrimaryAction = () =>
                {
                    // Unlike tryApp, the fallback leaves the banner flag alone and has no
                    // secondary action, so it can keep being shown, and its secondary button stays
                    // hidden.
                    _appSettings.SetAppEnabledState("Notepad", true);
                    _openTryItAppAction.Invoke(BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("TryItText")));
                },
            }
        ];
    }

    /// <summary>
    /// Example: a logged-in, non-premium user with one checked app and the banner already shown.
    /// Priority 0 fails because an app is checked, 1 fails because the banner is shown, 2 fails
    /// because the user is logged in, and 3 holds, so premium is returned. The login entry comes
    /// before premium, so premium is reached only for logged-in users.
    /// </summary>
    public SimpleMotivation? GetMotivation()
    {
        var motivations = GetMotivations();

        return motivations
            .OrderBy(m => m.Priority)
            .FirstOrDefault(m => m.ShowCondition());
    }
}
