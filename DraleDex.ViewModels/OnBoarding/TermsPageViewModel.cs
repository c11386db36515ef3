/*
 * Backs the welcome step of onboarding. The constructor sends a one-time analytics event guarded
 * by an app-settings flag for step 1. It then fills the observable text properties from the
 * localization provider and the image paths from AssetsHelper, and exposes a command that opens
 * the brand's privacy policy URL. PrivacyURL is set inside GetLocalizedStrings, so the constructor
 * must run it before the privacy command can use that URL.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Diagnostics;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.LanguageResource;

namespace DraleDex.ViewModels.OnBoarding;

public partial class TermsPageViewModel : ObservableObject
{
    private readonly IAppSettings _appSettings;
    private readonly IAnalytics _analytics;
    private readonly IBrandSpecificConstants _brandSpecificConstants;
    
    /// <summary>
    /// Each [ObservableProperty] field gets a generated PascalCase property (TermsIcon1 and so on)
    /// that raises PropertyChanged, so bound views update when those properties are assigned.
    /// </summary>
    [ObservableProperty] private string _termsIcon1;
    [ObservableProperty] private string _termsIcon2;
    [ObservableProperty] private string _termsIcon3;
    [ObservableProperty] private string _onBoardingBackground;
    [ObservableProperty] private string _onBoarding1Terms1;
    [ObservableProperty] private string _onBoarding1Terms2;
    [ObservableProperty] private string _onBoarding1Terms3;
    [ObservableProperty] private string _onBoarding1Welcome1;
    [ObservableProperty] private string _onBoarding1Welcome2;
    [ObservableProperty] private string _onBoarding1PrivacyLink;
    [ObservableProperty] private string _onBoarding1GetStarted;
    [ObservableProperty] private string _checkNewText;
    [ObservableProperty] private string _privacyURL;
    [ObservableProperty] private string _logoPath;
    
    
    public TermsPageViewModel(IAppSettings appSettings, IAnalytics analytics, IBrandSpecificConstants brandSpecificConstants)
    {
        _analytics = analytics;
        _appSettings = appSettings;
        _brandSpecificConstants = brandSpecificConstants;
        // The step 1 flag is checked and then set, so while it stays set the welcome event is not
        // sent again.
        if (!_appSettings.GetOnBoardingTracked(1))
        {
            _analytics.TrackEvent("opened_onboarding_step_welcome", "onboarding_step_welcome", "user");
            _appSettings.SetOnBoardingTracked(1);   
        }
        GetLocalizedStrings();
        OnBoardingBackground = AssetsHelper.OnBoardingBackground;
        TermsIcon1 = AssetsHelper.OnBoardingTerms1;
        TermsIcon2 = AssetsHelper.OnBoardingTerms2;
        TermsIcon3 = AssetsHelper.OnBoardingTerms3;
    }

    [RelayCommand]
    private void OpenPrivacyLink() {
        var psi = new ProcessStartInfo
        {
            FileName = PrivacyURL,
            UseShellExecute = true 
        };
        Process.Start(psi);
        // This is tracked after Process.Start, so no event is sent if starting the process throws.
        _analytics.TrackEvent("opened_privacy_policy", "onboarding_step_welcome", "user");
    }

    private void GetLocalizedStrings()
    {
        // Each resource key is the nameof the generated property, so renaming a property changes
        // the key that is looked up.
        OnBoarding1Terms1 = LocalizationProvider.GetLocalizedString(nameof(OnBoarding1Terms1));
        OnBoarding1Terms2 = LocalizationProvider.GetLocalizedString(nameof(OnBoarding1Terms2));
        OnBoarding1Terms3 = LocalizationProvider.GetLocalizedString(nameof(OnBoarding1Terms3));
        OnBoarding1Welcome1 = LocalizationProvider.GetLocalizedString(nameof(OnBoarding1Welcome1));
        // Only the first welcome line has "DraleDex" swapped for "GalvaVio", and only when
        // Flags.IsGalvavio is set.
        if(Flags.IsGalvavio) OnBoarding1Welcome1 = OnBoarding1Welcome1.Replace("DraleDex", "GalvaVio");
        OnBoarding1Welcome2 = LocalizationProvider.GetLocalizedString(nameof(OnBoarding1Welcome2));
        OnBoarding1PrivacyLink = LocalizationProvider.GetLocalizedString(nameof(OnBoarding1PrivacyLink));
        OnBoarding1GetStarted = LocalizationProvider.GetLocalizedString(nameof(OnBoarding1GetStarted));
        OnBoarding1Terms1 = LocalizationProvider.GetLocalizedString(nameof(OnBoarding1Terms1));
        CheckNewText = LocalizationProvider.GetLocalizedString(nameof(CheckNewText));
        PrivacyURL = _brandSpecificConstants.PrivacyPolicyUrl;
        LogoPath = AssetsHelper.GetOnBoardingLocalizedLogo();
    }

}
