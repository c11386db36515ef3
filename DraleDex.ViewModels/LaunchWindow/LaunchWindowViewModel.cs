/*
 * Drives the launch window. It mirrors the persisted do-not-show flag, builds the window and
 * welcome titles from localized strings with the brand name inserted, and writes settings when
 * window commands run. On activation it re-reads the flag and publishes app-window and
 * launch-window focus events, which AppEnablementAreaViewModel uses to refresh its list. When a
 * product state manager is supplied, it subscribes to product state changes, logs every current
 * product state at construction and on activation, and starts a background refresh of installation
 * states. All of this is skipped when no manager is given. Dispose removes the subscription under
 * the same null condition.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models.InterProductCommunication;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.LanguageResource;
using NLog;
using Galvavio.ProductStateManager;
using Galvavio.Extensions;

namespace DraleDex.ViewModels.LaunchWindow
{
    public partial class LaunchWindowViewModel : ObservableObject, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IAppSettings _appSettings;
        private readonly IAnalytics _analytics;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Null when no product state manager is injected; each use below is guarded by a null
        /// check.
        /// </summary>
        private readonly IProductStateManager? _productStateManager;


        public string SuccessAnimation => AssetsHelper.SuccessLottieAnimation;

        [ObservableProperty] private bool _launchWindowDisabled;
        [ObservableProperty] private string _windowTitle;
        [ObservableProperty] private string _welcomeTitle;

        public LaunchWindowViewModel(IAppSettings appSettings, IAnalytics analytics, IEventAggregator eventAggregator, IProductStateManager productStateManager = null)
        {
            _appSettings = appSettings;
            _analytics = analytics;
            _eventAggregator = eventAggregator;
            _productStateManager = productStateManager;

            // Loads LaunchWindowDisabled from settings before any command can read it.
            RefreshStates();

            WindowTitle = BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("ApplicationDisplayName"));
            WelcomeTitle = BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("Welcome"));

            // Subscribe to product state changes
            if (_productStateManager != null)
            {
                // Subscribing with a method group lets Dispose unsubscribe with an equal delegate,
                // because delegates for the same method and target compare equal.
                _eventAggregator.Subscribe<ProductStateChangedEvent>(OnProductStateChanged);
                Logger.Debug("Subscribed to ProductStateChangedEvent");

                // Log initial product states
                var states = _productStateManager.GetAllProductStates();
                // A null dictionary is skipped; otherwise each product state in it is logged.
                if (states != null)
                {
                    foreach (var state in states.Values)
                    {
                        Logger.Info($"{state.ProductType} initial state: Connection={state.ConnectionState}, Installation={state.InstallationState}");
                    }
                }

                // Trigger installation state refresh to get up-to-date state
                Task.Run(async () =>
                {
                    // The constructor does not wait for this task, so the refresh may finish after
                    // construction. Exceptions are caught and logged inside the task, so they are
                    // not left unobserved.
                    try
                    {
                        await _productStateManager.RefreshInstallationStatesAsync();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Failed to refresh installation states during initialization");
                    }
                });
            }
        }
        

        private void RefreshStates()
        {
            LaunchWindowDisabled = _appSettings.GetDoNotShowLaunchWindow();
        }

        /// <summary>
        /// Logs product state changes.
        /// </summary>
        private void OnProductStateChanged(ProductStateChangedEvent stateEvent)
        {
            // A null InstanceId is logged as N/A.
            Logger.Info($"{stateEvent.ProductType} state changed - " +
                       $"Connection: {stateEvent.StateInfo.ConnectionState}, " +
                       $"Installation: {stateEvent.StateInfo.InstallationState}, " +
                       $"InstanceId: {stateEvent.StateInfo.InstanceId ?? "N/A"}");

            // Previous states are optional. A transition line of the form old -> new is written
            // only for the ones that are present.
            if (stateEvent.PreviousConnectionState.HasValue)
            {
                Logger.Info($"{stateEvent.ProductType} connection: {stateEvent.PreviousConnectionState.Value} -> {stateEvent.StateInfo.ConnectionState}");
            }

            if (stateEvent.PreviousInstallationState.HasValue)
            {
                Logger.Info($"{stateEvent.ProductType} installation: {stateEvent.PreviousInstallationState.Value} -> {stateEvent.StateInfo.InstallationState}");
            }


        }

        [RelayCommand]
        private void ChangeLaunchWindowDisabled()
        {
            Logger.Trace($"change LaunchWindowDisabled: {LaunchWindowDisabled}");
            // Persists the current value of LaunchWindowDisabled as it stands; this command does
            // not change the value itself.
            _appSettings.SetDoNotShowLaunchWindow(LaunchWindowDisabled);
        }

        [RelayCommand]
        private void Closed()
        {
            // Closing the window always records the try-it banner as shown.
            _appSettings.SetTryItBannerShown(true);
        }

        [RelayCommand]
        private void Activated()
        {
            // The flag is re-read on every activation, so a setting changed while the window was
            // in the background is picked up.
            RefreshStates();
            _eventAggregator.Publish(new AppWindowInFocusEvent());
            // LaunchWindowInFocusEvent is what makes AppEnablementAreaViewModel rebuild its app
            // list and refresh browser extension states.
            _eventAggregator.Publish(new LaunchWindowInFocusEvent());

            // Query current product states (no polling - subscription-based updates)
            if (_productStateManager != null)
            {
                var states = _productStateManager.GetAllProductStates();
                // A null state dictionary is logged as 0 products tracked.
                Logger.Debug($"Launch window activated - {states?.Count ?? 0} products tracked");

                if (states != null)
                {
                    foreach (var state in states.Values)
                    {
                        Logger.Info($"{state.ProductType}: Connection={state.ConnectionState}, Installation={state.InstallationState}");
                    }
                }
            }
        }

        public void Dispose()
        {
            // Unsubscribe from events
            if (_productStateManager != null)
            {
                // Mirrors the conditional subscription in the constructor; with no manager there
                // was no subscription to remove.
                _eventAggregator.Unsubscribe<ProductStateChangedEvent>(OnProductStateChanged);
                Logger.Debug("LaunchWindowViewModel unsubscribed from ProductStateChangedEvent");
            }
        }
    }
}
