/*
 * View model for the step offering the Edge extension. It mirrors the Chrome step but uses Edge
 * images and texts. When the flow leaves UseInEdgeStep, FlowRouter either finishes, because the
 * Edge extension is connected, or returns the Edge install result with the store, install and
 * enable-page actions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.Common.Helpers;
using DraleDex.LanguageResource;
using DraleDex.ViewModels.OnBoarding.Helpers.StepsBehavior;

namespace DraleDex.ViewModels.OnBoarding.OnboardingSteps;

public partial class UseProductInEdgeViewModel : ObservableObject, IOnboardingStep, IProcessingStep
{
    public OnboardingStepId StepId => OnboardingStepId.UseInEdgeStep;

    public string OnboardingImage => AssetsHelper.OnboardingEnableExtensionImage;
    public string SpinnerIcon => AssetsHelper.SpinnerIcon;
    public string InfoIcon => AssetsHelper.IconInfo;

    [ObservableProperty] private bool _isProcessing;

    [ObservableProperty] private bool _secondaryActionVisible = true;
    public string OnboardingHeaderImage => AssetsHelper.BrandAndEdgeIcon;
    public string OnboardingHeader => LocalizationProvider.GetLocalizedString("UseProductInEdge").InsertBrandName();
    public string OnboardingText => LocalizationProvider.GetLocalizedString("BrowserCardText").InsertBrandName();
    public string PrimaryActionTitle => LocalizationProvider.GetLocalizedString("Finishsetup");
    public string SecondaryActionTitle => LocalizationProvider.GetLocalizedString("Skip");
    public string OnboardingPagination => AssetsHelper.OnboardingPaginationStep3;
    public Action PrimaryAction => ExecutePrimaryAction;

    /// <summary>
    /// Skip is hidden while IsProcessing is true and shown otherwise. IsProcessing itself is not
    /// changed here.
    /// </summary>
    private void ExecutePrimaryAction()
    {
        if (IsProcessing)
        {
            SecondaryActionVisible = false;
            return;
        }
        SecondaryActionVisible = true;
    }
}
