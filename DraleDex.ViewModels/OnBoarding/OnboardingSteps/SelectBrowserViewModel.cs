/*
 * View model for the browser-choice step. It builds a recommended Chrome card and an Edge card, in
 * that order, and preselects the first, so SelectedOption starts as Chrome. FlowRouter reads
 * SelectedBrowser.Option when leaving this step, to choose between the Edge and Chrome install
 * paths. The primary action only changes whether Skip is shown, based on IsProcessing.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.Common.Helpers;
using DraleDex.LanguageResource;
using DraleDex.ViewModels.OnBoarding.Helpers.StepsBehavior;
using DraleDex.ViewModels.OnBoarding.Helpers.BrowserSelection;

namespace DraleDex.ViewModels.OnBoarding.OnboardingSteps;

public partial class SelectBrowserViewModel : ObservableObject, IOnboardingStep, IProcessingStep
{
    public OnboardingStepId StepId => OnboardingStepId.SelectBrowserStep;

    public string OnboardingImage => AssetsHelper.OnboardingEnableExtensionImage;
    public string ChromeIcon => AssetsHelper.ChromeIcon;
    public string EdgeIcon => AssetsHelper.EdgeIcon;
    public string SpinnerIcon => AssetsHelper.SpinnerIcon;
    public string OnboardingHeaderImage => AssetsHelper.OnboardingApplicationsImage;
    public string OnboardingHeader => LocalizationProvider.GetLocalizedString("EnableProductInYourBrowser").InsertBrandName();
    public string PrimaryActionTitle => LocalizationProvider.GetLocalizedString("Finishsetup");
    public string PrimaryActionAutomationId => "Finish Setup";
    public string SecondaryActionTitle => LocalizationProvider.GetLocalizedString("Skip");
    [ObservableProperty] private bool _secondaryActionVisible = true;
    public string OnboardingPagination => AssetsHelper.OnboardingPaginationStep3;
    public Action PrimaryAction => ExecutePrimaryAction;

    public ObservableCollection<BrowserCard> Browsers { get; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedOption))]
    private BrowserCard? selectedBrowser;

    public BrowserOption? SelectedOption => SelectedBrowser?.Option;

    public SelectBrowserViewModel()
    {
        // The Chrome card's title and description get the brand name inserted, while the Edge card
        // uses its localized texts as they are.
        Browsers.Add(new BrowserCard
        {
            Option = BrowserOption.Chrome,
            Title = LocalizationProvider.GetLocalizedString("EnableForChromeCardTitle").InsertBrandName(),
            Description = LocalizationProvider.GetLocalizedString("BrowserCardText").InsertBrandName(),
            IconPath = ChromeIcon,
            IsRecommended = true
        });
        Browsers.Add(new BrowserCard
        {
            Option = BrowserOption.Edge,
            Title = LocalizationProvider.GetLocalizedString("EnableForEdgeCardTitle"),
            Description = LocalizationProvider.GetLocalizedString("EnableForEdgeCardText"),
            IconPath = EdgeIcon,
            IsRecommended = false
        });
        // With both cards added above, this selects the Chrome card. An empty list would give
        // null.
        SelectedBrowser = Browsers.Count > 0 ? Browsers.FirstOrDefault() : null;
    }

    [ObservableProperty] public bool _isProcessing;

    /// <summary>
    /// Skip is hidden while IsProcessing is true and shown again otherwise. The method reads
    /// IsProcessing but never changes it.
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
