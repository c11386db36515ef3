/*
 * Lists the supported apps with their on/off toggles and hosts the browser-extension install area.
 * The visible list comes from the app settings' enabled apps. Apps marked InsiderOnly are dropped
 * unless insider mode is on, and the rest are sorted by name in descending order. The list is
 * rebuilt at construction, on EnabledAppsChangedEvent, and whenever the host window gains focus.
 * On focus, the browser extension states are refreshed too. The two event handlers are kept in
 * fields so Dispose can unsubscribe the same delegate instances it subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NLog;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.ViewModels.Common.Models;
using DraleDex.ViewModels.Common.ViewModels;

namespace DraleDex.ViewModels.HostApp.Components;

public partial class AppEnablementAreaViewModel : ObservableObject, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    public string SpinnerIcon => AssetsHelper.SpinnerIcon;
    [ObservableProperty]
    private string _checkedIcon = AssetsHelper.ToggleButtonCheckedIcon;
    [ObservableProperty]
    private string _uncheckedIcon = AssetsHelper.ToggleButtonUncheckedIcon;
    [ObservableProperty] public string _kebabMenuIcon = AssetsHelper.KebabMenuIcon;

    [ObservableProperty]
    private IEnumerable<SupportedApplication>? _supportedApps;

    [ObservableProperty]
    private BrowserExtensionItemsViewModel _browserExtensionItemsViewModel;

    private readonly IAppSettings _appSettings;
    private readonly IAnalytics _analytics;
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// These delegates are stored because each lambda expression creates a new instance, and
    /// Unsubscribe must receive the exact ones passed to Subscribe.
    /// </summary>
    private readonly System.Action<EnabledAppsChangedEvent> _enabledAppsChangedHandler;
    private readonly System.Action<HostAppWindowInFocusEvent> _hostAppWindowInFocusHandler;

    [ObservableProperty]
    public bool _showFullLengthArea;

    public AppEnablementAreaViewModel(IAppSettings appSettings, IEventAggregator eventAggregator, IAnalytics analytics, BrowserExtensionItemsViewModel browserExtensionItemsViewModel)
    {
        _appSettings = appSettings;
        _analytics = analytics;
        _eventAggregator = eventAggregator;
        BrowserExtensionItemsViewModel = browserExtensionItemsViewModel;

        _enabledAppsChangedHandler = _ => RefreshAppsList();
        _hostAppWindowInFocusHandler = _ => OnMainWindowActivated();
        _eventAggregator.Subscribe(_enabledAppsChangedHandler);
        _eventAggregator.Subscribe(_hostAppWindowInFocusHandler);

        // This populates SupportedApps immediately instead of waiting for the first event.
        RefreshAppsList();
    }

    [RelayCommand]
    private void ToggleAppChecking(object sender)
    {
        // An app name is required because it is the key passed to SetAppEnabledState and to
        // analytics.
        if (sender is not SupportedApplication application || application.Name == null)
            return;
        // The flag flips on the bound object itself, then the new value is persisted; for example,
        // true becomes false and SetAppEnabledState(name, false) is called.
        application.CheckingEnabled = !application.CheckingEnabled;
        Logger.Trace($"Toggled app checking for {application.Name} to {application.CheckingEnabled}");
        _appSettings.SetAppEnabledState(application.Name, application.CheckingEnabled);
        _analytics.TrackAction("app_interaction", "changed-app-permissions", "toggled-app-permission","user", application.Name, new Dictionary<string, object> { {"enabled", application.CheckingEnabled }});
    }

    [RelayCommand]
    private async Task InstallExtensionAsync(object sender)
    {
        if (sender is not BrowserExtensionViewItem browserExtension)
            return;
        // "host_app_cta" is passed to the extension view model as the label for where the install
        // started.
        await BrowserExtensionItemsViewModel.InstallExtensionAsync(browserExtension, "host_app_cta");
    }

    private void RefreshAppsList()
    {
        var appsToRefresh = _appSettings.GetEnabledApps();
        if (!_appSettings.GetInsiderMode())
        {
            // When insider mode is off, any app flagged InsiderOnly is removed from the list.
            appsToRefresh = appsToRefresh.Where(x => !x.InsiderOnly).ToList();
        }

        // OrderByDescending is lazy, so the sort runs again each time the view enumerates it.
        // Names "Excel", "Outlook" and "Word" come out as Word, Outlook, Excel.
        SupportedApps = appsToRefresh.OrderByDescending(x => x.Name);
    }

    private void OnMainWindowActivated()
    {
        // Focus can follow changes made outside the window, so both the app list and the extension
        // states are reloaded.
        RefreshAppsList();
        BrowserExtensionItemsViewModel.RefreshBrowserExtensionsStates();
    }

    public void Dispose()
    {
        _eventAggregator.Unsubscribe(_enabledAppsChangedHandler);
        _eventAggregator.Unsubscribe(_hostAppWindowInFocusHandler);
        Logger.Debug("AppEnablementAreaViewModel disposed and unsubscribed from events");
    }
}
