namespace DraleDex.ViewModels.OnBoarding.Helpers.StepsBehavior
{
    /// <summary>
    /// Marker interface for steps that have processing state
    /// </summary>
    public interface IProcessingStep
    {
        bool IsProcessing { get; set; }
    }
}
