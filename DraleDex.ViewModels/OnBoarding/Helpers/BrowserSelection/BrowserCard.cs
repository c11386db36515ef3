/*
 * Holds the display data for one browser choice in onboarding; AutomationId is "BrowserCard_"
 * followed by the enum member's name.
 */
namespace DraleDex.ViewModels.OnBoarding.Helpers.BrowserSelection;

public class BrowserCard
{
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public BrowserOption Option { get; set; }
    public string? IconPath { get; set; }
    public bool IsRecommended { get; set; }

    public string AutomationId => $"BrowserCard_{Option}";
}
