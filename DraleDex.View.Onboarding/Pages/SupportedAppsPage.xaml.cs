/*
 * Lets the user pick supported apps, then moves the onboarding window on by replacing its content
 * with the next page. The analytics, settings and editor delegate are kept only to build that next
 * page.
 */
using System.Windows;
using System.Windows.Controls;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.ViewModels.OnBoarding;

namespace DraleDex.View.Onboarding.Pages;

public partial class SupportedAppsPage
{
    private readonly IAnalytics _analytics;
    private readonly IAppSettings _appSettings;
    private readonly GoToEditor _goToEditor;
    private readonly SupportedAppsPageViewModel _vm;

    public SupportedAppsPage(IAnalytics analytics, IAppSettings appSettings, GoToEditor goToEditor,
        EnabledAppsChanged enabledAppsChanged, IBrandSpecificConstants brandSpecificConstants)
    {
        _analytics = analytics;
        _appSettings = appSettings;
        _goToEditor = goToEditor;
        InitializeComponent();
        _vm = new SupportedAppsPageViewModel(appSettings, analytics, enabledAppsChanged, brandSpecificConstants);
        DataContext = _vm;
    }

    private void GoToNextPage(object sender, RoutedEventArgs e)
    {
        // Applies the chosen apps before this page is swapped out of the window.
        _vm.UpdateEnabledApps();
        // When Flags.IsGalvavio is set, the tutorial is skipped and the final page follows
        // directly.
        if (Flags.IsGalvavio)
            ((ContentControl)System.Windows.Window.GetWindow(this)).Content = new FinalPage(_analytics, _appSettings, _goToEditor);
        else
            ((ContentControl)System.Windows.Window.GetWindow(this)).Content = new TutorialPage(_analytics, _appSettings, _goToEditor);
    }
}
