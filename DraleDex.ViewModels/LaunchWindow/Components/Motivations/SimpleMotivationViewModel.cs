/*
 * Exposes one SimpleMotivation to the view as read-only texts, an icon path and two commands, and
 * reports analytics. Constructing it records a shown event under the motivation's name. The
 * primary command runs the motivation's action and then records a tap. The secondary command only
 * runs its action.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.Analytics;
using NLog;

namespace DraleDex.ViewModels.LaunchWindow.Components.Motivations;

public partial class SimpleMotivationViewModel : ObservableObject
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly SimpleMotivation _simpleMotivation;

    private readonly IAnalytics _analytics;

    public string PrimaryActionText => _simpleMotivation.PrimaryActionTitle;
    public string SecondaryActionText => _simpleMotivation.SecondaryActionTitle;
    public string MotivationIcon => _simpleMotivation.IconPath;

    public string MotivationHeader => _simpleMotivation.Title;

    public string MotivationText => _simpleMotivation.Description;

    /// <summary>
    /// Visibility depends on the action, not the title, so the "Later" titles of the enable-apps
    /// and premium entries never show a button.
    /// </summary>
    public bool SecondaryActionVisible => _simpleMotivation.SecondaryAction != null;

    public SimpleMotivationViewModel(SimpleMotivation simpleMotivation, IAnalytics analytics)
    {
        _simpleMotivation = simpleMotivation;

        _analytics = analytics;

        
        _analytics.TrackEvent("shown_ui_element", "launch-window", "system", "", "", new Dictionary<string, object>
        {
            {"element", simpleMotivation.MotivationName}
        });
    }

    [RelayCommand]
    private void Primary()
    {
        // The tap is tracked even when PrimaryAction is null. If the action throws, the tracking
        // call is skipped.
        _simpleMotivation.PrimaryAction?.Invoke();
        _analytics.TrackEvent("tapped_ui_element", "launch-window", "user", "", "", new Dictionary<string, object>()
        {
            {"element", _simpleMotivation.MotivationName}
        });
        
    }
    
    [RelayCommand]
    private void Secondary()
    {
        _simpleMotivation.SecondaryAction?.Invoke();
    }
}
