namespace DraleDex.ViewModels.HostApp.Components.Motivations;

/// <summary>
/// Determines which motivation, if any, should be shown to the current user.
/// </summary>
public interface ISimpleMotivationProvider
{
    SimpleMotivation GetMotivation();
}
