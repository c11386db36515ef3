/*
 * Represents one clickable launch-window item whose visibility and locked state come from two
 * conditions supplied by the caller. Both conditions are evaluated once at construction and again
 * on every LoginUserChangedEvent and EnabledAppsChangedEvent. Clicking runs the optional action
 * and records an analytics action built from the item's name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.Analytics;
using DraleDex.Common.Helpers;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using System;

namespace DraleDex.ViewModels.LaunchWindow.Components
{
    public partial class InteractionItemViewModel : ObservableObject
    {
        [ObservableProperty] private string _icon;
        [ObservableProperty] private string _text;
        private readonly string _name;
        [ObservableProperty] private bool _isLocked;
        [ObservableProperty] private bool _isVisible;

        private readonly Action? _clickAction;
        public string LockedIcon { get; } = AssetsHelper.ItemLockedIcon;

        private readonly IAnalytics _analytics;


        public InteractionItemViewModel(string icon, string text, string name, Action? clickAction, Func<bool> lockedCondition, Func<bool> hideCondition, IEventAggregator eventAggregator, IAnalytics analytics)
        {
            _icon = icon;
            _text = text;
            _name = name;
            // The conditions are delegates rather than values, so the event handlers below can
            // re-evaluate them later against current state.
            _isLocked = lockedCondition.Invoke();
            _clickAction = clickAction;
            _analytics = analytics;
            // Visibility is the negation of hideCondition, so a condition that returns true hides
            // the item.
            IsVisible = !hideCondition.Invoke();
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

        [RelayCommand]
        private void ItemClicked()
        {
            // A null click action is skipped, but the analytics event below is still sent.
            _clickAction?.Invoke();
            // For an item named x, the action and label recorded are opened-x and clicked-x.
            _analytics.TrackAction("launch_window_interaction", $"opened-{_name}", $"clicked-{_name}", "user", "", null);
        }
    }
}
