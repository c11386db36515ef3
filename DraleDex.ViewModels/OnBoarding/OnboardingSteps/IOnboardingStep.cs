using System;

namespace DraleDex.ViewModels.OnBoarding.OnboardingSteps;

public interface IOnboardingStep
{
    OnboardingStepId StepId { get; }
    string OnboardingImage => string.Empty;
    string OnboardingHeaderImage => string.Empty;
    string OnboardingHeader => string.Empty;
    string OnboardingText => string.Empty;   // Instructional text of the onboarding step
    string PrimaryActionTitle => string.Empty; // Button text of the primary action
    string PrimaryActionAutomationId => string.Empty; // Automation ID of the primary action button
    Action? PrimaryAction => null; // Action to execute when the primary button is clicked
    string SecondaryActionTitle => string.Empty; // Button text of the secondary action
    string OnboardingPagination => string.Empty; // Pagination image
}
