using DraleDex.Common.Models;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.Tests.Doubles;
using DraleDex.ViewModels.HostApp.Components.TabContent.Banners;

namespace DraleDex.Tests.ViewModels;

public class BannerTests
{
    [Fact]
    public void SettingsBanner_IsLoginWhenLoggedOut_PremiumWhenFree_NoneWhenPremium()
    {
        var settings = new TestAppSettings();
        var events = new EventAggregatorImpl();
        var analytics = new NoAnalytics();
        var loginBanner = new LogInSignUpBannerViewModel(analytics, null, () => { });
        var premiumBanner = new GetPremiumBannerViewModel(analytics, _ => { });
        var resolver = new BannerResolver(loginBanner, premiumBanner);
        using var userContext = new UserContextService(events, settings);
        var changes = 0;
        userContext.UseContextChanged += (_, _) => changes++;

        Assert.Same(loginBanner, resolver.Resolve(userContext.CurrentUserContext));

        settings.UpdateLoginUser(new LoginUser { UserName = "user@example.com" });
        events.Publish(new LoginUserChangedEvent(true));
        Assert.Same(premiumBanner, resolver.Resolve(userContext.CurrentUserContext));

        settings.UpdateIsPremium(true);
        events.Publish(new LoginUserChangedEvent(true));
        Assert.Null(resolver.Resolve(userContext.CurrentUserContext));
        Assert.Equal(2, changes);
    }
}
