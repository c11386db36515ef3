/*
 * Opens onboarding with the terms page, which either leads on to app selection or goes straight to
 * the editor. It holds every dependency the later pages need, though its own view model takes only
 * three, and passes them forward when the user advances.
 */
using System.Windows;
using System.Windows.Controls;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.ViewModels.OnBoarding;

namespace DraleDex.View.Onboarding.Pages;

public partial class TermsPage
{
    private readonly IAppSettings _appSettings;
    private readonly IAnalytics _analytics;
    private readonly GoToEditor _goToEditor;
    private readonly EnabledAppsChanged _enabledAppsChanged;
    private readonly IBrandSpecificConstants _brandSpecificConstants;

    public TermsPage(IAppSettings appSettings, IAnalytics analytics, GoToEditor goToEditor,
        EnabledAppsChanged enabledAppsChanged, IBrandSpecificConstants brandSpecificConstants)
    {
        _appSettings = appSettings;
        _analytics = analytics;
        _goToEditor = goToEditor;
        _enabledAppsChanged = enabledAppsChanged;
        _brandSpecificConstants = brandSpecificConstants;
        InitializeComponent();
        DataContext = new TermsPageViewModel(appSettings, analytics, brandSpecificConstants);
    }

    /// <summary>
    /// Replacing the window's content drops this page and its view model, and SupportedAppsPage
    /// takes over.
    /// </summary>
    private void GoToNextPage(object sender, RoutedEventArgs e)
    {
        ((ContentControl)System.Windows.Window.GetWindow(this)).Content = new SupportedAppsPage(_analytics,
            _appSettings,
            _goToEditor,
            _enabledAppsChanged,
            _brandSpecificConstants);
    }

    private void OpenEditor(object sender, RoutedEventArgs e)
    {
        _goToEditor();
        // Closing after the editor opens fires the window's Closing handler, which records the
        // welcome step as where onboarding ended.
        System.Windows.Window.GetWindow(this).Close();
    }
}
