namespace DraleDex.ViewModels.OnBoarding.OnboardingSteps;

/// <summary>
/// Enum of onboarding step IDs for type-safe flow routing
/// </summary>
public enum OnboardingStepId
{
    InitialStep,
    SeeGrammarSuggestionsStep,
    ParaphraseAndTranslateStep,
    UseProductInEdgeStep,
    SelectBrowserStep,
    UseInEdgeStep,
    UseInChromeStep
}
