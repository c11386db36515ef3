using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.AppSettings;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.LanguageResource;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace DraleDex.ViewModels.OnBoarding
{
    /// <summary>
    /// View model for the final page of the onboarding flow allowing quick app launches.
    /// </summary>
    public partial class FinalPageViewModel : ObservableObject
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IAppSettings _appSettings;
        private readonly IAnalytics _analytics;
        private readonly GoToEditor _goToEditor;

        /// <summary>
        /// Initializes a new instance of the <see cref="FinalPageViewModel"/> class.
        /// </summary>
        /// <param name="appSettings">Application settings used to discover enabled apps.</param>
        /// <param name="analytics">Analytics used to track onboarding actions.</param>
        /// <param name="goToEditor">Delegate used to open the editor.</param>
        public FinalPageViewModel(IAppSettings appSettings, IAnalytics analytics, GoToEditor goToEditor)
        {
            _appSettings = appSettings;
            _analytics = analytics;
            _goToEditor = goToEditor;

            if (!_appSettings.GetOnBoardingTracked(4))
            {
                _analytics.TrackEvent("opened_onboarding_step_get_started", "onboarding_step_get_started", "user", "", "", null);
                _appSettings.SetOnBoardingTracked(4);
            }

            var applications = _appSettings.GetEnabledApps()
                .Where(a => a.CheckingEnabled == true && a.InsiderOnly == false)
                .ToList();

            if (!Flags.IsWhatsAppInstalled)
            {
                applications.RemoveAll(a => a.Name.Equals("WhatsApp", StringComparison.OrdinalIgnoreCase));
            }

            if (!Flags.IsSlackInstalled)
            {
                applications.RemoveAll(a => a.Name.Equals("Slack", StringComparison.OrdinalIgnoreCase));
            }

            if (!Flags.IsGalvavio)
            {
                applications.Add(new SupportedApplication
                {
                    Name = LocalizationProvider.GetLocalizedString("EditorWindowTitle"),
                    CheckingEnabled = true,
                    InsiderOnly = false,
                    IconPath = AssetsHelper.IconEditor,
                    LaunchUri = "editor"
                });
            }

            EnabledApps = applications;

            GetLocalizedStrings();

            OnBoardingBackground = AssetsHelper.OnBoardingBackground;
        }

        /// <summary>
        /// Raised when the view model requests the owning window to close.
        /// </summary>
        public event EventHandler? OnRequestClose;

        /// <summary>
        /// Gets or sets the supported applications that be checked.
        /// </summary>
        [ObservableProperty]
        private IEnumerable<SupportedApplication> _enabledApps;

        /// <summary>
        /// Gets or sets the onboarding background image location.
        /// </summary>
        [ObservableProperty]
        private string _onBoardingBackground;

        /// <summary>
        /// Gets or sets the localized title for the final onboarding step.
        /// </summary>
        [ObservableProperty]
        private string _onBoarding4Title;

        /// <summary>
        /// Gets or sets the localized description for the final onboarding step.
        /// </summary>
        [ObservableProperty]
        private string _onBoarding4Description;

        /// <summary>
        /// Gets or sets the localized prompt inviting users to try an app.
        /// </summary>
        [ObservableProperty]
        private string _onBoarding4TryIt;

        /// <summary>
        /// Gets or sets the localized completion message.
        /// </summary>
        [ObservableProperty]
        private string _onBoarding4Finish;

        /// <summary>
        /// Gets or sets the label for the hyperlink offered on the final page.
        /// </summary>
        [ObservableProperty]
        private string _onBoarding4Hyperlink;

        /// <summary>
        /// Gets or sets the target URL for the final onboarding hyperlink.
        /// </summary>
        [ObservableProperty]
        private string _onBoarding4URL;

        /// <summary>
        /// Gets or sets the localized logo asset.
        /// </summary>
        [ObservableProperty]
        private string _logoPath;

        [RelayCommand]
        private void OpenFinalPageLink()
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = OnBoarding4URL,
                UseShellExecute = true,
            });
        }

        [RelayCommand]
        private void OpenApplication(object property)
        {
            string launchUri = property as string;
            RunApplication(launchUri);
        }

        [RelayCommand]
        private void CloseWindow()
        {
            OnRequestClose?.Invoke(this, EventArgs.Empty);
        }

        private void RunApplication(string launchUri)
        {
            if (launchUri.Equals("editor"))
            {
                _analytics.TrackEvent("opened_editor", "onboarding_step_get_started", "user", "", "", null);
                _goToEditor();
            }
            else
            {
                _analytics.TrackEvent("opened_supported_app", "onboarding_step_get_started", "user", launchUri, "", null);
                Task.Run(() => 
                { 
                    if (launchUri.Contains("://"))
                        Process.Start("explorer.exe", launchUri);
                    else
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = launchUri,
                            UseShellExecute = true,
                        });
                }).ContinueWith(t => 
                {
                    Logger.Error(t.Exception, $"Failed to launch application '{launchUri}'");
                },
                TaskContinuationOptions.OnlyOnFaulted);
            }
            CloseWindow();
        }

        private void GetLocalizedStrings()
        {
            OnBoarding4Title = LocalizationProvider.GetLocalizedString("OnBoarding4Title");
            OnBoarding4Description = LocalizationProvider.GetLocalizedString("OnBoarding4Description");

            if (Flags.IsGalvavio)
            {
                OnBoarding4Description = OnBoarding4Description.Replace("DraleDex", "GalvaVio");
            }

            OnBoarding4TryIt = LocalizationProvider.GetLocalizedString("OnBoarding4TryIt");
            OnBoarding4Finish = LocalizationProvider.GetLocalizedString("OnBoarding4Finish");
            OnBoarding4Hyperlink = "";
            OnBoarding4URL = "";

            LogoPath = AssetsHelper.GetOnBoardingLocalizedLogo();
        }
    }
}
