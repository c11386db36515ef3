/*
 * Tutorial step of onboarding: binds a tutorial view model, advances to the final page by
 * replacing the window's content, and rewinds its media when playback ends. It gets no
 * enabled-apps callback, since neither it nor the final page takes one.
 */
using System;
using DesktopErrorFinder.Analysis;
using DesktopErrorFinder.AppSettings;
using DraleDex.Analytics;
using DraleDex.ViewModels.OnBoarding;
using System.Windows;
using System.Windows.Controls;
using DesktopErrorFinder.Common;

namespace DesktopErrorFinder.UIOverlay.Pages.OnBoarding
{
    public partial class TutorialPage : Page
    {
        /// <summary>
        /// Held only to construct the final page.
        /// </summary>
        private IAnalyzer _analyzer;
        private IAppSettings _appSettings;
        private IAnalytics _analytics;
        private CommonMethods.GoToEditor _goToEditor;

        public TutorialPage(IAnalyzer analyzer, IAnalytics analytics, IAppSettings appSettings, CommonMethods.GoToEditor goToEditor)
        {
            _analyzer = analyzer;
            _analytics = analytics;
            _appSettings = appSettings;
            _goToEditor = goToEditor;
            InitializeComponent();
            var viewModel = new TutorialPageViewModel(appSettings, analyzer, analytics);
            DataContext = viewModel;
        }

        private void GoToNextPage(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Content = new FinalPage(_analyzer, _analytics, _appSettings, _goToEditor);
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // The sender is the MediaElement whose MediaEnded fired; setting Position to zero
            // moves it back to the start.
            var player = (MediaElement) sender;
            player.Position = TimeSpan.Zero;
        }
    }
}
