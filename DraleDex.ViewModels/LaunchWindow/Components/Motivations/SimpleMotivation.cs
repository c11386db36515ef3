/*
 * Plain data for one motivation card: texts, icon path, priority, a show predicate and optional
 * primary and secondary actions.
 */
namespace DraleDex.ViewModels.LaunchWindow.Components.Motivations;

public class SimpleMotivation
{
    public string MotivationName { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string IconPath { get; set; } = string.Empty;
    /// <summary>
    /// The default predicate returns true, so an entry without its own condition always qualifies.
    /// </summary>
    public Func<bool> ShowCondition { get; set; } = () => true;

    /// <summary>
    /// The provider sorts ascending, so lower numbers win.
    /// </summary>
    public int Priority { get; set; }

    public string PrimaryActionTitle { get; set; } = string.Empty;
    public Action? PrimaryAction { get; set; }
    
    public string SecondaryActionTitle { get; set; } = string.Empty;
    public Action? SecondaryAction { get; set; }

    public override string ToString()
    {
        return $"SimpleMotivation: {Title} | priority: {Priority}";
    }
}
