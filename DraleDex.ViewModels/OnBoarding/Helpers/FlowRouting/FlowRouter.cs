/*
 * Decides which onboarding step comes after the current one, from the current step id and the
 * installation and connection states of the Chrome and Edge extensions. The constructor starts a
 * background refresh of installation states. NextStep takes a snapshot of both states only when
 * leaving the paraphrase step, and the later browser steps reuse that snapshot. For a browser
 * step, InstallExtensionOrFinish finishes if the extension is already connected; otherwise
 * InstallExtension prepares UTM data, records an analytics action and returns a result that
 * carries the open-store, install and enable actions, which are not run here.
 */
using DraleDex.AppSettings;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models.InterProductCommunication;
using DraleDex.LanguageResource;
using Newtonsoft.Json;
using Galvavio.Extensions;
using Galvavio.ProductStateManager;
using NLog;
using System.Threading.Tasks;
using DraleDex.ViewModels.OnBoarding.OnboardingSteps;
using DraleDex.ViewModels.OnBoarding.Helpers.BrowserSelection;

namespace DraleDex.ViewModels.OnBoarding.Helpers.FlowRouting;

public partial class FlowRouter : IFlowRouter
{
    private readonly IAnalytics _analytics;
    private readonly IProductStateManager? _productStateManager;
    private readonly IExtensionManager? _extensionManager;
    private readonly IBrandSpecificConstants _brandSpecificConstants;
    private readonly IAppSettings _appSettings;
    private readonly PrepareUtmData _prepareUtmData;
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Snapshots written only by RefreshExtensionStates. Until then they are null, so every state
    /// comparison against them is false and InstallExtensionOrFinish goes straight to the install
    /// path.
    /// </summary>
    private ProductStateInfo? _chromeExtensionState;
    private ProductStateInfo? _edgeExtensionState;

    public FlowRouter(
        IAnalytics analytics,
        IProductStateManager? productStateManager,
        IExtensionManager? extensionManager,
        IBrandSpecificConstants brandSpecificConstants,
        IAppSettings appSettings,
        PrepareUtmData prepareUtmData)
    {
        _analytics = analytics;
        _productStateManager = productStateManager;
        _extensionManager = extensionManager;
        _brandSpecificConstants = brandSpecificConstants;
        _appSettings = appSettings;
        _prepareUtmData = prepareUtmData;

        // Refresh extension installation states asynchronously
        if (_productStateManager != null)
        {
            // The refresh is fire-and-forget, so the constructor does not wait for it. The catch
            // logs failures, so they do not surface as an unobserved task exception.
            _ = Task.Run(async () =>
            {
                try
                {
                    await _productStateManager.RefreshInstallationStatesAsync();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to refresh installation states during initialization");
                }
            });
        }
    }

    public OnboardingFlowResult NextStep(OnboardingStepId current, IOnboardingStep step)
    {
        switch (current)
        {
            case OnboardingStepId.InitialStep:
                return new OnboardingFlowResult.Continue(OnboardingStepId.SeeGrammarSuggestionsStep);

            case OnboardingStepId.SeeGrammarSuggestionsStep:
                return new OnboardingFlowResult.Continue(OnboardingStepId.ParaphraseAndTranslateStep);

            // Example: Chrome Installed and Edge NotInstalled gives UseInEdgeStep. Neither
            // installed with Chrome Unavailable also gives UseInEdgeStep. Edge Installed with
            // Chrome Unavailable finishes.
            case OnboardingStepId.ParaphraseAndTranslateStep:
                {
                    // A fresh snapshot is taken here, and the SelectBrowser, UseInEdge and
                    // UseInChrome cases below read it.
                    RefreshExtensionStates();
                    var chromeInstalled = _chromeExtensionState?.InstallationState == ProductInstallationState.Installed;
                    var edgeInstalled = _edgeExtensionState?.InstallationState == ProductInstallationState.Installed;
                    // This is true only for the Unavailable state. A missing state manager leaves
                    // the snapshot null, which makes this false, and both installed flags are
                    // false too.
                    var chromeNotConnected = _chromeExtensionState?.InstallationState == ProductInstallationState.Unavailable;
                    if (chromeInstalled && edgeInstalled)
                    {
                        return new OnboardingFlowResult.Finish();
                    }

                    if (!chromeInstalled && !edgeInstalled)
                    {
                        if (chromeNotConnected)
                        {
                            return new OnboardingFlowResult.Continue(OnboardingStepId.UseInEdgeStep);
                        }

                        return new OnboardingFlowResult.Continue(OnboardingStepId.SelectBrowserStep);
                    }

                    if (chromeInstalled && !edgeInstalled)
                    {
                        return new OnboardingFlowResult.Continue(OnboardingStepId.UseInEdgeStep);
                    }

                    if (!chromeInstalled && edgeInstalled)
                    {
                        if (chromeNotConnected)
                        {
                            return new OnboardingFlowResult.Finish();
                        }

                        return new OnboardingFlowResult.Continue(OnboardingStepId.UseInChromeStep);
                    }

                    return new OnboardingFlowResult.Finish();
                }

            case OnboardingStepId.SelectBrowserStep:
                // If the step is not a SelectBrowserViewModel, onboarding ends rather than
                // looping.
                var selectBrowserStep = step as SelectBrowserViewModel;
                if (selectBrowserStep == null)
                {
                    return new OnboardingFlowResult.Finish();
                }
                // With no selected card, or an option other than Edge or Chrome, the router
                // returns the same step, so the user stays on the browser choice.
                return selectBrowserStep?.SelectedBrowser?.Option switch
                {
                    BrowserOption.Edge => InstallExtensionOrFinish(_edgeExtensionState, InstallEdgeExtension),
                    BrowserOption.Chrome => InstallExtensionOrFinish(_chromeExtensionState, InstallChromeExtension),
                    _ => new OnboardingFlowResult.Continue(OnboardingStepId.SelectBrowserStep)
                };

            case OnboardingStepId.UseInEdgeStep:
                return InstallExtensionOrFinish(_edgeExtensionState, InstallEdgeExtension);

            case OnboardingStepId.UseInChromeStep:
                return InstallExtensionOrFinish(_chromeExtensionState, InstallChromeExtension);

            default:
                return new OnboardingFlowResult.Finish();
        }
    }

