/*
 * Onboarding step for choosing apps: binds a view model built from the shared services and the
 * enabled-apps callback. When advancing, it saves the choice and then swaps the window's content
 * for the tutorial page.
 */
using DesktopErrorFinder.Analysis;
using DesktopErrorFinder.AppSettings;
using DesktopErrorFinder.Common;
using DraleDex.Analytics;
using DraleDex.ViewModels;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;

namespace DesktopErrorFinder.UIOverlay.Pages.OnBoarding
{
    public partial class SupportedAppsPage : Page
    {
        /// <summary>
        /// These fields are kept only to pass on to the tutorial page; the enabled-apps callback
        /// goes to the view model alone.
        /// </summary>
        private IAnalyzer _analyzer;
        private IAnalytics _analytics;
        private IAppSettings _appSettings;
        private CommonMethods.GoToEditor _goToEditor;
        private SupportedAppsPageViewModel _vm;

        public SupportedAppsPage(IAnalyzer analyzer, IAnalytics analytics, IAppSettings appSettings, CommonMethods.GoToEditor goToEditor, EnabledAppsChanged enabledAppsChanged)
        {
            _analyzer = analyzer;
            _analytics = analytics;
            _appSettings = appSettings;
            _goToEditor = goToEditor;
            InitializeComponent();
            _vm = new SupportedAppsPageViewModel(appSettings, analyzer, analytics, enabledAppsChanged);
            DataContext = _vm;
        }

        private void GoToNextPage(object sender, RoutedEventArgs e)
        {
            // Commits the selection before the page and its view model are replaced, since nothing
            // keeps them after the swap.
            _vm.UpdateEnabledApps();
            Window.GetWindow(this).Content = new TutorialPage(_analyzer, _analytics, _appSettings, _goToEditor);
        }
    }
}
