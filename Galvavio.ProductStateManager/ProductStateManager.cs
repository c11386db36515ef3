/*
 * Keeps one state record per product (installation, connection and checking state), seeded from
 * persisted installation states and then changed by event-aggregator messages and by
 * browser-extension detection. After construction, every state change goes through
 * UpdateProductState, which swaps the dictionary entry with a compare-and-retry loop, persists
 * installation changes to app settings, sends analytics and publishes a ProductStateChangedEvent.
 * Uninstall signals are not applied at once: they are parked as pending updates and consumed by
 * the next connection event that meets their condition. Detection for Chrome and Edge runs only
 * when RefreshInstallationStatesAsync is called, and Dispose detaches the three event handlers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using DraleDex.AppSettings;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Models;
using DraleDex.Common.Models.InterProductCommunication;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using NLog;
using Galvavio.Extensions;
using Galvavio.InterProductCommunication;
using Galvavio.InterProductCommunication.Messages;
using Galvavio.InterProductCommunication.Messages.Data.CommandParameters;

namespace Galvavio.ProductStateManager
{
    public class ProductStateManager : IProductStateManager, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Products seeded at construction and walked by RefreshInstallationStatesAsync; the
        /// refresh skips WordPlugin and MicrosoftStore, so only the two browser extensions are ever
        /// detected.
        /// </summary>
        private static readonly ProductType[] KnownProducts = new[]
        {
            ProductType.WordPlugin,
            ProductType.ChromeExtension,
            ProductType.EdgeExtension,
            ProductType.MicrosoftStore
        };

        private readonly IAppSettings _appSettings;
        private readonly IAnalytics _analytics;
        private readonly IEventAggregator _eventAggregator;
        private readonly IExtensionManager _extensionManager;
        private readonly IBrandSpecificConstants _brandConstants;
        private readonly ICommandSender _commandSender;

        /// <summary>
        /// Current record per product; entries are replaced whole with `with` copies and written
        /// back with TryUpdate against the value that was read, so concurrent writers retry instead
        /// of overwriting each other.
        /// </summary>
        private readonly ConcurrentDictionary<ProductType, ProductStateInfo> _productStates
            = new ConcurrentDictionary<ProductType, ProductStateInfo>();

        /// <summary>
        /// At most one parked update per product; a newer registration for the same product
        /// replaces the older one.
        /// </summary>
        private readonly ConcurrentDictionary<ProductType, PendingUpdate> _pendingUpdates
            = new ConcurrentDictionary<ProductType, PendingUpdate>();
        private bool _disposed;
        /// <summary>
        /// Set only in the constructor and read only by GetActionSource, so the analytics source
        /// label is fixed for the lifetime of the instance.
        /// </summary>
        private bool _webExtensionTriggered;

        // The registry lookup for an installed browser; tests replace it where there is no registry.
        internal Func<string, bool> IsAppInRegistery { get; init; } = CommonMethods.IsAppInRegistery;

        /// <summary>
        /// appSettings is read at once by InitializeKnownProducts, and analytics is used on the
        /// first state change, so both must be non-null even though only the other four arguments
        /// are checked here.
        /// </summary>
        public ProductStateManager(IAppSettings appSettings, IAnalytics analytics, IEventAggregator eventAggregator, IExtensionManager extensionManager, IBrandSpecificConstants brandConstants, ICommandSender commandSender)
        {
            _appSettings = appSettings;
            _analytics = analytics;
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            _extensionManager = extensionManager ?? throw new ArgumentNullException(nameof(extensionManager));
            _brandConstants = brandConstants ?? throw new ArgumentNullException(nameof(brandConstants));
            _commandSender = commandSender ?? throw new ArgumentNullException(nameof(commandSender));

            // Seeding comes before the subscriptions, so any connection event delivered from here
            // on updates an entry built from persisted state rather than a default one.
            InitializeKnownProducts();

            _eventAggregator.SubscribeWithCurrentState<ConnectedProductChangedEvent>(OnConnectionChanged);

            _eventAggregator.Subscribe<ClientUninstallingEvent>(OnClientUninstalling);
            _eventAggregator.Subscribe<ClientCheckingStateChangedEvent>(OnClientCheckingStateChanged);

            Logger.Debug("ProductStateManager initialized");

            // Any one of the three persisted flags marks a web-extension install as triggered;
            // this switches the analytics source from "app-first-launch" to "app-restart".
            if (_appSettings.GetProductInstallationTriggered(ProductType.ChromeExtension) ||
                _appSettings.GetProductInstallationTriggered(ProductType.EdgeExtension) ||
                _appSettings.GetWebExtensionsBundlingTriggered())
            {
                Logger.Debug("Web extension installation trigger detected from app settings");
                _webExtensionTriggered = true;
            }
        }

        /// <summary>
        /// Returns null for a product that was never seeded or added; every KnownProducts entry
        /// exists from construction onward.
        /// </summary>
        public ProductStateInfo GetProductState(ProductType productType)
        {
            return _productStates.TryGetValue(productType, out var state) ? state : null;
        }

        public IReadOnlyDictionary<ProductType, ProductStateInfo> GetAllProductStates()
        {
            // Returns a copy, so callers cannot change the live dictionary and later updates do
            // not alter the returned set; the record values themselves are the same instances.
            return new Dictionary<ProductType, ProductStateInfo>(_productStates);
        }

        public bool IsProductConnected(ProductType productType)
        {
            var state = GetProductState(productType);
            // A missing state yields null, which does not equal Connected, so unknown products
            // report false.
            return state?.ConnectionState == ProductConnectionState.Connected;
        }

        public bool IsProductInstalled(ProductType productType)
        {
            var state = GetProductState(productType);
            return state?.InstallationState == ProductInstallationState.Installed;
        }

        /// <summary>
        /// Detects Chrome and then Edge one after the other, and calls UpdateProductState only when
        /// the detected value differs, so an unchanged result persists, tracks and publishes
        /// nothing.
        /// </summary>
        public async Task RefreshInstallationStatesAsync()
        {
            Logger.Debug("Refreshing installation states");

            foreach (var productType in KnownProducts)
            {
                if (productType == ProductType.WordPlugin || productType == ProductType.MicrosoftStore)
                    continue;

                if (_productStates.TryGetValue(productType, out var currentState))
                {
                    // The current state is passed in so detection can keep a sticky state instead
                    // of downgrading it.
                    var newInstallationState = await DetectInstallationStateAsync(productType, currentState.InstallationState);

                    if (currentState.InstallationState != newInstallationState)
                    {
                        Logger.Debug($"{productType}: {currentState.InstallationState} -> {newInstallationState}");
                        UpdateProductState(productType, state => state with
                        {
                            InstallationState = newInstallationState,
                            LastStateChange = DateTime.UtcNow
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Sends a command only to a product that is Connected and has a non-empty InstanceId;
        /// otherwise it logs and returns. Local CheckingState is not written here; only
        /// OnClientCheckingStateChanged changes it.
        /// </summary>
        public async Task SetCheckingStateAsync(ProductType productType, bool enabled)
        {
            var state = GetProductState(productType);
            if (state == null || state.ConnectionState != ProductConnectionState.Connected || string.IsNullOrEmpty(state.InstanceId))
            {
                Logger.Error($"Cannot set checking state - {productType} not connected");
                return;
            }

            Logger.Debug($"Sending SetCheckingState command to {productType}: enabled={enabled}");

            var parameters = new SetCheckingStateParameters
            {
                Enabled = enabled
            };

            await _commandSender.SendCommandAsync(
                state.InstanceId,
                CommandType.SetCheckingState,
                parameters);
        }

        /// <summary>
        /// Connection always starts Disconnected with no InstanceId, and installation falls back to
        /// Unknown when nothing was persisted. The entries are written directly rather than through
        /// UpdateProductState, so startup persists nothing, sends no analytics and publishes no
        /// event.
        /// </summary>
        private void InitializeKnownProducts()
        {
            foreach (var productType in KnownProducts)
            {
                var persistedInstallationState = _appSettings.GetProductInstallationState(productType);
                var installationState = persistedInstallationState ?? ProductInstallationState.Unknown;

                _productStates[productType] = new ProductStateInfo
                {
                    ProductType = productType,
                    InstallationState = installationState,
                    ConnectionState = ProductConnectionState.Disconnected,
                    LastStateChange = DateTime.UtcNow
                };

                if (persistedInstallationState != null)
                {
                    Logger.Debug($"{productType}: Loaded persisted state {installationState}");
                }
            }
        }

        private void OnConnectionChanged(ConnectedProductChangedEvent connectionEvent)
        {
            // An event without a product cannot be routed to a state entry and is dropped.
            if (connectionEvent?.Product == null)
                return;

            Logger.Debug($"{connectionEvent.Product}: Connection={connectionEvent.State}");

            // A consumed pending update has already written the installation state and cleared
            // InstanceId, so this path returns early and skips installation derivation, which
            // would otherwise turn a NotInstalled back into Installed on a later connect. The
            // follow-up update changes only LastStateChange here, so it publishes no second event.
            if (TryApplyPendingUpdate(connectionEvent.Product, connectionEvent))
            {
                UpdateProductState(connectionEvent.Product, state => state with
                {
                    ConnectionState = connectionEvent.State,
                    LastStateChange = DateTime.UtcNow
                });
                return;
            }

            // Normal path: for example, Unknown plus a Connected event becomes Installed/Connected
            // with the event's InstanceId, while a Disconnected event leaves installation
            // unchanged and takes whatever InstanceId the event carries.
            UpdateProductState(connectionEvent.Product, state => state with
            {
                ConnectionState = connectionEvent.State,
                InstallationState = DeriveInstallationStateFromConnection(state.InstallationState, connectionEvent.State, connectionEvent.Product),
                InstanceId = connectionEvent.InstanceId,
                LastStateChange = DateTime.UtcNow
            });
        }

        /// <summary>
        /// The uninstall signal changes nothing by itself; it waits for the product's next
        /// Disconnected event. Example: Installed/Connected, then the signal, then a Disconnected
        /// event gives NotInstalled/Disconnected with InstanceId null. A Connected event arriving
        /// in between fails the condition, takes the normal path and leaves the pending update
        /// registered.
        /// </summary>
        private void OnClientUninstalling(ClientUninstallingEvent evt)
        {
            AddPendingUpdate(new PendingUpdate
            {
                Product = evt.Product,
                UpdateAction = (state, connectionEvent) => state with
                {
                    InstallationState = ProductInstallationState.NotInstalled,
                    ConnectionState = connectionEvent.State,
                    InstanceId = null,
                    LastStateChange = DateTime.UtcNow
                },
                ApplyCondition = connectionState => connectionState == ProductConnectionState.Disconnected,
                Reason = "client_uninstall_signal"
            });
        }

        /// <summary>
        /// Changes only CheckingState, so the publish in UpdateProductState fires only when the
        /// reported value actually differs.
        /// </summary>
        private void OnClientCheckingStateChanged(ClientCheckingStateChangedEvent evt)
        {
            Logger.Debug($"{evt.Product}: Checking state changed to {evt.CheckingState}");

            UpdateProductState(evt.Product, state => state with
            {
                CheckingState = evt.CheckingState,
                LastStateChange = DateTime.UtcNow
            });
        }

        private void AddPendingUpdate(PendingUpdate update)
        {
            // The indexer overwrites, so only the latest pending update per product survives.
            _pendingUpdates[update.Product] = update;
            Logger.Debug($"{update.Product}: Registered pending update (reason: {update.Reason})");
        }

        /// <summary>
        /// Returns true only when the pending update was consumed. It is removed before being
        /// applied so it runs once, and one whose condition fails stays registered for a later
        /// event.
        /// </summary>
        private bool TryApplyPendingUpdate(ProductType product, ConnectedProductChangedEvent connectionEvent)
        {
            if (!_pendingUpdates.TryGetValue(product, out var pending))
                return false;

            if (!pending.ApplyCondition(connectionEvent.State))
                return false;

            _pendingUpdates.TryRemove(product, out var _);

            Logger.Debug($"{product}: Applying pending update (reason: {pending.Reason}, age: {(DateTime.UtcNow - pending.CreatedAt).TotalSeconds:F1}s)");

            UpdateProductState(product, state => pending.UpdateAction(state, connectionEvent));

            return true;
        }

        /// <summary>
        /// Connecting or Connected promotes any non-Installed state, including Blacklisted,
        /// Disabled and NotInstalled, to Installed. Any other connection state keeps the current
        /// value, so a disconnect never downgrades installation.
        /// </summary>
        private static ProductInstallationState DeriveInstallationStateFromConnection(
            ProductInstallationState currentState,
            ProductConnectionState connectionState,
            ProductType productType)
        {
            if ((connectionState == ProductConnectionState.Connecting ||
                 connectionState == ProductConnectionState.Connected) &&
                currentState != ProductInstallationState.Installed)
            {
                Logger.Debug($"{productType}: {currentState} -> Installed (connection proves enabled and functional)");
                return ProductInstallationState.Installed;
            }

            return currentState;
        }

        /// <summary>
        /// updateFunc may run more than once when another writer changes the entry between the read
        /// and TryUpdate, so the functions passed in must have no side effects. TryUpdate compares
        /// with the default equality comparer, which for a record means value equality.
        /// </summary>
        private void UpdateProductState(ProductType productType, Func<ProductStateInfo, ProductStateInfo> updateFunc)
        {
            ProductStateInfo oldState = null;
            ProductStateInfo newState = null;

            bool success = false;
            while (!success)
            {
                if (_productStates.TryGetValue(productType, out var currentValue))
                {
                    oldState = currentValue;
                    newState = updateFunc(oldState);
                    success = _productStates.TryUpdate(productType, newState, oldState);
                }
                else
                {
                    // No entry exists, so a default Disconnected/Unknown record is built. If
                    // another thread adds the key first, TryAdd fails and the next pass takes the
                    // update branch.
                    oldState = new ProductStateInfo
                    {
                        ProductType = productType,
                        InstallationState = ProductInstallationState.Unknown,
                        ConnectionState = ProductConnectionState.Disconnected,
                        LastStateChange = DateTime.UtcNow
                    };
                    newState = updateFunc(oldState);
                    success = _productStates.TryAdd(productType, newState);
                }
            }

            // Side effects run only when one of the three tracked fields differs, so an update
            // that changes only LastStateChange stays silent. This block runs after the loop, so
            // two concurrent updates may report in either order.
            if (oldState.InstallationState != newState.InstallationState ||
                oldState.ConnectionState != newState.ConnectionState ||
                oldState.CheckingState != newState.CheckingState)
            {
                if (oldState.InstallationState != newState.InstallationState)
                {
                    // Persisted so InitializeKnownProducts restores this value on the next start.
                    _appSettings.SetProductInstallationState(productType, newState.InstallationState);
                    Logger.Debug($"{productType}: Installation state changed: {oldState.InstallationState} -> {newState.InstallationState}");

                    _analytics.TrackAction(
                        category: "status_tracker",
                        action: "changed_installation_status",
                        source: "system",
                        appState: "system",
                        product: productType == ProductType.ChromeExtension ? "chrome" : "edge",
                        data: new Dictionary<string, object>
                        {
                            { "status", newState.InstallationState.ToString() },
                            { "previousStatus", oldState.InstallationState.ToString() }
                        });
                }

                if (oldState.ConnectionState != newState.ConnectionState)
                {
                    Logger.Debug($"{productType}: Connection state changed: {oldState.ConnectionState} -> {newState.ConnectionState}");

                    _analytics.TrackAction(
                        category: "status_tracker",
                        action: "changed_connection_status",
                        source: "system",
                        appState: "system",
                        product: productType == ProductType.ChromeExtension ? "chrome" : "edge",
                        data: new Dictionary<string, object>
                        {
                            { "status", newState.ConnectionState.ToString() },
                            { "previousStatus", oldState.ConnectionState.ToString() }
                        });
                }

                if (oldState.CheckingState != newState.CheckingState)
                {
                    Logger.Debug($"{productType}: Checking state changed: {oldState.CheckingState} -> {newState.CheckingState}");

                    _analytics.TrackAction(
                        category: "status_tracker",
                        action: "changed_checking_status",
                        source: "system",
                        appState: "system",
                        product: productType == ProductType.ChromeExtension ? "chrome" : "edge",
                        data: new Dictionary<string, object>
                        {
                            { "status", newState.CheckingState.ToString() },
                            { "previousStatus", oldState.CheckingState.ToString() }
                        });
                }
                
                // One event per update covers every field that changed in it.
                PublishStateChangeEvent(productType, oldState, newState);
            }
        }

        private void PublishStateChangeEvent(ProductType productType, ProductStateInfo previousState, ProductStateInfo newState)
        {
            // Each Previous* field is set only for a field that changed and is null otherwise, so
            // subscribers can tell which parts moved. For example, Unknown/Disconnected to
            // Installed/Connected fills both installation and connection, while checking stays
            // null.
            var evt = new ProductStateChangedEvent
            {
                ProductType = productType,
                StateInfo = newState,
                PreviousInstallationState = previousState.InstallationState != newState.InstallationState
                    ? previousState.InstallationState
                    : null,
                PreviousConnectionState = previousState.ConnectionState != newState.ConnectionState
                    ? previousState.ConnectionState
                    : null,
                PreviousCheckingState = previousState.CheckingState != newState.CheckingState
                    ? previousState.CheckingState
                    : null,
                Timestamp = DateTime.UtcNow
            };

            Logger.Debug($"{productType}: Installation={newState.InstallationState}, Connection={newState.ConnectionState}, Checking={newState.CheckingState}");

            _eventAggregator.PublishAndRetain(evt);
        }

        /// <summary>
        /// When the current state is Blacklisted, Disabled or Installed, a detected Unavailable or
        /// NotInstalled is ignored and the current state is kept. Example: Installed while Chrome
        /// is absent from the registry stays Installed. A detected Unknown is not in that set, so
        /// Installed followed by a failed detection becomes Unknown.
        /// </summary>
        private async Task<ProductInstallationState> DetectInstallationStateAsync(ProductType productType, ProductInstallationState currentState)
        {
            // Other product types get Unknown without any detection;
            // RefreshInstallationStatesAsync never passes them.
            var detectedState = productType switch
            {
                ProductType.ChromeExtension => await DetectChromeExtensionStateAsync(),
                ProductType.EdgeExtension => await DetectEdgeExtensionStateAsync(),
                _ => ProductInstallationState.Unknown
            };

            if (currentState == ProductInstallationState.Blacklisted ||
                currentState == ProductInstallationState.Disabled ||
                currentState == ProductInstallationState.Installed)
            {
                if (detectedState is ProductInstallationState.Unavailable or ProductInstallationState.NotInstalled)
                {
                    Logger.Trace($"{productType}: Ignoring detection {detectedState} (keeping {currentState})");
                    return currentState;
                }
            }

            return detectedState;
        }

        private async Task<ProductInstallationState> DetectChromeExtensionStateAsync() 
        {
            // Chrome is checked in the registry first, and a missing browser returns Unavailable
            // without starting analytics. Edge has no such check.
            if (!IsAppInRegistery("Chrome"))
            {
                return ProductInstallationState.Unavailable;
            }
            // The extension-manager read runs on a thread-pool thread. Any exception is logged and
            // turned into Unknown, which DetectInstallationStateAsync then passes through even
            // over a sticky state.
            return await Task.Run(() =>
            {
                try
                {
                    TrackExtensionStateStarted("Chrome");
                    var status = _extensionManager.GetChromeExtensionStatus(_brandConstants.ChromeExtensionId);
                    return InterpretExtensionStatus(status, "Chrome", ProductType.ChromeExtension);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to detect Chrome extension state");
                    return ProductInstallationState.Unknown;
                }
            });
        }

        private async Task<ProductInstallationState> DetectEdgeExtensionStateAsync()
        {
            return await Task.Run(() =>
            {
                try
                {
                    TrackExtensionStateStarted("Edge");
                    var status = _extensionManager.GetEdgeExtensionStatus(_brandConstants.EdgeExtensionId);
                    return InterpretExtensionStatus(status, "Edge", ProductType.EdgeExtension);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to detect Edge extension state");
                    return ProductInstallationState.Unknown;
                }
            });
        }

        /// <summary>
        /// Checks run in a fixed order: a null list gives Unknown, an empty list gives
        /// NotInstalled, then only the first entry counts. For that entry, externally uninstalled
        /// wins over disabled reasons, which win over installed. Example: an entry that is
        /// externally uninstalled and has two disabled reasons gives Blacklisted. The Installed
        /// flag is logged but does not affect the result.
        /// </summary>
        private ProductInstallationState InterpretExtensionStatus(
            List<BrowserExtensionStatus> statusList,
            string browserName,
            ProductType productType)
        {
            if (statusList == null)
            {
                Logger.Trace($"{productType}: Extension status returned null (critical error reading preferences)");
                TrackExtensionStateFailed(browserName);
                return ProductInstallationState.Unknown;
            }

            if (statusList.Count == 0)
            {
                Logger.Trace($"{productType}: Extension not found in any profile");
                TrackExtensionStateBlacklistFalse(browserName);
                return ProductInstallationState.NotInstalled;
            }

            var status = statusList[0];
            Logger.Trace($"{productType}: Found extension - Installed={status.Installed}, ExternallyUninstalled={status.IsExternallyUninstalled}, DisabledReasons={status.DisabledReasons?.Count ?? 0}");

            // Compared with true, so a null flag counts as not uninstalled.
            if (status.IsExternallyUninstalled == true)
            {
                Logger.Trace($"{productType}: Extension is externally uninstalled (blacklisted)");
                TrackExtensionState(browserName, "extension-is-blacklisted");
                return ProductInstallationState.Blacklisted;
            }

            // A null reasons list makes the comparison false, so the entry falls through to
            // Installed.
            if (status.DisabledReasons?.Count > 0)
            {
                Logger.Trace($"{productType}: Extension is disabled (reasons: {string.Join(", ", status.DisabledReasons)})");
                TrackExtensionState(browserName, "extension-is-disabled");
                return ProductInstallationState.Disabled;
            }

            Logger.Trace($"{productType}: Extension is installed and enabled");
            TrackExtensionState(browserName, "extension-is-enabled");
            return ProductInstallationState.Installed;
        }

        /// <summary>
        /// All four tracking helpers take their source label from GetActionSource.
        /// </summary>
        private void TrackExtensionStateStarted(string browserName)
        {
            _analytics.TrackAction(
                category: "extension_bundling_interaction",
                action: "started_blacklist_check",
                source: GetActionSource(),
                appState: "system",
                product: browserName,
                data: null);
        }

        private void TrackExtensionStateFailed(string browserName)
        {
            _analytics.TrackAction(
                category: "extension_bundling_interaction",
                action: "failed_blacklist_check",
                source: GetActionSource(),
                appState: "system",
                product: browserName,
                data: null);
        }

        private void TrackExtensionStateBlacklistFalse(string browserName)
        {
            _analytics.TrackAction(
                category: "extension_bundling_interaction",
                action: "completed_blacklist_check_false",
                source: GetActionSource(),
                appState: "system",
                product: browserName,
                data: null);
        }

        /// <summary>
        /// All three outcomes (blacklisted, disabled, enabled) send the same
        /// completed_blacklist_check_true action; the outcome is told apart only by the appState
        /// value in data.
        /// </summary>
        private void TrackExtensionState(string browserName, string state)
        {
            _analytics.TrackAction(
                category: "extension_bundling_interaction",
                action: "completed_blacklist_check_true",
                source: GetActionSource(),
                appState: "system",
                product: browserName,
                data: new Dictionary<string, object> { { "appState", state } });
        }

        private string GetActionSource()
        {
            return !_webExtensionTriggered ? "app-first-launch" : "app-restart";
        }

        public void Dispose()
        {
            // The flag makes a repeated Dispose a no-op. Stored states and pending updates are
            // kept, so the query methods keep working afterwards.
            if (_disposed) return;

            Logger.Debug("Disposing ProductStateManager");

            // Unsubscribes the same method groups that the constructor subscribed, so no further
            // events reach this instance.
            _eventAggregator.Unsubscribe<ConnectedProductChangedEvent>(OnConnectionChanged);
            _eventAggregator.Unsubscribe<ClientUninstallingEvent>(OnClientUninstalling);
            _eventAggregator.Unsubscribe<ClientCheckingStateChangedEvent>(OnClientCheckingStateChanged);

            _disposed = true;
        }
    }
}
