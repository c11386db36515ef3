using DraleDex.ViewModels.OnBoarding.OnboardingSteps;

namespace DraleDex.ViewModels.OnBoarding.Helpers.FlowRouting;

/// <summary>
/// Routes onboarding flow between steps based on user interactions
/// </summary>
public interface IFlowRouter
{
    OnboardingFlowResult NextStep(OnboardingStepId currentStepId, IOnboardingStep step);
}
