/*
 * Keeps a list of browser extension rows in step with product states and starts extension
 * installs. When a product state manager is supplied, the constructor subscribes to state-change
 * events, fills the list from the current states, and then refreshes installation states on a
 * background task. Every state, whether read in bulk or received as an event, goes through
 * ApplyProductState, which creates a row the first time it sees a product and then updates its
 * flags. InstallExtensionAsync picks the Chrome or Edge handler, which records UTM data and
 * analytics and then either starts a bundled install and opens the enable page after a short busy
 * period, or opens the web store. Dispose removes the subscription, and only if the constructor
 * added one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.ViewModels.Common.Models;
using DraleDex.AppSettings;
using DraleDex.LanguageResource;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Models.InterProductCommunication;
using Galvavio.ProductStateManager;
using DraleDex.Common.Helpers;
using NLog;
using Galvavio.Extensions;

namespace DraleDex.ViewModels.Common.ViewModels;

public partial class BrowserExtensionItemsViewModel : ObservableObject, IDisposable
{
    private readonly IAnalytics _analytics;
    private readonly IProductStateManager _productStateManager;
    private readonly IExtensionManager _extensionManager;
    private readonly IBrandSpecificConstants _brandSpecificConstants;
    private readonly IAppSettings _appSettings;
    private readonly PrepareUtmData _prepareUtmData;
    private readonly IEventAggregator _eventAggregator;

    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Rows are appended the first time a state for their product type is applied and are never
    /// removed here.
    /// </summary>
    [ObservableProperty]
    private List<BrowserExtensionViewItem> _browserExtensions = new();

    public string ChromeIcon => AssetsHelper.ChromeIcon;
    public string EdgeIcon => AssetsHelper.EdgeIcon;
    public string OpenIcon => AssetsHelper.IconOpen;

    /// <summary>
    /// True when at least one row has an installed browser but no connected extension; rows whose
    /// browser is unavailable never count. It raises no notification of its own, so the methods
    /// that apply states raise it by hand.
    /// </summary>
    public bool HasDisconnectedExtensions =>
        BrowserExtensions?.Any(x => !x.ExtensionConnected && x.BrowserInstalled) ?? false;

    public BrowserExtensionItemsViewModel(
        IAnalytics analytics,
        IExtensionManager extensionManager,
        IBrandSpecificConstants brandSpecificConstants,
        PrepareUtmData prepareUtmData,
        IEventAggregator eventAggregator,
        IAppSettings appSettings,
        IProductStateManager? productStateManager = null)
    {
        // The manager parameter is optional. The null-forgiving operator only silences the
        // warning, so the field can still be null, which is why later members check it before use.
        _analytics = analytics;
        _productStateManager = productStateManager!;
        _extensionManager = extensionManager;
        _brandSpecificConstants = brandSpecificConstants;
        _prepareUtmData = prepareUtmData;
        _eventAggregator = eventAggregator;
        _appSettings = appSettings;

        if (_productStateManager != null)
        {
            // Subscribing before the first read means a state change that happens between the read
            // and the subscription is still received.
            _eventAggregator.Subscribe<ProductStateChangedEvent>(OnProductStateChanged);
            Logger.Debug("BrowserExtensionItemsViewModel subscribed to ProductStateChangedEvent");

            RefreshBrowserExtensionsStates();

            // The constructor does not wait for this task, and nothing observes the discarded
            // task, so exceptions are caught and logged here.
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

    /// <summary>
    /// Applies every state the manager currently holds, then raises HasDisconnectedExtensions once
    /// rather than once per product.
    /// </summary>
    public void RefreshBrowserExtensionsStates()
    {
        if (_productStateManager == null) return;

        var allStates = _productStateManager.GetAllProductStates();

        foreach (var productState in allStates)
        {
            ApplyProductState(productState.Key, productState.Value);
        }

        OnPropertyChanged(nameof(HasDisconnectedExtensions));
    }

    private void ApplyProductState(ProductType productType, ProductStateInfo productState)
    {
        // WordPlugin and MicrosoftStore states are skipped; any other product type gets a row.
        if (productType is ProductType.WordPlugin or ProductType.MicrosoftStore) return;

        var extension = BrowserExtensions
            .FirstOrDefault(x => x.ProductType == productType);

        if (extension == null)
        {
            var (displayName, iconPath) = ProductTypeToDisplay(productType);
            extension = new BrowserExtensionViewItem
            {
                ProductType = productType,
                DisplayName = displayName,
                IconPath = iconPath,
                IsProcessing = false
            };
            BrowserExtensions.Add(extension);
        }

        // ExtensionEnabled is always set to true. Example: with InstallationState Installed,
        // InstallExtension becomes false, so the handlers take the web-store path. With a state
        // that is neither Unavailable nor Installed and a connection that is not Connecting,
        // InstallExtension is true and the bundled install runs.
        extension.BrowserInstalled = productState.InstallationState != ProductInstallationState.Unavailable;
        extension.ExtensionConnected = productState.ConnectionState == ProductConnectionState.Connected;
        extension.ExtensionEnabled = true;

        extension.InstallExtension = productState.ConnectionState != ProductConnectionState.Connecting &&
                                     productState.InstallationState != ProductInstallationState.Unavailable &&
                                     productState.InstallationState != ProductInstallationState.Installed;
    }

    /// <summary>
    /// Does nothing if sender is not a row or if the product type is neither Chrome nor Edge.
    /// </summary>
    public async Task InstallExtensionAsync(object sender, string utmContent)
    {
        if (sender is not BrowserExtensionViewItem extension) return;

        switch (extension.ProductType)
        {
            case ProductType.ChromeExtension:
                await HandleChromeExtensionInstallationAsync(extension, utmContent);
                break;

            case ProductType.EdgeExtension:
                await HandleEdgeExtensionInstallationAsync(extension, utmContent);
                break;
        }
    }

    private void OnProductStateChanged(ProductStateChangedEvent e)
    {
        UpdateBrowserExtensionState(e.ProductType, e.StateInfo);
    }

    private void UpdateBrowserExtensionState(ProductType productType, ProductStateInfo productState)
    {
        ApplyProductState(productType, productState);
        OnPropertyChanged(nameof(HasDisconnectedExtensions));
    }

    /// <summary>
    /// Maps the UTM content to an analytics event name. Example: "settings_cta" becomes
    /// "settings_window_interaction", and any unlisted value becomes "unknown".
    /// </summary>
    private static string GetEventNameForUtmContent(string utmContent)
    {
        return utmContent switch
        {
            "host_app_cta" => "app_interaction",
            "settings_cta" => "settings_window_interaction",
            "onboarding_cta" => "onboarding_interaction",
            _ => "unknown"
        };
    }

    /// <summary>
    /// When InstallExtension is true, records auto-install UTM data, tracks the click, asks the
    /// extension manager to install, and opens Chrome's enable page in Chrome after the busy
    /// period. Otherwise it opens the web store at once, with utmContent appended to the URL.
    /// Example: utmContent "settings_cta" opens ChromeWebExtensionUrl followed by "settings_cta".
    /// </summary>
    private async Task HandleChromeExtensionInstallationAsync(BrowserExtensionViewItem extension, string utmContent)
    {
        if (extension.InstallExtension)
        {
            _prepareUtmData.Invoke(extension.ProductType, "bundled_extension_auto_install", utmContent);
            _analytics.TrackAction(GetEventNameForUtmContent(utmContent), "installed-extensions", "clicked-install", "user", "chrome", null);
            _extensionManager.InstallChromeExtension();

            await RunWithProcessingIndicatorAsync(extension, () =>
                BrowserHelper.OpenUrlInBrowser(_brandSpecificConstants.EnableChromeExtensionPageUrl, BrowserName.Chrome));
        }
        else
        {
            _prepareUtmData.Invoke(extension.ProductType, "bundled_extension_web_store", utmContent);
            _analytics.TrackAction(GetEventNameForUtmContent(utmContent), "opened-webstore", "clicked-install", "user", "chrome", null);
            BrowserHelper.OpenUrlInBrowser(_brandSpecificConstants.ChromeWebExtensionUrl + utmContent, BrowserName.Chrome);
        }
    }

    /// <summary>
    /// Follows the same steps as the Chrome handler, but opens URLs through CommonMethods.OpenUrl
    /// without naming a browser.
    /// </summary>
    private async Task HandleEdgeExtensionInstallationAsync(BrowserExtensionViewItem extension, string utmContent)
    {
        if (extension.InstallExtension)
        {
            _prepareUtmData.Invoke(extension.ProductType, "bundled_extension_auto_install", utmContent);
            _analytics.TrackAction(GetEventNameForUtmContent(utmContent), "installed-extensions", "clicked-install", "user", "edge", null);
            _extensionManager.InstallEdgeExtension();

            await RunWithProcessingIndicatorAsync(extension, () =>
                CommonMethods.OpenUrl(_brandSpecificConstants.EnableEdgeExtensionPageUrl));
        }
        else
        {
            _prepareUtmData.Invoke(extension.ProductType, "bundled_extension_web_store", utmContent);
            _analytics.TrackAction(GetEventNameForUtmContent(utmContent), "opened-webstore", "clicked-install", "user", "edge", null);
            CommonMethods.OpenUrl(_brandSpecificConstants.EdgeWebExtensionUrl + utmContent);
        }
    }

    /// <summary>
    /// Shows the row as busy for three seconds before running openUrl. Because the finally block
    /// clears IsProcessing first and then opens the URL, the flag cannot stay set and the page
    /// still opens even if the wait ends abnormally.
    /// </summary>
    private async Task RunWithProcessingIndicatorAsync(BrowserExtensionViewItem extension, Action openUrl)
    {
        extension.IsProcessing = true;
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(3));
        }
        finally
        {
            extension.IsProcessing = false;
            openUrl();
        }
    }

    /// <summary>
    /// Product types other than Chrome and Edge fall back to the enum name as display name and an
    /// empty icon path.
    /// </summary>
    private (string displayName, string iconPath) ProductTypeToDisplay(ProductType type)
    {
        string displayName = string.Empty;
        string iconPath = string.Empty;

        switch (type)
        {
        case ProductType.ChromeExtension:
            displayName = "Chrome";
            iconPath = AssetsHelper.ChromeIcon;
            break;
        case ProductType.EdgeExtension:
            displayName = "Edge";
            iconPath = AssetsHelper.EdgeIcon;
            break;
        default:
            displayName = type.ToString();
            break;
        }

        return (displayName, iconPath);
    }

    /// <summary>
    /// Unsubscribes only when a manager was supplied, which is the same condition under which the
    /// constructor subscribed.
    /// </summary>
    public void Dispose()
    {
        if (_productStateManager != null)
        {
            _eventAggregator.Unsubscribe<ProductStateChangedEvent>(OnProductStateChanged);
            Logger.Debug("BrowserExtensionItemsViewModel unsubscribed from ProductStateChangedEvent");
        }
    }
}
