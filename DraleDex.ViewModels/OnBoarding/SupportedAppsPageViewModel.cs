/*
 * Drives the onboarding step where the user picks which applications to enable. The constructor
 * logs a one-time analytics event for step 2 and loads the enabled apps from settings. It drops
 * insider-only apps, sorts the rest by name in descending order and pre-checks each one, then
 * fills in localized texts and asset paths. UpdateEnabledApps writes each app's checked state back
 * to settings, logs it and raises the EnabledAppsChanged callback, so it belongs after the user
 * finishes toggling.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.AppSettings;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.LanguageResource;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DraleDex.ViewModels.OnBoarding
{
    public partial class SupportedAppsPageViewModel : ObservableObject
    {
        private readonly IAppSettings _appSettings;
        private readonly IAnalytics _analytics;
        private readonly IBrandSpecificConstants _brandSpecificConstants;
        /// <summary>
        /// Callback raised after the states are saved; it may be null, hence the null-conditional
        /// invoke.
        /// </summary>
        private readonly EnabledAppsChanged _enabledAppsChanged;

        [ObservableProperty]
        string _checkedIcon;
        [ObservableProperty]
        string _uncheckedIcon;
        [ObservableProperty]
        string _onBoardingBackground;
        [ObservableProperty]
        string _onBoarding2SelectApps;
        [ObservableProperty]
        string _onBoarding2Description;
        [ObservableProperty]
        string _onBoarding2ReachOut;
        [ObservableProperty]
        string _onBoarding2Continue;
        [ObservableProperty]
        string _logoPath;
        [ObservableProperty]
        IEnumerable<SupportedApplication> _supportedApps;
        /// <summary>
        /// Read fresh on each access, so it follows UI culture changes made after construction,
        /// e.g. "en".
        /// </summary>
        string _motherTongue { get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; } }

        public SupportedAppsPageViewModel(IAppSettings appSettings, IAnalytics analytics, EnabledAppsChanged enabledAppsChanged, IBrandSpecificConstants brandSpecificConstants)
        {
            _appSettings = appSettings;
            _analytics = analytics;
            _brandSpecificConstants = brandSpecificConstants;

            _enabledAppsChanged = enabledAppsChanged;

            // The tracked flag for step 2 makes the open event fire once per settings store rather
            // than on every visit.
            if (!_appSettings.GetOnBoardingTracked(2))
            {
                _analytics.TrackEvent("opened_onboarding_step_app_select", "onboarding_step_app_select", "user");
                _appSettings.SetOnBoardingTracked(2);
            }

            var supportedApps = new List<SupportedApplication>(_appSettings.GetEnabledApps());

            SupportedApps = supportedApps.Where(x => !x.InsiderOnly);
            // ToList fixes the filtered, sorted contents once, so later enumerations do not re-run
            // the query.
            SupportedApps = SupportedApps.OrderByDescending(x => x.Name).ToList();
                
            // Every listed app starts checked, so saving an untouched page enables all of them.
            foreach(var app in SupportedApps) 
            { 
                app.CheckingEnabled = true;
            }

            GetLocalizedStrings();

            OnBoardingBackground = AssetsHelper.OnBoardingBackground;
            CheckedIcon = AssetsHelper.ToggleButtonCheckedIcon;
            UncheckedIcon = AssetsHelper.ToggleButtonUncheckedIcon;
        }

        public void UpdateEnabledApps()
        {
            foreach(var app in SupportedApps)
            {
                // Apps the user never toggled are written too; insider-only apps are not in the
                // list, so this loop leaves them unchanged.
                _appSettings.SetAppEnabledState(app.Name, app.CheckingEnabled);
                // One event per app, with its state sent as "True" or "False".
                _analytics.TrackEvent("toggled_app", "onboarding_step_app_select", "user", app.Name, app.CheckingEnabled.ToString());
            }

            _enabledAppsChanged?.Invoke();
        }

        private void GetLocalizedStrings()
        {
            OnBoarding2SelectApps = LocalizationProvider.GetLocalizedString("OnBoarding2SelectApps");
            OnBoarding2Description = LocalizationProvider.GetLocalizedString("OnBoarding2Description");

            if (Flags.IsGalvavio && !string.IsNullOrEmpty(OnBoarding2Description))
            {
                OnBoarding2Description = OnBoarding2Description.Replace("DraleDex", "GalvaVio", StringComparison.OrdinalIgnoreCase);

                // Remove the appended message and end the sentance prematurely
                int dotIndex = OnBoarding2Description.IndexOf(". ");
                // Remove keeps the period, e.g. "Pick your apps. More soon." becomes "Pick your
                // apps."; without ". " the text stays whole.
                if (dotIndex >= 0)
                {
                    OnBoarding2Description = OnBoarding2Description.Remove(dotIndex + 1);
                }
            }

            OnBoarding2ReachOut = LocalizationProvider.GetLocalizedString("OnBoarding2ReachOut");
            OnBoarding2Continue = LocalizationProvider.GetLocalizedString("OnBoarding2Continue");
            LogoPath = AssetsHelper.GetOnBoardingLocalizedLogo();
        }
    }
}
