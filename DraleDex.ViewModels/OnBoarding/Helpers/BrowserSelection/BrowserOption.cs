/*
 * Lists the two browsers a user can choose between during onboarding.
 */
namespace DraleDex.ViewModels.OnBoarding.Helpers.BrowserSelection
{
    public enum BrowserOption
    {
        Chrome,
        Edge
    }
}
