/*
 * View model for one entry in the account settings menu. It holds the entry's icon, text, locked
 * state and visibility, and works those out from two caller-supplied conditions when it is built.
 * It works them out again whenever a login user change or an enabled apps change event arrives. A
 * click runs the optional action and then records an analytics event keyed by `_name`.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.Common.Helpers;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using System;
using DraleDex.Analytics;

namespace DraleDex.ViewModels.HostApp.Components;

public partial class AccountSettingsItemViewModel : ObservableObject
{
    [ObservableProperty]
    private string _icon;

    [ObservableProperty]
    private string _text;

    public readonly string _name;

    public string LockedIcon { get; } = AssetsHelper.ItemLockedIcon;

    [ObservableProperty]
    private bool _isLocked;

    [ObservableProperty]
    private bool _isVisible;

    private readonly Action? _clickAction;
    private readonly IAnalytics _analytics;

    /// <summary>
    /// Initializes a new instance of the AccountSettingsItemViewModel class.
    /// </summary>
    public AccountSettingsItemViewModel(string icon, string text, string name, Action? clickAction, Func<bool> lockedCondition, Func<bool> hideCondition, IEventAggregator eventAggregator, IAnalytics analytics)
    {
        _icon = icon;
        _text = text;
        _name = name;
        _isLocked = lockedCondition.Invoke();
        _clickAction = clickAction;
        _analytics = analytics;
        IsVisible = !hideCondition.Invoke();
        // Both subscriptions call both conditions again, so a change of user or of enabled apps
        // can show, hide, lock or unlock this entry while it is on screen.
        eventAggregator.Subscribe<LoginUserChangedEvent>(_ =>
        {
            IsVisible = !hideCondition.Invoke();
            IsLocked = lockedCondition.Invoke();
        });

        eventAggregator.Subscribe<EnabledAppsChangedEvent>(_ =>
        {
            IsVisible = !hideCondition.Invoke();
            IsLocked = lockedCondition.Invoke();
        });
    }

    /// <summary>
    /// Handles item click event
    /// </summary>
    [RelayCommand]
    private void ItemClicked()
    {
        // The click action may be null, but the analytics event is still recorded in that case.
        _clickAction?.Invoke();
        _analytics.TrackAction("app_interaction", "opened-" + _name, "clicked-" + _name, "user");
    }
}
