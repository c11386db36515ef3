/*
 * Shows the last onboarding page and closes the hosting window when its view model raises
 * OnRequestClose.
 */
using System.Windows;
using System.Windows.Controls;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.ViewModels.OnBoarding;

namespace DraleDex.View.Onboarding.Pages;

public partial class FinalPage
{
    public FinalPage(IAnalytics analytics, IAppSettings appSettings, GoToEditor goToEditor)
    {
        InitializeComponent();
        var vm = new FinalPageViewModel(appSettings, analytics, goToEditor);
        DataContext = vm;
        // Closing here lets the window's Closing handler log the get-started step.
        vm.OnRequestClose += (_, _) => CloseWindow();
    }

    private void CloseWindow()
    {
        System.Windows.Window.GetWindow(this).Close();
    }
}
