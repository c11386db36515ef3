/*
 * Backs the tutorial step of onboarding. The app-settings flag for step 3 makes its opened event
 * go out once. The view model loads the localized title, description and button text plus the
 * logo, then sets the video and background asset paths. OpenTutorialLink starts whatever
 * OnBoarding3URL holds through the shell.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common.Helpers;
using DraleDex.LanguageResource;

namespace DraleDex.ViewModels.OnBoarding;

public partial class TutorialPageViewModel: ObservableObject
{
    private readonly IAnalytics _analytics;
    private readonly IAppSettings _appSettings;
    
    [ObservableProperty] private string _onBoardingBackground;
    [ObservableProperty] private string _onBoarding3Title;
    [ObservableProperty] private string _videoSource;
    [ObservableProperty] private string _onBoarding3Description;
    [ObservableProperty] private string _onBoarding3Understand;
    [ObservableProperty] private string _onBoarding3Hyperlink;
    [ObservableProperty] private string _onBoarding3URL;
    [ObservableProperty] private string _logoPath;
    
    public TutorialPageViewModel(IAppSettings appSettings, IAnalytics analytics)
    {
        _analytics = analytics;
        _appSettings = appSettings;
        // Checking and then setting the step 3 flag keeps the tutorial event from being sent again
        // while the flag stays set.
        if(!_appSettings.GetOnBoardingTracked(3))
        {
            _analytics.TrackEvent("opened_onboarding_step_tutorial", "onboarding_step_tutorial", "user");
            _appSettings.SetOnBoardingTracked(3);   
        }
        GetLocalizedStrings();
        VideoSource = AssetsHelper.OnBoardingVideo;
        OnBoardingBackground = AssetsHelper.OnBoardingBackground;
    }

    /// <summary>
    /// This generates an OpenTutorialLinkCommand for the view to bind; UseShellExecute lets the
    /// operating system open the target in its default handler.
    /// </summary>
    [RelayCommand]
    private void OpenTutorialLink() {
        var psi = new ProcessStartInfo
        {
            FileName = OnBoarding3URL, 
            UseShellExecute = true 
        };
        Process.Start(psi);
    }


    private void GetLocalizedStrings()
    {
        OnBoarding3Title =  LocalizationProvider.GetLocalizedString(nameof(OnBoarding3Title));
        OnBoarding3Description = LocalizationProvider.GetLocalizedString(nameof(OnBoarding3Description));
        OnBoarding3Understand = LocalizationProvider.GetLocalizedString(nameof(OnBoarding3Understand));
        // The hyperlink text and URL are set to empty strings here rather than loaded from the
        // localization provider.
        OnBoarding3Hyperlink = "";
        OnBoarding3URL = "";
        LogoPath = AssetsHelper.GetOnBoardingLocalizedLogo();
    }
}
