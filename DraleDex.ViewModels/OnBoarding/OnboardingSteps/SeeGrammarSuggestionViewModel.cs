/*
 * Supplies the first onboarding step: localized header, text, Get Started and Skip titles, image
 * paths from AssetsHelper and the step-1 pagination image. With no PrimaryAction of its own, the
 * interface default null applies. The generated SecondaryActionVisible property starts true and
 * raises change notifications when set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.Common.Helpers;
using DraleDex.LanguageResource;

namespace DraleDex.ViewModels.OnBoarding.OnboardingSteps;

public partial class SeeGrammarSuggestionViewModel : ObservableObject, IOnboardingStep
{
    [ObservableProperty]
    private bool _secondaryActionVisible = true;

    public OnboardingStepId StepId => OnboardingStepId.SeeGrammarSuggestionsStep;

    public string OnboardingImage => AssetsHelper.OnboardingGrammarSuggestionImage;

    public string OnboardingHeaderImage => AssetsHelper.OnboardingApplicationsImage;

    public string OnboardingHeader => LocalizationProvider.GetLocalizedString("OnboardingGrammarSuggestionsHeader");

    public string OnboardingText => LocalizationProvider.GetLocalizedString("OnboardingGrammarSuggestionsText");

    public string PrimaryActionTitle => LocalizationProvider.GetLocalizedString("GetStarted");

    public string PrimaryActionAutomationId => "Get Started";

    public string OnboardingPagination => AssetsHelper.OnboardingPaginationStep1;

    public string SecondaryActionTitle => LocalizationProvider.GetLocalizedString("Skip");
}
