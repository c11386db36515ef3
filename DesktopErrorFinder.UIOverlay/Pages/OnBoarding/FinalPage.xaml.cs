/*
 * Last onboarding step: binds a view model built from the shared services and editor delegate, and
 * closes the hosting window whenever that view model raises its close request.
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
    public partial class FinalPage : Page
    {
        public FinalPage(IAnalyzer analyzer, IAnalytics analytics, IAppSettings appSettings, CommonMethods.GoToEditor goToEditor)
        {
            InitializeComponent();
            var vm = new FinalPageViewModel(appSettings, analyzer, analytics, goToEditor);
            DataContext = vm;
            vm.OnRequestClose += (sender, args) => CloseWindow();
        }

        /// <summary>
        /// Assumes the page sits inside a Window.
        /// </summary>
        private void CloseWindow() => Window.GetWindow(this).Close();
    }
}
