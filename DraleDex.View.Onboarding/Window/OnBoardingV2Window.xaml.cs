/*
 * Hosts the onboarding pages, starting with the terms page; each page advances by replacing this
 * window's Content. On closing, it reports which page was showing to analytics.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.View.Onboarding.Pages;

namespace DraleDex.View.Onboarding.Window;
public partial class OnBoardingV2Window
{
    private readonly IAnalytics _analytics;
    public OnBoardingV2Window(IAppSettings appSettings, GoToEditor goToEditor, EnabledAppsChanged enabledAppsChanged,
        IAnalytics analytics, IBrandSpecificConstants brandSpecificConstants)
    {
        Title = brandSpecificConstants.BrandName;
        AutomationProperties.SetHelpText(this, "Onboarding");
        InitializeComponent();
        _analytics = analytics;
        // Set after InitializeComponent so the terms page becomes the window's content.
        Content = new TermsPage(appSettings, analytics, goToEditor, enabledAppsChanged, brandSpecificConstants);
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        // Names the step from the current page's type name; closing from FinalPage sends
        // onboarding_step_get_started, and any content not listed maps to user.
        _analytics.TrackEvent("closed_onboarding_window",
            Content.GetType().Name switch
            {
                nameof(TermsPage) => "onboarding_step_welcome",
                nameof(SupportedAppsPage) => "onboarding_step_app_select",
                nameof(TutorialPage) => "onboarding_step_tutorial",
                nameof(FinalPage) => "onboarding_step_get_started",
                _ => "user"
            });
    }
}
