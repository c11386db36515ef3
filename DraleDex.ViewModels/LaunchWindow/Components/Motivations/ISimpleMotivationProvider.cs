namespace DraleDex.ViewModels.LaunchWindow.Components.Motivations;

/// <summary>
/// Determines which motivation, if any, should be shown on the Launch Window.
/// </summary>
public interface ISimpleMotivationProvider
{
    SimpleMotivation GetMotivation();
}
