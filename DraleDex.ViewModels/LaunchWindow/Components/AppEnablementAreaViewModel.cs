/*
 * Backs the launch window's app list. It loads the enabled applications from settings, hides
 * insider-only ones unless insider mode is on, and exposes them sorted by name in descending order
 * for binding. The list is rebuilt at construction, on every EnabledAppsChangedEvent and on every
 * LaunchWindowInFocusEvent. The focus event also asks the browser extension view model to refresh
 * its states. Commands either flip an app's checking flag and persist it, or forward an extension
 * install request. Dispose removes both subscriptions by passing the same delegate instances that
 * were subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.Models;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.Common.Helpers;
using DraleDex.ViewModels.Common.ViewModels;
using DraleDex.ViewModels.Common.Models;
using System.Threading.Tasks;

using NLog;

namespace DraleDex.ViewModels.LaunchWindow.Components
{
    public partial class AppEnablementAreaViewModel : ObservableObject, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IAppSettings _appSettings;
        private readonly IAnalytics _analytics;
        private readonly IEventAggregator _eventAggregator;

        // Store event handlers for proper disposal
        private readonly Action<EnabledAppsChangedEvent> _enabledAppsChangedHandler;
        private readonly Action<LaunchWindowInFocusEvent> _launchWindowInFocusHandler;
        /// <summary>
        /// Holds a deferred LINQ ordering, so each enumeration by a binding re-runs the sort over
        /// the list captured in RefreshAppsList.
        /// </summary>
        [ObservableProperty] private IEnumerable<SupportedApplication> _supportedApps;
        [ObservableProperty] private string _checkedIcon = AssetsHelper.ToggleButtonCheckedIcon;
        [ObservableProperty] private string _uncheckedIcon = AssetsHelper.ToggleButtonUncheckedIcon;
        [ObservableProperty] public string _kebabMenuIcon = AssetsHelper.KebabMenuIcon;
        [ObservableProperty] private BrowserExtensionItemsViewModel _browserExtensionItemsViewModel;
        public string SpinnerIcon => AssetsHelper.SpinnerIcon;

        public AppEnablementAreaViewModel(IAppSettings appSettings, IEventAggregator eventAggregator,
            IAnalytics analytics, BrowserExtensionItemsViewModel browserExtensionItemsViewModel)
        {
            _appSettings = appSettings;
            _analytics = analytics;
            _eventAggregator = eventAggregator;
            _browserExtensionItemsViewModel = browserExtensionItemsViewModel;

            // Create and store event handlers
            _enabledAppsChangedHandler = _ => RefreshAppsList();
            // Both handlers ignore the event payload and only trigger a refresh.
            _launchWindowInFocusHandler = _ => OnMainWindowActivated();

            // Subscribe to events
            _eventAggregator.Subscribe(_enabledAppsChangedHandler);
            _eventAggregator.Subscribe(_launchWindowInFocusHandler);

            // Fills SupportedApps right away, so the list has content before any event is
            // published.
            RefreshAppsList();
        }

        [RelayCommand]
        private void ToggleAppChecking(object? sender)
        {
            // Anything other than a SupportedApplication with a non-null Name is ignored, so the
            // settings key passed below is never null.
            if (sender is not SupportedApplication supportedApplication || supportedApplication.Name == null)
            {
                return;
            }
            // The flag on the bound object is flipped first, and that new value is what gets
            // persisted and reported. For example, true becomes false, then
            // SetAppEnabledState(name, false) is called and analytics records enabled = false.
            supportedApplication.CheckingEnabled = !supportedApplication.CheckingEnabled;
            Logger.Trace($"Toggled app checking for {supportedApplication.Name} to {supportedApplication.CheckingEnabled}");
            _appSettings.SetAppEnabledState(supportedApplication.Name, supportedApplication.CheckingEnabled);
            _analytics.TrackAction("launch_window_interaction", "toggled_app", "toggled-app-permission", "user",
                supportedApplication.Name, new Dictionary<string, object>
                {
                    ["enabled"] = supportedApplication.CheckingEnabled
                });
        }

        [RelayCommand]
        private async Task InstallExtensionAsync(object? sender)
        {
            // Arguments that are not a BrowserExtensionViewItem are ignored.
            if (sender is not BrowserExtensionViewItem extension)
            {
                return;
            }
            // Delegates the install to the shared browser extension view model, passing the fixed
            // host_app_cta string along with the extension.
            await BrowserExtensionItemsViewModel.InstallExtensionAsync(extension, "host_app_cta");
        }

        private void RefreshAppsList()
        {
            var apps = _appSettings.GetEnabledApps();
            // Insider-only apps are dropped unless insider mode is on. In insider mode the
            // settings list is used without filtering.
            if(!_appSettings.GetInsiderMode())
            {
                apps = apps.Where(x => !x.InsiderOnly).ToList();
            }
            // Sorts by name, descending: apps named Beta and Alpha come out as Beta, then Alpha.
            SupportedApps = apps.OrderByDescending(x => x.Name);
        }

        private void OnMainWindowActivated()
        {
            RefreshAppsList();
            // Runs after the list refresh, so both the app list and the extension states are
            // updated on each launch-window focus.
            BrowserExtensionItemsViewModel!.RefreshBrowserExtensionsStates();

        }

        /// <summary>
        /// Disposes the ViewModel and unsubscribes from all events to prevent memory leaks.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe from all events
            _eventAggregator.Unsubscribe(_enabledAppsChangedHandler);
            _eventAggregator.Unsubscribe(_launchWindowInFocusHandler);

            Logger.Debug("AppEnablementAreaViewModel disposed and unsubscribed from events");
        }
    }
}
