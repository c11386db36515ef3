/*
 * Terms step of onboarding: binds a terms view model, then either advances to the supported-apps
 * page or leaves onboarding for the editor. Each page is built with the same services and hands
 * them to the next page, so the dependencies travel from page to page through the window's
 * Content.
 */
using DesktopErrorFinder.Analysis;
using DesktopErrorFinder.AppSettings;
using DesktopErrorFinder.Common;
using DraleDex.Analytics;
using DraleDex.ViewModels.OnBoarding;
using System.Windows;
using System.Windows.Controls;

namespace DesktopErrorFinder.UIOverlay.Pages.OnBoarding
{
    public partial class TermsPage : Page
    {
        private readonly IAppSettings _appSettings;
        private readonly IAnalyzer _analyzer;
        private readonly IAnalytics _analytics;
        private readonly CommonMethods.GoToEditor _goToEditor;
        /// <summary>
        /// Not used by this page; it is held only for the supported-apps page, whose view model
        /// takes it.
        /// </summary>
        private readonly EnabledAppsChanged _enabledAppsChanged;

        public TermsPage(IAppSettings appSettings, IAnalyzer analyzer, IAnalytics analytics, CommonMethods.GoToEditor goToEditor, EnabledAppsChanged enabledAppsChanged)
        {
            _appSettings = appSettings;
            _analyzer = analyzer;
            _analytics = analytics;
            _goToEditor = goToEditor;
            _enabledAppsChanged = enabledAppsChanged;
            InitializeComponent();
            var viewModel = new TermsPageViewModel(appSettings, analyzer, analytics);
            DataContext = viewModel;
        }

        private void GoToNextPage(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Content = new SupportedAppsPage(_analyzer, _analytics, _appSettings, _goToEditor, _enabledAppsChanged);
        }

        private void OpenEditor(object sender, RoutedEventArgs e)
        {
            // The editor delegate runs first, then the window closes without going through the
            // later steps.
            _goToEditor();
            Window.GetWindow(this).Close();
        }
    }
}
