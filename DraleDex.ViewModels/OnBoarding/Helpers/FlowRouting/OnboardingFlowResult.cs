/*
 * Closed set of onboarding step outcomes: go to another step, finish, or finish after running
 * supplied actions that open a URL or install and enable an extension.
 */
using DraleDex.ViewModels.OnBoarding.OnboardingSteps;

namespace DraleDex.ViewModels.OnBoarding.Helpers.FlowRouting;

public abstract record OnboardingFlowResult
{
    public sealed record Continue(OnboardingStepId NextStep) : OnboardingFlowResult;

    public sealed record Finish : OnboardingFlowResult;

    public sealed record OpenUrlAndFinish(Action OpenUrlAction) : OnboardingFlowResult;

    public sealed record InstallAndEnableExtensionAndFinish(
        Action Work,
        Action OpenUrlAction
    ) : OnboardingFlowResult;
}
