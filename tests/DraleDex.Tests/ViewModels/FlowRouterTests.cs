using DraleDex.Tests.Doubles;
using DraleDex.Common.Models.InterProductCommunication;
using DraleDex.ViewModels.OnBoarding.Helpers.FlowRouting;
using DraleDex.ViewModels.OnBoarding.OnboardingSteps;
using Galvavio.ProductStateManager;

namespace DraleDex.Tests.ViewModels;

public class FlowRouterTests
{
    private sealed class FixedProductStates : IProductStateManager
    {
        public Dictionary<ProductType, ProductStateInfo> States { get; } = [];

        public void Set(ProductType type, ProductInstallationState installation,
            ProductConnectionState connection = ProductConnectionState.Disconnected) =>
            States[type] = new ProductStateInfo { ProductType = type, InstallationState = installation, ConnectionState = connection };

        public ProductStateInfo GetProductState(ProductType productType) => States.GetValueOrDefault(productType);
        public IReadOnlyDictionary<ProductType, ProductStateInfo> GetAllProductStates() => States;
        public bool IsProductConnected(ProductType productType) => States.GetValueOrDefault(productType)?.ConnectionState == ProductConnectionState.Connected;
        public bool IsProductInstalled(ProductType productType) => States.GetValueOrDefault(productType)?.InstallationState == ProductInstallationState.Installed;
        public Task RefreshInstallationStatesAsync() => Task.CompletedTask;
        public Task SetCheckingStateAsync(ProductType productType, bool enabled) => Task.CompletedTask;
        public void Dispose() { }
    }

    private static OnboardingFlowResult After(OnboardingStepId step, ProductInstallationState chrome, ProductInstallationState edge,
        ProductConnectionState chromeConnection = ProductConnectionState.Disconnected)
    {
        var states = new FixedProductStates();
        states.Set(ProductType.ChromeExtension, chrome, chromeConnection);
        states.Set(ProductType.EdgeExtension, edge);
        var router = new FlowRouter(new NoAnalytics(), states, null, null, null, (_, _, _) => { });
        if (step != OnboardingStepId.ParaphraseAndTranslateStep)
            router.NextStep(OnboardingStepId.ParaphraseAndTranslateStep, null);
        return router.NextStep(step, null);
    }

    [Fact]
    public void AfterTheFeatureSteps_TheBrowserStepFollowsTheExtensionStates()
    {
        const OnboardingStepId features = OnboardingStepId.ParaphraseAndTranslateStep;
        Assert.IsType<OnboardingFlowResult.Finish>(After(features, ProductInstallationState.Installed, ProductInstallationState.Installed));
        Assert.Equal(new OnboardingFlowResult.Continue(OnboardingStepId.SelectBrowserStep),
            After(features, ProductInstallationState.NotInstalled, ProductInstallationState.NotInstalled));
        Assert.Equal(new OnboardingFlowResult.Continue(OnboardingStepId.UseInEdgeStep),
            After(features, ProductInstallationState.Unavailable, ProductInstallationState.NotInstalled));
        Assert.Equal(new OnboardingFlowResult.Continue(OnboardingStepId.UseInEdgeStep),
            After(features, ProductInstallationState.Installed, ProductInstallationState.Disabled));
        Assert.Equal(new OnboardingFlowResult.Continue(OnboardingStepId.UseInChromeStep),
            After(features, ProductInstallationState.NotInstalled, ProductInstallationState.Installed));
    }

    [Fact]
    public void UseInChrome_OpensTheStoreOrInstallsOrFinishesWhenConnected()
    {
        const OnboardingStepId chrome = OnboardingStepId.UseInChromeStep;
        Assert.IsType<OnboardingFlowResult.OpenUrlAndFinish>(
            After(chrome, ProductInstallationState.NotInstalled, ProductInstallationState.Installed));
        Assert.IsType<OnboardingFlowResult.InstallAndEnableExtensionAndFinish>(
            After(chrome, ProductInstallationState.Disabled, ProductInstallationState.Installed));
        Assert.IsType<OnboardingFlowResult.Finish>(
            After(chrome, ProductInstallationState.Installed, ProductInstallationState.Installed, ProductConnectionState.Connected));
    }
}
