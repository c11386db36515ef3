/*
 * Keeps the launch window's motivation card in step with app state. On construction, and whenever
 * the login user, enabled apps or try-it banner event arrives, it asks the provider for the top
 * motivation and wraps it in a view model. A null result hides the area but leaves the previous
 * view model assigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.AppSettings;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.ViewModels.LaunchWindow.Components.Motivations;
using NLog;

namespace DraleDex.ViewModels.LaunchWindow.Components;

public partial class MotivationAreaViewModel : ObservableObject
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly ISimpleMotivationProvider _simpleMotivationProvider;
    private readonly IAnalytics _analytics;

    [ObservableProperty]
    private SimpleMotivationViewModel? _currentMotivationViewModel;

    [ObservableProperty]
    private bool _isVisible = true;
    
    public MotivationAreaViewModel(IAppSettings appSettings, IEventAggregator eventAggregator, ISimpleMotivationProvider simpleMotivationProvider, IAnalytics analytics)
    {
        _simpleMotivationProvider = simpleMotivationProvider;
        _analytics = analytics;
        
        // Event payloads are ignored; each event just re-queries the provider against current
        // settings.
        eventAggregator.Subscribe<LoginUserChangedEvent>(@event => UpdateMotivation());
        eventAggregator.Subscribe<EnabledAppsChangedEvent>(@event => UpdateMotivation());
        eventAggregator.Subscribe<TryItBannerShownEvent>(@event => UpdateMotivation());
        
        UpdateMotivation();
    }
    
    private void UpdateMotivation()
    {
        var motivation = _simpleMotivationProvider.GetMotivation();
        if (motivation != null)
        {
            IsVisible = true;
            // A new view model is built on every refresh that finds a motivation, and its
            // constructor records another shown event each time.
            CurrentMotivationViewModel = new SimpleMotivationViewModel(motivation, _analytics);
        }
        else
        {
            IsVisible = false;
        }
    }
}
