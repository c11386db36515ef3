/*
 * Backs a settings tab by exposing a testing group, an overlay-border flag, three hover timing
 * values and a tracking-ID label as bindable properties. The constructor reads starting values
 * from app settings and subscribes to login-user and window-focus events so the label is rebuilt
 * when either fires. The commands write the overlay-border choice to settings or pass the timing
 * values to an injected delegate.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.Models;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using NLog;
using System;
using System.Diagnostics.CodeAnalysis;

namespace DraleDex.ViewModels.HostApp.Components.TabContent;

public partial class InsiderTabContentViewModel : ObservableObject
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly IAppSettings _appSettingsContext;
    private readonly ApplyMouseHoverThresholds _applyMouseHoverThresholds;
    private readonly IEventAggregator _eventAggregator;

    [ObservableProperty]
    private string _testGroupNumber;

    [ObservableProperty]
    private bool _overlayBordersEnabled;

    [ObservableProperty]
    private int _mouseThrottleMs = 50;

    [ObservableProperty]
    private int _hoverStartDelayMs = 100;

    [ObservableProperty]
    private int _hoverEndDelayMs = 100;

    [ObservableProperty]
    private string _trackingIdLabel;

    public InsiderTabContentViewModel(
        IAppSettings appSettingsContext,
        ApplyMouseHoverThresholds applyMouseHoverThresholds,
        IEventAggregator eventAggregator)
    {
        _appSettingsContext = appSettingsContext;
        _applyMouseHoverThresholds = applyMouseHoverThresholds;
        _eventAggregator = eventAggregator;

        // The testing group is turned into a string for display.
        TestGroupNumber = _appSettingsContext.GetTestingGroup().ToString();
        OverlayBordersEnabled = _appSettingsContext.GetOverlayBordersEnabled();

        UpdateTrackingIdLabel();

        // Each event handler reads the login user again, so the label follows user switches.
        _eventAggregator.Subscribe<LoginUserChangedEvent>(_ => UpdateTrackingIdLabel());
        _eventAggregator.Subscribe<HostAppWindowInFocusEvent>(_ => UpdateTrackingIdLabel());
    }

    [RelayCommand]
    private void EnableOverlayBorders()
    {
        // Only the stored setting is written here; OverlayBordersEnabled keeps the value it had.
        _appSettingsContext.SetOverlayBordersEnabled(true);
    }

    [RelayCommand]
    private void DisableOverlayBorders()
    {
        _appSettingsContext.SetOverlayBordersEnabled(false);
    }

    [RelayCommand]
    private void ApplyThresholds()
    {
        try
        {
            // If no delegate was injected, nothing is applied but the info line is still logged. A
            // delegate exception goes to the catch block instead of escaping the command.
            _applyMouseHoverThresholds?.Invoke(MouseThrottleMs, HoverStartDelayMs, HoverEndDelayMs);
            Logger.Info($"Applied thresholds via delegate: MouseThrottle={MouseThrottleMs}ms, HoverStart={HoverStartDelayMs}ms, HoverEnd={HoverEndDelayMs}ms");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to apply hover/mouse thresholds");
        }
    }

    public void UpdateTrackingIdLabel()
    {
        LoginUser loginUser = _appSettingsContext.GetLoginUser();
        // An empty or null UserId falls back to the settings uid, so UserId "" with uid "abc"
        // gives "ID: abc".
        string trackingId = string.IsNullOrEmpty(loginUser.UserId) ? _appSettingsContext.GetUid() : loginUser.UserId;
        TrackingIdLabel = $"ID: {trackingId}";
        OnPropertyChanged(nameof(TrackingIdLabel));
    }
}
