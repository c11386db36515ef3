/*
 * Settings-tab banner offering premium. An impression is tracked when the instance is built, and
 * the generated PrimaryCommand tracks a tap and then opens the upgrade flow with the settings
 * source tag.
 */
using CommunityToolkit.Mvvm.Input;
using DraleDex.Analytics;
using DraleDex.Common;

namespace DraleDex.ViewModels.HostApp.Components.TabContent.Banners;

public partial class GetPremiumBannerViewModel : IBannerViewModel
{
    private readonly IAnalytics _analytics;
    private readonly OpenPremiumAction _openPremiumUpgradeAction;

    public GetPremiumBannerViewModel(IAnalytics analytics, OpenPremiumAction openPremiumUpgradeAction)
    {
        _analytics = analytics;
        _openPremiumUpgradeAction = openPremiumUpgradeAction;

        _analytics.TrackEvent("shown_ui_element", "app-settings", "system", properties: new()
        {
            { "element", "premium" }
        });
    }

    [RelayCommand]
    private void Primary()
    {
        // The two empty strings fill positional parameters so the properties dictionary can
        // follow.
        _analytics.TrackEvent("tapped_ui_element", "app-settings", "user", "", "", new()
        {
            { "element", "premium" }
        });

        _openPremiumUpgradeAction("app-settings");
    }
}
