/*
 * Shows the tutorial step between app selection and the final page, with a media element whose end
 * handler rewinds it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.ViewModels.OnBoarding;

namespace DraleDex.View.Onboarding.Pages;

public partial class TutorialPage
{
    private readonly IAppSettings _appSettings;
    private readonly IAnalytics _analytics;
    private readonly GoToEditor _goToEditor;

    public TutorialPage(IAnalytics analytics, IAppSettings appSettings, GoToEditor goToEditor)
    {
        _analytics = analytics;
        _appSettings = appSettings;
        _goToEditor = goToEditor;
        InitializeComponent();
        DataContext = new TutorialPageViewModel(appSettings, analytics);
    }

    /// <summary>
    /// Passes the stored dependencies on because FinalPage needs the editor delegate that this
    /// page's own view model never receives.
    /// </summary>
    private void GoToNextPage(object sender, RoutedEventArgs e)
    {
        ((ContentControl)System.Windows.Window.GetWindow(this)).Content = new FinalPage(_analytics, _appSettings, _goToEditor);
    }

    /// <summary>
    /// Moves the media back to its start whenever it finishes.
    /// </summary>
    private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
    {
        ((MediaElement)sender).Position = TimeSpan.Zero;
    }
}
