/*
 * Wraps a SimpleMotivation for binding. Each property reads straight from the wrapped card, and
 * the RelayCommand attributes generate PrimaryCommand and SecondaryCommand, which run its actions.
 * An impression event is tracked once per instance, in the constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.Analytics;
using DraleDex.Common.Models;
using NLog;
using System.Collections.Generic;

namespace DraleDex.ViewModels.HostApp.Components.Motivations;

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
    /// Falls back to a single plain segment holding Description when the card has no formatted
    /// segments, so the view always has something to render.
    /// </summary>
    public IEnumerable<FormattedTextSegment> MotivationTextSegments
        => _simpleMotivation.DescriptionSegments.Count > 0
            ? _simpleMotivation.DescriptionSegments
            : new List<FormattedTextSegment>
            {
                new()
                {
                    Text = _simpleMotivation.Description
                }
            };

    /// <summary>
    /// Visibility depends on the action, not its title, so a card with only a secondary title shows
    /// no secondary button.
    /// </summary>
    public bool SecondaryActionVisible => _simpleMotivation.SecondaryAction is not null;

    public string MotivationName => _simpleMotivation.MotivationName;

    public SimpleMotivationViewModel(SimpleMotivation simpleMotivation, IAnalytics analytics)
    {
        _simpleMotivation = simpleMotivation;
        _analytics = analytics;

        _analytics.TrackEvent("shown_ui_element", "app-home", "system", properties: new()
        {
            { "element", simpleMotivation.MotivationName }
        });
    }

    [RelayCommand]
    private void Primary()
    {
        // The tap is tracked before the action runs; the secondary command tracks nothing here.
        _analytics.TrackEvent("tapped_ui_element", "app-home", "user", properties: new()
        {
            { "element", _simpleMotivation.MotivationName }
        });

        _simpleMotivation.PrimaryAction?.Invoke();
    }

    [RelayCommand]
    private void Secondary()
    {
        _simpleMotivation.SecondaryAction?.Invoke();
    }
}
