/*
 * Describes the loading step shown first: an animation and localized text, with no action titles,
 * so its buttons use the empty interface defaults.
 */
using DraleDex.Common.Helpers;
using DraleDex.LanguageResource;

namespace DraleDex.ViewModels.OnBoarding.OnboardingSteps;

public class OnboardingInitialViewModel : IOnboardingStep
{
    public OnboardingStepId StepId => OnboardingStepId.InitialStep;
    public string OnboardingAnimation => AssetsHelper.OnboardingLoadingAnimation;
    public string OnboardingText => LocalizationProvider.GetLocalizedString("PreparingYourTexts");

    public OnboardingInitialViewModel()
    {
    }
}
