/*
 * Chooses the settings-tab banner from a user snapshot. Logged-out users get the login banner,
 * logged-in users without premium get the premium banner, and premium users get none (null). The
 * same injected instances are returned on every call.
 */
namespace DraleDex.ViewModels.HostApp.Components.TabContent.Banners;

public sealed class BannerResolver : IBannerResolver
{
    private readonly LogInSignUpBannerViewModel _logInBannerViewModel;
    private readonly GetPremiumBannerViewModel _premiumBannerViewModel;

    public BannerResolver(LogInSignUpBannerViewModel logInBannerViewModel, GetPremiumBannerViewModel premiumBannerViewModel)
    {
        _logInBannerViewModel = logInBannerViewModel;
        _premiumBannerViewModel = premiumBannerViewModel;
    }

    public IBannerViewModel? Resolve(UserContext context)
    {
        if (!context.IsAuthenticated)
        {
            return _logInBannerViewModel;
        }

        if (!context.IsPremium)
        {
            return _premiumBannerViewModel;
        }

        return null;
    }
}