    /// <summary>
    /// The connected check uses the snapshot from the paraphrase step. Any other connection state,
    /// including a null snapshot, runs the supplied install function.
    /// </summary>
    private OnboardingFlowResult InstallExtensionOrFinish(ProductStateInfo? productStateInfo, Func<OnboardingFlowResult> installExtension)
    {
        // If extension is already connected, finish onboarding
        if (productStateInfo?.ConnectionState ==  ProductConnectionState.Connected )
        {
            return new OnboardingFlowResult.Finish();
        }
        return installExtension.Invoke();
    }

    private OnboardingFlowResult InstallExtension(ProductStateInfo? productStateInfo,
            Action installAction, Action openStoreAction, Action openConfirmationAction)
    {
        // Unavailable or NotInstalled selects the web-store path. Any other state, including a
        // null snapshot, selects auto-install. Example: NotInstalled gives source
        // "bundled_extension_web_store", action "opened-webstore" and an OpenUrlAndFinish result.
        var website = productStateInfo?.InstallationState switch
        {
            ProductInstallationState.Unavailable or ProductInstallationState.NotInstalled => true,
            _ => false
        };

        var utmSource = website ? "bundled_extension_web_store" : "bundled_extension_auto_install";

        // A null snapshot falls back to Unknown, so UTM data and analytics still get a product
        // type.
        var type = productStateInfo?.ProductType ?? ProductType.Unknown;

        // UTM data is prepared before the result is returned. This happens before any of the store
        // or install actions can run.
        _prepareUtmData(type, utmSource, "onboarding_cta");

        // activeBrowser is "chrome" only for ChromeExtension. Every other type, including Unknown,
        // is reported as "edge".
        _analytics.TrackAction("onboarding_interaction", website ? "opened-webstore" : "installed-extensions",
            "clicked-setup", "user", "", new()
            {
                ["activeBrowser"] = type == ProductType.ChromeExtension ? "chrome" : "edge"
            }
        );

        // The web-store path carries only the store action. The auto-install path carries the
        // install action followed by the enable-page action.
        return website
            ? new OnboardingFlowResult.OpenUrlAndFinish(openStoreAction)
            : new OnboardingFlowResult.InstallAndEnableExtensionAndFinish(installAction, openConfirmationAction);
    }

    /// <summary>
    /// If no extension manager was given, the install action does nothing, but the enable page
    /// still opens.
    /// </summary>
    private OnboardingFlowResult InstallEdgeExtension() =>
        InstallExtension(_edgeExtensionState, () => _extensionManager?.InstallEdgeExtension(), OpenEdgeWebStore, EnableEdgeExtension);

    private OnboardingFlowResult InstallChromeExtension() =>
        InstallExtension(_chromeExtensionState, () => _extensionManager?.InstallChromeExtension(), OpenChromeWebStore, EnableChromeExtension);

    private void RefreshExtensionStates()
    {
        // With a null state manager, both snapshots become null.
        _chromeExtensionState = _productStateManager?.GetProductState(ProductType.ChromeExtension);
        _edgeExtensionState = _productStateManager?.GetProductState(ProductType.EdgeExtension);
    }

    private void OpenEdgeWebStore()
    {
        // The same "onboarding_cta" value that InstallExtension passes to _prepareUtmData is
        // appended to the store URL.
        CommonMethods.OpenUrl(_brandSpecificConstants.EdgeWebExtensionUrl + "onboarding_cta");
    }

    private void EnableEdgeExtension()
    {
        CommonMethods.OpenUrl(_brandSpecificConstants.EnableEdgeExtensionPageUrl);
    }

    private void OpenChromeWebStore()
    {
        // The Chrome pages are opened explicitly in Chrome through BrowserHelper, while the Edge
        // pages go through CommonMethods.OpenUrl.
        BrowserHelper.OpenUrlInBrowser(_brandSpecificConstants.ChromeWebExtensionUrl + "onboarding_cta", BrowserName.Chrome);
    }

    private void EnableChromeExtension()
    {
        BrowserHelper.OpenUrlInBrowser(_brandSpecificConstants.EnableChromeExtensionPageUrl, BrowserName.Chrome);
    }
}
