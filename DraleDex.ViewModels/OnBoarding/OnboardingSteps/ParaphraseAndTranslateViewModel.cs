/*
 * Supplies the second onboarding step: localized header, text and button titles, image paths from
 * AssetsHelper and the step-2 pagination image. PrimaryAction is not implemented, so the interface
 * default null applies and Next only routes onward. The generated SecondaryActionVisible property
 * starts true and raises change notifications when set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.Common.Helpers;
using DraleDex.LanguageResource;

namespace DraleDex.ViewModels.OnBoarding.OnboardingSteps;

public partial class ParaphraseAndTranslateViewModel : ObservableObject, IOnboardingStep
{
    public OnboardingStepId StepId => OnboardingStepId.ParaphraseAndTranslateStep;

    public string OnboardingImage => AssetsHelper.OnboardingParaphraseTranslateImage;

    public string OnboardingHeaderImage => AssetsHelper.OnboardingApplicationsImage;

    public string OnboardingHeader => LocalizationProvider.GetLocalizedString("ParaphraseAndTranslateHeader");

    public string OnboardingText => LocalizationProvider.GetLocalizedString("ParaphraseAndTranslateText");

    public string PrimaryActionTitle => LocalizationProvider.GetLocalizedString("Next");

    public string PrimaryActionAutomationId => "Next";

    public string OnboardingPagination => AssetsHelper.OnboardingPaginationStep2;

    public string SecondaryActionTitle => LocalizationProvider.GetLocalizedString("Skip");

    [ObservableProperty]
    private bool _secondaryActionVisible = true;

    public ParaphraseAndTranslateViewModel()
    {
    }
}
