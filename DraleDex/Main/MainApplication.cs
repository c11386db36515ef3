/*
 * Bootstraps and runs the desktop app from one class. Initialize builds a single
 * dependency-injection container and keeps it in a static field that every later handler reads;
 * the container holds services, view models, windows, named HTTP clients and delegate types that
 * point back at methods here. AppOnStartup then resolves these pieces in a fixed order, shows
 * onboarding, the host app or a startup toast, and subscribes to aggregator, bridge, tray and
 * toast events. Most window work is queued onto the WPF dispatcher, and each window helper reuses
 * an open window before creating one. CloseTheApp and Application_Exit tear the same shared
 * objects down, and CloseTheApp also ends the process.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.AppSettings;
using DraleDex.AppSettings.Storage;
using DraleDex.Analytics;
using DraleDex.Analytics.Amplitude;
using Windows.Storage;
using DraleDex.Clipboard;
using DraleDex.Controller;
using DraleDex.Controller.TextSelection;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.InterProductCommunication;
using DraleDex.Common.Services;
using DraleDex.CoreChecker;
using DraleDex.CoreChecker.EnvironmentFunctionality;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.Hooks;
using DraleDex.LanguageResource;
using DraleDex.GeoIP;
using GalvaVio.View.AssistantSidebar;
using DraleDex.PackageUpdater.Service;
using Galvavio.Auth;
using DraleDex.Threading;
using DraleDex.TrayIconUtility;
using DraleDex.UIAccess;
using DraleDex.UIAccess.Bridge;
using Galvavio.View.AuthWall;
using DraleDex.View.AICursor;
using DraleDex.View.AppSettingsWindow;
using DraleDex.View.AppSettingsWindow.Components;
using DraleDex.View.FloatingWidget;
using DraleDex.View.HostApp;
using DraleDex.View.HostApp.Components;
using DraleDex.View.LaunchWindow;
using DraleDex.View.LogInSignUp;
using DraleDex.View.Onboarding;
using DraleDex.View.Overlay;
using DraleDex.View.TrayWindow;
using DraleDex.View.WebEditor;
using DraleDex.ViewModels.AICursor;
using DraleDex.ViewModels.AppSettings;
using DraleDex.ViewModels.AuthWall;
using DraleDex.ViewModels.AiChat;
using DraleDex.ViewModels.AssistantSidebar;
using DraleDex.ViewModels.AssistantSidebar.Components;
using DraleDex.ViewModels.AssistantSidebar.Components.TabsContent;
using DraleDex.ViewModels.FloatingWidget;
using DraleDex.ViewModels.FloatingWidget.Model.SnapPoints;
using DraleDex.ViewModels.HostApp;
using DraleDex.ViewModels.HostApp.Components;
using DraleDex.ViewModels.HostApp.Components.Helpers;
using DraleDex.ViewModels.HostApp.Components.Motivations;
using DraleDex.ViewModels.HostApp.Components.TabContent;
using DraleDex.ViewModels.HostApp.Components.TabContent.Banners;
using DraleDex.ViewModels.OnBoarding;
using DraleDex.ViewModels.OnBoarding.Helpers.FlowRouting;
using DraleDex.ViewModels.OnBoarding.OnboardingSteps;
using DraleDex.ViewModels.Common.Helpers;
using DraleDex.ViewModels.LaunchWindow;
using DraleDex.ViewModels.LaunchWindow.Components;
using DraleDex.ViewModels.LaunchWindow.Components.Motivations;
using DraleDex.ViewModels.LogInSignUpDialog;
using DraleDex.ViewModels.Common.ViewModels;
using DraleDex.ViewModels.Overlay;
using DraleDex.ViewModels.Overlay.ErrorCard;
using DraleDex.ViewModels.Overlay.RecommendationCard;
using DraleDex.ViewModels.Overlay.ToolboxCardViewModel;
using DraleDex.ViewModels.TrayAppWindow;
using DraleDex.ViewModels.WebEditor;
using DraleDex.Dispatching;
using DraleDex.ViewModels.WritingStudio;
using DraleDex.WindowsApi;
using DraleDex.WindowsApi.ZOrderManager;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http.Resilience;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;
using Polly;
using Polly.Retry;
using Galvavio.CoreServices;
using Galvavio.CoreServices.Helpers;
using Galvavio.CoreServices.Paraphrasing;
using Galvavio.ProductStateManager;
using Galvavio.Extensions;
using Galvavio.InterProductCommunication;
using System.Net;
using System.Text;
using System.Windows.Threading;
using System.Windows.Shapes;

namespace DraleDex.Main
{
    /// <summary>
    /// Most state is static so that the static navigation helpers and the delegates registered in
    /// the container all reach the same objects. Initialize must run before AppOnStartup, because
    /// every Initialize* step and every handler reads _serviceProvider.
    /// </summary>
    public class MainApplication
    {
        private const string SelectionPreviewId = "tracked-selection-preview";

        /// <summary>
        /// Assigned once at the end of Initialize. Every handler below assumes the container is
        /// already built and never checks it for null, except ShutdownSidePanel and
        /// DockedSidePanel.
        /// </summary>
        private static ServiceProvider _serviceProvider;
        /// <summary>
        /// Assigned on the worker thread in InitializeController. Handlers that can run earlier use
        /// the null-conditional operator, while the toolbox, replacement, translation, paraphrasing
        /// and focus forwarders dereference it directly, so they assume startup has finished.
        /// </summary>
        private static IController _appController;
        private static IAppSettings _appSettingsContext;
        private static DraleDex.View.Overlay.Overlay _overlay;
        private static TrayAppWindow _trayAppWindow;
        private static TrayAppWindowViewModel _trayAppWindowViewModel;
        private static DraleDex.Clipboard.ClipboardTool _clipboardTool;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The same singleton that the container returns for TrayIcon; OnExit resolves it again and
        /// Application_Exit disposes it through this field.
        /// </summary>
        private static TrayIcon _notifyIconHelper;
        /// <summary>
        /// The only instance field among the shared state; InitializeAutomation sets it, and
        /// RefreshEnabledApplications does nothing while it is still null.
        /// </summary>
        private IAutomation _automation;
        private static IAnalytics _analytics;
        /// <summary>
        /// Set before the toast is built, so the update toast appears at most once per process,
        /// however many not-up-to-date reports arrive later.
        /// </summary>
        private static bool _updateNotified = false;
        private static IBrandSpecificConstants _brandSpecificConstants;
        private static IBrandSpecificMethods _brandSpecificMethods;
        /// <summary>
        /// Static, so the privacy-policy banner attempt in ShowHostAppWindow happens on the first
        /// show in the process and never again, even if the host window is closed and a new one is
        /// created.
        /// </summary>
        private static bool _hostAppShownOnce = false;

        /// <summary>
        /// Caches the undocked sidebar that GetAssistant last found or created; the Closed handler
        /// of a created sidebar clears it.
        /// </summary>
        private static AssistantSidebar _assistantSidebar;
        /// <summary>
        /// Starts true, which stops GetAssistant from creating a sidebar until OpenAssistantSidebar
        /// sets it to false. A created sidebar's Closed handler sets it back to true, so the next
        /// creation again waits for an explicit open.
        /// </summary>
        private static bool _assistantSidebarClosed = true;

        #region APP Init
        /// <summary>
        /// Only registers types and builds the container; almost nothing is resolved here, so each
        /// singleton's constructor runs on its first GetService call during AppOnStartup or later.
        /// The IDispatcher registration captures the dispatcher of the calling thread, so this must
        /// be called on the UI thread.
        /// </summary>
        public void Initialize()
        {
            // Sets the default culture for threads that have not chosen their own, so number and
            // date formatting, such as the date written to Error.txt, uses en-US rather than the
            // user's regional settings.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");

            // Setup Dependency Injection
            ServiceCollection services = new ServiceCollection();
            // The brand flag picks the analytics backend: AmplitudeImpl, which needs
            // AmplitudeService registered as a singleton, or DebuggerImpl otherwise. Every
            // analytics call below goes through whichever one is chosen here.
            if (Flags.IsGalvavio)
            {
                services.AddSingleton<AmplitudeService>();
                services.AddSingleton<IAnalytics, AmplitudeImpl>();
            } 
            else   services.AddSingleton<IAnalytics, DebuggerImpl>();

            // Created eagerly and registered as an instance, so every IStorage consumer shares
            // this one object over the app's local settings container.
            var settingsStorage = new SettingsContainerStorage(ApplicationData.Current.LocalSettings);
            services.AddSingleton<IStorage>(settingsStorage);
            // One holder for the whole app, so all named clients that use its Instance send and
            // receive the same cookies. Its callback is subscribed to LoginUserChangedEvent and
            // receives the LoggedIn value on each login change. If the event aggregator cannot be
            // resolved, the ?. call skips the subscription and the callback is never invoked.
            services.AddSingleton<CookieContainerHolder>(provider => {
                var eventAggregator = provider.GetService<IEventAggregator>();
                return new CookieContainerHolder(_ => eventAggregator?.Subscribe<LoginUserChangedEvent>(loginEvent => {
                    _(loginEvent.LoggedIn);
                }));
            });
            services.AddTransient<SpamCheckService>();
            services.AddSingleton<FetchService>();
            // The setting that points the core checker's API at another server (the environment
            // variable AsyncCoreChecker.ApiUrlVariable, e.g. the stand-in of stubs/BackendStandIn at
            // http://127.0.0.1:5799/) points the named clients below at that same server: each keeps
            // its path and only the server changes. Unset, every address stays as written here, and
            // the spam-check and token clients keep their services' own addresses.
            var backendServer = Environment.GetEnvironmentVariable(AsyncCoreChecker.ApiUrlVariable) is { Length: > 0 } server ? new Uri(server) : null;
            Uri BackendAddress(string address) => backendServer == null ? new Uri(address) : new Uri(backendServer, new Uri(address).PathAndQuery);

            // The spam-check client shares the cookie container but has no retry handler attached,
            // unlike the FetchService and CoreServices clients below.
            services.AddHttpClient("SpamCheck", client => {
                    if (backendServer != null) client.BaseAddress = new Uri(backendServer, "api/");
                })
                .ConfigurePrimaryHttpMessageHandler(
                    provider => new HttpClientHandler {
                            CookieContainer = provider.GetRequiredService<CookieContainerHolder>().Instance
                        }
                    );

            // Same shared cookies as the spam-check client, plus the 408 retry pipeline defined in
            // SpamCheckResilienceHandler.
            services.AddHttpClient("FetchService")
                .ConfigurePrimaryHttpMessageHandler(
                    provider => new HttpClientHandler {
                            CookieContainer = provider.GetRequiredService<CookieContainerHolder>().Instance
                        })
                .AddResilienceHandler("408-spam-check", SpamCheckResilienceHandler);

            // Only a base address is set; no primary handler is configured, so these requests do
            // not carry the shared cookie container.
            services.AddHttpClient("GeoIp", client => {
                    client.BaseAddress = BackendAddress("https://grammar-service.example/webextension/init");
                });

            // Likewise uses the default handler, so analytics requests are kept apart from the
            // session cookies.
            services.AddHttpClient("Amplitude", client => {
                client.BaseAddress = BackendAddress("https://api2.amplitude.com/2/httpapi");
            });

            // Shares the cookie container but sets no base address and no retry pipeline, so
            // callers pass absolute URIs.
            services.AddHttpClient("CoreChecker")
                .ConfigurePrimaryHttpMessageHandler(
                    provider => new HttpClientHandler {
                        CookieContainer = provider.GetRequiredService<CookieContainerHolder>().Instance
                    });

            // The base address ends in a slash, so a relative request path such as "check"
            // resolves beneath the api/ segment; without the slash, the last segment would be
            // replaced during URI resolution. It also shares cookies and has the 408 retry
            // pipeline.
            services.AddHttpClient("CoreServices", client => {
                    client.BaseAddress = BackendAddress("https://writing-api.example/api/");
                })
                .ConfigurePrimaryHttpMessageHandler(
                    provider => new HttpClientHandler {
                        CookieContainer = provider.GetRequiredService<CookieContainerHolder>().Instance
                    }
                )
                .AddResilienceHandler("408-spam-check", SpamCheckResilienceHandler);

            services.AddSingleton<IAppSettings, AppSettingsStorage>();
            services.AddSingleton<IAsyncCoreChecker, AsyncCoreChecker>();
            // The controller is registered here but first resolved on a dedicated worker thread in
            // InitializeController.
            services.AddSingleton<IController, Controller.Controller>();

            // The bridge exists only under the brand flag; InitializeBridgeDataHandling and
            // InitializeBridgeAnalytics get null otherwise and return early.
            if (Flags.IsGalvavio)
            {
                services.AddSingleton<IWebAppBridgeService, WebAppBridgeService>();
            }

            services.AddSingleton<IAutomation, AutomationV2Impl>();
            // Wraps the dispatcher of the thread running Initialize, so services that marshal
            // through IDispatcher end up on the UI thread that created the windows.
            services.AddSingleton<IDispatcher>(new DispatcherImpl(Dispatcher.CurrentDispatcher));
            services.AddSingleton<ITokenManager, TokenManager>();
            services.AddSingleton<IEventAggregator, EventAggregatorImpl>();
            services.AddSingleton<IExtensionManager, ExtensionManagerImpl>();

            services.AddSingleton<IFlowRouter, FlowRouter>();
            services.AddSingleton<ISnapPointProvider, DefaultCornerSnapPointProvider>();
            // Built by a factory so the z-order manager receives the default overlay z-order
            // constant at construction time.
            services.AddSingleton<IZOrderManager>(_ => new OverlayZOrderManager(Constants.DefaultOverlayZOrder));

            // Centralized Selection processing
            services.AddSingleton<ITextSelectionResolver, ExactTextSelectionResolver>();
            // Singletons, so every consumer shares one resolver and one tracker, and selection
            // state is kept in a single place.
            services.AddSingleton<ITextSelectionTracker, TextSelectionTracker>();
            
            // Centralized language processing
            services.AddSingleton<DetectedLanguageProvider>();
            // Forwards the interface to the concrete singleton, so code that asks for
            // DetectedLanguageProvider and code that asks for IDetectedLanguageProvider get the
            // same instance. Two separate singleton registrations would have created two
            // providers.
            services.AddSingleton<IDetectedLanguageProvider>(serviceProvider => serviceProvider.GetRequiredService<DetectedLanguageProvider>());

            // Transient used in TextSelectionInputViewModels
            services.AddTransient<TextSelectionInputViewModel>();

            // Paraphraser MVVM Setup
            services.AddSingleton<IParaphraserService, SidebarParaphraserService>();

            // Settings MVVM Setup
            services.AddTransient<AppSettingViewModel>();

            // Tray Window MVVM Setup
            services.AddSingleton<TrayAppWindowViewModel>();

            // Login Sign Up MVVM Setup
            services.AddSingleton<LoginSignUpViewModel>();

            // Editor MVVM Setup
            services.AddSingleton<WebEditorViewModel>();
            // Singleton, so OpenHostAppChat and HandleGetCurrentWebViewOwnerName both read the
            // chat view model that the chat views use.
            services.AddSingleton<AiChatViewModel>();

            // Overlay MVVM Setup
            services.AddSingleton<FloatingWidgetViewModel>();
            // Each card and overlay view model is a singleton behind its ops interface, so
            // handlers such as HandleCloseErrorCard and HandleClearSentenceHighlights reach the
            // same instance that every other resolver of that interface receives.
            services.AddSingleton<IErrorCardOps, ErrorCardViewModel>();
            services.AddSingleton<IToolboxCardOps, ToolboxCardViewModel>();
            services.AddSingleton<IOverlayOps, OverlayViewModel>();
            services.AddSingleton<IRecCardOps, RecommendationCardViewModel>();

            // Browser Extension MVVM Setup
            services.AddSingleton<BrowserExtensionItemsViewModel>();

            // Onboarding MVVM Setup
            services.AddTransient<IOnboardingStep, OnboardingInitialViewModel>();
            // Several implementations are registered under one interface. Resolving
            // IEnumerable<IOnboardingStep> gives a fresh instance of each, in registration order,
            // while resolving a single IOnboardingStep gives only the last one registered.
            services.AddTransient<IOnboardingStep, SeeGrammarSuggestionViewModel>();
            services.AddTransient<IOnboardingStep, ParaphraseAndTranslateViewModel>();
            services.AddTransient<IOnboardingStep, SelectBrowserViewModel>();
            services.AddTransient<IOnboardingStep, UseProductInChromeViewModel>();
            services.AddTransient<IOnboardingStep, UseProductInEdgeViewModel>();
            // Transient, so every onboarding window resolve gets a fresh flow with fresh steps.
            services.AddTransient<OnboardingViewModel>();

            // Auth Wall MVVM Setup
            services.AddSingleton<IAuthWallService, AuthWallService>();
            // The auth wall service is a singleton and is queried before opening the tray window,
            // host app and assistant sidebar; each new auth wall window gets a new view model.
            services.AddTransient<AuthWallViewModel>();

            // Host App (Web sidebar) MVVM Setup
            services.AddSingleton<IUserContextService, UserContextService>();
            services.AddSingleton<IBannerResolver, BannerResolver>();
            services.AddTransient<LogInSignUpBannerViewModel>();
            services.AddTransient<GetPremiumBannerViewModel>();
            services.AddSingleton<IAccountSettingsProvider, AccountSettingsProviderImpl>();
            services.AddSingleton<AccountSettingsViewModel>();
            services.AddTransient<HomeTabContentViewModel>();
            // Chat and writing-studio tab view models exist only under the brand flag; the
            // HostAppTabs factory below mirrors this condition.
            if (Flags.IsGalvavio)
            {
                services.AddTransient<ChatTabContentViewModel>();
                services.AddTransient<WritingStudioViewModel>();
                services.AddTransient<WritingStudioTabContentViewModel>();
            }
            services.AddTransient<InsiderTabContentViewModel>();
            services.AddTransient<SettingsTabContentViewModel>();
            // Built by hand because the chat and writing-studio tabs may not be registered.
            // GetRequiredService would throw for an unregistered type, so null is passed for those
            // two slots when the brand flag is off.
            services.AddTransient<HostAppTabs>(sp => new HostAppTabs(
                sp.GetRequiredService<HomeTabContentViewModel>(),
                Flags.IsGalvavio ? sp.GetRequiredService<ChatTabContentViewModel>() : null,
                sp.GetRequiredService<InsiderTabContentViewModel>(),
                sp.GetRequiredService<SettingsTabContentViewModel>(),
                Flags.IsGalvavio ? sp.GetRequiredService<WritingStudioTabContentViewModel>() : null
            ));
            services.AddTransient<HostAppViewModel>();
            // Fully qualified because two AppEnablementAreaViewModel types exist, one for the host
            // app and one for the launch window (registered further down); both are singletons.
            services.AddSingleton<DraleDex.ViewModels.HostApp.Components.AppEnablementAreaViewModel>();

            services.AddSingleton<GrammarCheckerTabContentViewModel>();
            services.AddTransient<AIChatTabContentViewModel>();
            // Forwards to the grammar checker singleton, so the sidebar tab list and direct
            // resolvers share one grammar tab instance.
            services.AddSingleton<ISidebarTabViewModel>(serviceProvider => serviceProvider.GetRequiredService<GrammarCheckerTabContentViewModel>());
            // Resolving IEnumerable<ISidebarTabViewModel> yields the shared grammar tab followed
            // by new chat and paraphraser tab instances, in this registration order.
            services.AddTransient<ISidebarTabViewModel, AIChatTabContentViewModel>();
            services.AddTransient<ISidebarTabViewModel, ParaphraserTabContentViewModel>();
            services.AddSingleton<AssistantSidebarViewModel>();

            // Launch Window MVVM Setup
            services.AddSingleton<DraleDex.ViewModels.HostApp.Components.Motivations.ISimpleMotivationProvider, DraleDex.ViewModels.HostApp.Components.Motivations.SimpleMotivationProviderImpl>();
            services.AddSingleton<IInteractionItemsProvider, InteractionItemsProviderImpl>();
            services.AddTransient<LaunchWindowViewModel>();
            services.AddSingleton<DraleDex.ViewModels.LaunchWindow.Components.AppEnablementAreaViewModel>();
            services.AddSingleton<UserInteractionAreaViewModel>();
            services.AddSingleton<DraleDex.ViewModels.LaunchWindow.Components.Motivations.ISimpleMotivationProvider, DraleDex.ViewModels.LaunchWindow.Components.Motivations.SimpleMotivationProviderImpl>();
            services.AddSingleton<MotivationAreaViewModel>();

            // AI Chat Navigation Setup
            services.AddTransient<AIChatLoginWallViewModelFactory>();

            // Views Setup
            services.AddSingleton<TrayAppWindow>();
            // Most windows are transient, so each resolve builds a new window. The Show* helpers
            // therefore search Application.Current.Windows first and only resolve when no instance
            // is open, which keeps one window of each kind on screen.
            services.AddTransient<AppSetting>();
            services.AddTransient<LoginSignUp>();
            services.AddTransient<WebEditor>();
            services.AddTransient<AssistantSidebar>();
            // A factory for consumers that create sidebars on demand: each call resolves the
            // transient AssistantSidebar, so every call returns a new window.
            services.AddSingleton<Func<AssistantSidebar>>(sp => () => sp.GetRequiredService<AssistantSidebar>());
            services.AddSingleton<ISidePanelService, SidePanelService>();
            services.AddTransient<DraleDex.View.Overlay.Overlay>();
            // TrayIcon and FloatingWidget are singletons; the floating widget is also used as the
            // Owner of undocked assistant sidebars.
            services.AddSingleton<TrayIcon>();
            services.AddSingleton<FloatingWidget>();
            // The one multi-select box is the settings window's; the host app has none of its own.
            services.AddSingleton<DraleDex.View.AppSettingsWindow.Components.MultiSelectComboBox>();
            services.AddTransient<LaunchWindow>();
            services.AddTransient<OnboardingWindow>();
            services.AddTransient<AuthWallWindow>();
            services.AddTransient<HostApp>();
            // The AI cursor window is registered only under the brand flag; InitializeAICursor
            // logs an error and returns when it cannot be resolved. Its view model comes in
            // through IAICursor.
            if (Flags.IsGalvavio)
            {
                services.AddSingleton<IAICursor, AICursorViewModel>();
                services.AddSingleton<AICursorWindow>();
            }

            // The delegate registrations from here on let other services call back into this class
            // without a reference to it. ApplyUpdate and CloseApplication both map to CloseTheApp,
            // so applying an update also closes the app.
            services.AddSingleton<ApplyUpdate>(CloseTheApp);
            services.AddSingleton<PromptLogin>(HandlePromptLogin);
            services.AddSingleton<CloseApplication>(CloseTheApp);
            services.AddSingleton<IconClickHandler>(HandleTrayIconClick);

            // Wrapped in a lambda so the delegate calls the instance method on this
            // MainApplication object.
            services.AddSingleton<AppNavigation>((url) => 
                NavigateInApp(url));

            services.AddSingleton<GoToEditor>(GoToEditor);
            services.AddSingleton<UpToDateEvent>(HandleUpToDateEvent);
            // Routes clipboard text captured by ClipboardTool into the web editor, together with
            // the flag that says whether the text is HTML.
            services.AddSingleton<ClipboardTool.ClipboardTextCallback>((text, isHtml) =>
                OpenWebEditorWithParameter(text, isHtml));
            services.AddSingleton<EnhanceUserExperienceEvent>((appName) =>
                OpenEnhanceUserExperienceLink(appName));
            services.AddSingleton<EnabledAppsChanged>(() => { RefreshEnabledApplications(); });
            services.AddSingleton<EditorNavigation>((destination) => {
                NavigateInEditor(destination); });

            services.AddSingleton<IHotKeyManager, HotKeyManager>();
            // The hot key manager gets HandleHotKey as the callback for the registered shortcut.
            services.AddSingleton<HotKeyManager.HotKeyDelegate>(HandleHotKey);
            services.AddSingleton<SendSessionInvalidatedNotification>(SendSessionInvalidatedNotification);
            services.AddSingleton<OpenSettings>(OpenSettingsDefault);
            services.AddSingleton<OpenSettingsAccountTab>(OpenSettingsAccountTab);
            services.AddSingleton<SendFeedback>(StartSendFeedback);
            services.AddSingleton<InstallWordExtension>(NavigateToWordAddInInstallation);

            services.AddSingleton<TriggerToolbox>(HandleTriggerToolbox);
            services.AddSingleton<ReplaceMainSentence>(HandleReplaceMainSentence);
            services.AddSingleton<TriggerTranslationService>(HandleTriggerTranslationService);
            services.AddSingleton<TriggerParaphrasingService>(HandleTriggerParaphrasingService);
            services.AddSingleton<OpenAccountDetails>(HandleOpenAccountDetails);
            services.AddSingleton<OpenDictionary>(HandleOpenDictionary);
            services.AddSingleton<OpenLoginPage>(HandleOpenLoginPage);
            services.AddSingleton<OpenSignUpPage>(HandleOpenSignUpPage);
            services.AddSingleton<OpenPremiumAction>(HandleOpenPremium);
            services.AddSingleton<OpenUpgradeAction>(HandleOpenUpgrade);
            // The compiler picks the HandleOpenPremium overload whose parameters match each
            // delegate type: the one-argument overload for OpenPremiumAction and the two-argument
            // one, which also records the active app, for the upgrade-with-app action.
            services.AddSingleton<OpenPremiumUpgradeWithAppAction>(HandleOpenPremium);
            services.AddSingleton<TriggerInsiderMode>(HandleTriggerInsiderMode);
            services.AddSingleton<UpdateRedLineAreaVisibility>(HandleUpdateRedLineAreaVisibility);
            // Wrapped in a lambda so the bool argument reaches HandleCloseErrorCard, which
            // controls whether closing the card is tracked.
            services.AddSingleton<CloseErrorCard>((ignoreCloseActionTracking) => HandleCloseErrorCard(ignoreCloseActionTracking));
            services.AddSingleton<ClearSentenceHighlights>(HandleClearSentenceHighlights);
            services.AddSingleton<OpenTryItAppAction>(HandleOpenTryItApp);
            services.AddSingleton<OpenLaunchWindow>(HandleOpenLaunchWindow);
            services.AddSingleton<PrepareUtmData>(HandlePrepareUtmData);
            services.AddSingleton<ApplyMouseHoverThresholds>(HandleApplyMouseHoverThresholds);
            services.AddSingleton<OpenHostAppSettings>(OpenHostAppSettings);
            services.AddSingleton<OpenHostAppChat>(OpenHostAppChat);
            // Both host-app delegates forward to ShowHostAppWindow; only the second sets
            // bypassAuthWall, which skips the auth wall check.
            services.AddSingleton<OpenHostApp>((trackActionSource, topmost) => 
                OpenHostApp(trackActionSource, topmost));

            services.AddSingleton<OpenHostAppBypassingAuthWall>((trackActionSource, topmost) =>
                OpenHostAppBypassingAuthWall(trackActionSource, topmost));

            // OpenAssistantSidebar has an optional target tab, and the delegate type fixes which
            // arguments callers must pass.
            services.AddSingleton<OpenAssistantSidebar>(OpenAssistantSidebar);
            services.AddSingleton<GetCurrentWebViewOwnerName>(HandleGetCurrentWebViewOwnerName);
            services.AddSingleton<HideAssistantSidebar>(HideAssistantSidebar);
            services.AddSingleton<RestoreAssistantSidebar>((repositionNearOwner) => RestoreAssistantSidebar(repositionNearOwner));
            services.AddSingleton<ScrollAndHighlightErrorInText>(HandleScrollAndHighlightErrorInText);
            services.AddSingleton<GeoIpService>();
            services.AddSingleton<UpdateCheckService>();
            services.AddSingleton<UnderlineClickInterceptor>();
            services.AddSingleton<MouseHook>();
            // Built by a factory so hover detection receives the brand flag at construction time.
            services.AddSingleton<HoverDetectionService>(provider => new HoverDetectionService(Flags.IsGalvavio));
            services.AddSingleton<DraleDex.Clipboard.ClipboardTool>();
            services.AddSingleton<TranslationService>();
            services.AddSingleton<AiDetectionService>();
            services.AddSingleton<ParaphrasingApiClient>();
            services.AddSingleton<LanguageDetectionService>();

            services.AddSingleton<WebExtensionHelper>();
            services.AddSingleton<WordExtensionHelper>();
            if (Flags.IsGalvavio)
            {
                services.AddSingleton<IDataHandler, DataHandler>();
                services.AddSingleton<IInterproductCommunicationHost, InterProductCommunicationHost>();
                // Resolves the same interproduct host singleton and casts it with as. The command
                // sender and the host are therefore one object; a host that does not implement
                // ICommandSender would make this registration resolve to null.
                services.AddSingleton<ICommandSender>(provider => provider.GetRequiredService<IInterproductCommunicationHost>() as ICommandSender);
                services.AddSingleton<IProductStateManager, ProductStateManager>();
            }

            // The brand flag picks the brand-specific methods and constants that drive the URLs,
            // login flow and premium checks used throughout this class.
            if (Flags.IsGalvavio)
            {
                services.AddSingleton<IBrandSpecificMethods, QbSpecificMethods>();
                services.AddSingleton<IBrandSpecificConstants, QbSpecificConstants>();
                // The token manager client gets a 10-second timeout in addition to the shared
                // cookies and the 408 retry pipeline.
                services.AddHttpClient("TokenManager", client => {
                        client.Timeout = TimeSpan.FromSeconds(10);
                        if (backendServer != null) client.BaseAddress = backendServer;
                    })
                    .ConfigurePrimaryHttpMessageHandler(provider => new HttpClientHandler {
                        CookieContainer = provider.GetRequiredService<CookieContainerHolder>().Instance
                    })
                    .AddResilienceHandler("408-spam-check", SpamCheckResilienceHandler);
            }
            else
            {
                services.AddSingleton<IBrandSpecificMethods, LtSpecificMethods>();
                // The premium-state loader delegate is registered only for the non-Galvavio brand;
                // it calls LoadPremiumState, which asks the core checker for the subscription
                // state.
                services.AddSingleton<LoadPremiumStateAction>(LoadPremiumState);
                services.AddSingleton<IBrandSpecificConstants, LtSpecificConstants>();
            }
            // After this point the registrations are fixed, and all later lookups, including those
            // from static methods, go through this provider.
            _serviceProvider = services.BuildServiceProvider();
        }

        /// <summary>
        /// Adds one retry for responses with status 408 only. Trace: the first attempt returns 408,
        /// so the predicate matches; OnRetry runs a spam check through a freshly resolved
        /// SpamCheckService, and after the 100 ms delay the request is sent again. If the second
        /// attempt also returns 408, MaxRetryAttempts of 1 is used up and that response goes to the
        /// caller. Any other status passes through without a retry.
        /// </summary>
        private void SpamCheckResilienceHandler(ResiliencePipelineBuilder<HttpResponseMessage> builder, ResilienceHandlerContext context)
        {
            builder.AddRetry(new RetryStrategyOptions<HttpResponseMessage> {
                ShouldHandle = new PredicateBuilder<HttpResponseMessage>()
                    .HandleResult(r => r.StatusCode == HttpStatusCode.RequestTimeout),
                MaxRetryAttempts = 1,
                Delay = TimeSpan.FromMilliseconds(100),
                OnRetry = async args => {
                    // SpamCheckService is transient, so each retry resolves a new service from the
                    // handler's own provider.
                    await context.ServiceProvider
                        .GetRequiredService<SpamCheckService>()
                        .SpamCheck();
                }
            });
        }
        #endregion

        #region Settings
        private void HandleOpenDictionary()
        {
            _brandSpecificMethods?.OpenDictionary();            
        }

        private void HandleOpenAccountDetails()
        {
            _brandSpecificMethods?.OpenAccount();
        }

        /// <summary>
        /// LoginSignUp is transient, so each call builds a new login window; a null result from
        /// GetService simply skips showing it.
        /// </summary>
        private void HandlePromptLogin()
        {
            var loginSignUp = _serviceProvider.GetService<LoginSignUp>();
            if (loginSignUp == null) return;
            loginSignUp.Activate();
            loginSignUp.Show();
        }

        /// <summary>
        /// Runs on tray clicks. The auth wall takes priority: when it should show, the wall window
        /// is queued on the dispatcher and the tray window is left alone. Otherwise the tray window
        /// is toggled from its current visibility.
        /// </summary>
        private static void HandleTrayIconClick()
        {
            var authWallService = _serviceProvider.GetService<IAuthWallService>();
            if (authWallService?.ShouldShowAuthWall() == true)
            {
                Application.Current.Dispatcher.BeginInvoke(ShowAuthWallWindow);
                return;
            }

            if (_trayAppWindowViewModel.WinVisibility == Visibility.Visible)
            {
                _trayAppWindowViewModel.HideTrayWindow();
            } else
            {
                _trayAppWindowViewModel.ShowTrayWindow();
            }
        }
        #endregion
        #region Initialization of different application modules
        /// <summary>
        /// Handling all unhandled exceptions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Out-of-memory errors are marked handled straight away, with no logging or file
            // writes, since both would need more allocation.
            Exception ex = e.Exception;
            if (ex is System.OutOfMemoryException)
            {
                e.Handled = true;
                return;
            }

            // Only the outer exception's type and message go to the log; the file below receives
            // the full chain with stack traces.
            Logger.Error($"Unhandled Exception ({ex.GetType()}) : {ex.Message}");

            // Marking the exception handled keeps the app running. It is set before the first
            // await: WPF reads it when this handler returns, which is at that await, so a later
            // assignment would come too late. A broken cache folder below therefore does not turn
            // a logged exception into a crash either.
            e.Handled = true;

            // Catch Error in a local file "Error.txt"
            try
            {
                // OpenIfExists keeps previous entries, so the file accumulates reports across
                // crashes, each starting with a 77-dash separator line and the local date and
                // time.
                StorageFile file = await ApplicationData.Current.LocalCacheFolder.CreateFileAsync("Error.txt", Windows.Storage.CreationCollisionOption.OpenIfExists);
                var stringDash = new string('-', 77);
                await Windows.Storage.FileIO.AppendTextAsync(file, stringDash + Environment.NewLine);
                await Windows.Storage.FileIO.AppendTextAsync(file, $"Date : {DateTime.Now}" + "\n");
                // Walks the InnerException chain from the outermost exception inward, writing
                // type, message and stack trace for each until the chain ends with null.
                while (ex != null)
                {
                    string exceptionInfo = $"Type      : {ex.GetType().FullName}\r\n" +
                                           $"Message: {ex.Message}\r\n" +
                                           $"StackTrace: {ex.StackTrace}\r\n";
                    await Windows.Storage.FileIO.AppendTextAsync(file, exceptionInfo + Environment.NewLine);

                    ex = ex.InnerException;
                }
            }
            catch (Exception localEx)
            {
                Logger.Error("Failed to write exception to local file: " + localEx.Message, localEx);
            }
        }

        /// <summary>
        /// Actions upon applications startup
        /// </summary>
        public void AppOnStartup(object sender, StartupEventArgs e)
        {
            // The order below matters. Brand methods and constants, settings and analytics are
            // fetched first because almost every later step reads them. The overlay is created
            // before RegisterClipboardManager passes it in, and the tray window view model exists
            // before the tray icon can raise clicks.
            InitializeBrandSpecificInterface();
            // Besides storing the settings object, this subscribes to login changes;
            // CookieContainerHolder, resolved later by HTTP clients, subscribes separately.
            InitializeAppSettings();
            SubscribeToEvents();
            InitializeAnalytics();
            // Reads the installed-tracked flag before MarkInstalledTracked sets it at the end of
            // this method, so the first run sends the install event once.
            TrackAppInstalled();
            InitializeBridgeDataHandling();
            InitializeBridgeAnalytics();
            InitializeAutomation();
            // The interproduct host exists only under the brand flag; the task from
            // StartInterproductCommunication is not awaited, so startup continues while the host
            // starts.
            if (Flags.IsGalvavio) StartInterproductCommunication();
            // May start a background wait of up to 20 seconds for a device ID; startup does not
            // wait for it.
            EnsureDeviceIdIsPresent();
            // Runs while the installed-tracked flag is still unset on a first run, which is what
            // routes a first Galvavio launch to the onboarding window instead of the host app.
            ShowOnboardingWindow();
            InitializeToastNotificationManager();
            InitializeTrayAppWindowViewModel();
            InitializeOverlay();
            if (Flags.IsGalvavio)
            {
                InitializeAICursor();
            }
            InitializeTrayAppWindow();
            InitializeFloatingWidget();
            InitializeAssistantSidebarActivationHandler();
            InitializeNotifyIconHelper();
            // The controller is resolved after the overlay and tray objects exist, on its own
            // worker thread.
            InitializeController();
            // Async void: session validation runs in the background, and its exceptions are caught
            // and logged inside.
            CheckForValidUserSession();
            RegisterMouseHook();
            RegisterHotKey();
            RegisterClipboardManager();

            // Launch arguments are handled only when present. Within this first AppOnStartup on a
            // Galvavio first run, ShowHostAppWindow still sees the installed-tracked flag unset
            // and returns early, so a login link on that launch logs in without showing the host
            // app.
            if (e?.Args is { Length: > 0 })
            {
                HandleUriArguments(e.Args, true);
            }

            InitializeUpdateCheck();
            TriggerExtensionsInstallationAndStateTracking();
            TrackAppLaunchedEvent();
            // Must stay last: ShowOnboardingWindow, TrackAppInstalled and the ShowHostAppWindow
            // gate all read the flag before this point, and setting it earlier would skip the
            // first-run onboarding and install tracking.
            MarkInstalledTracked();
        }

        /// <summary>
        /// Hides the undocked assistant sidebar whenever the whole application loses activation,
        /// for example when the user clicks into another program. Failures to attach the handler
        /// are only logged.
        /// </summary>
        private void InitializeAssistantSidebarActivationHandler()
        {
            try
            {
                Application.Current.Deactivated += (_, _) => HideAssistantSidebar();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Failed to register Application.Deactivated handler for AssistantSidebar");
            }
        }

        private void TrackAppInstalled()
        {
            // The installed event is sent only while the installed-tracked flag is unset, which
            // happens on the first startup until MarkInstalledTracked runs.
            if (_appSettingsContext.GetAppInstalledTracked()) return;

            // ResolveUtmProperties is passed as a delegate rather than called here, so the UTM
            // lookup is left to the analytics implementation.
            _analytics.TrackEvent("installed_app", "lifecycle", "user", "", "", null, ResolveUtmProperties);
            Logger.Info("Tracked App Installed event");
        }

        private void MarkInstalledTracked()
        {
            _appSettingsContext.SetAppInstalledTracked();
        }

        /// <summary>
        /// Turns stored UTM JSON into install properties. An empty or missing value, a JSON null or
        /// unparsable JSON all return null, which means no UTM properties are added; a parse error
        /// is logged at debug level only.
        /// </summary>
        private Dictionary<string, object> ResolveUtmProperties()
        {
            var receivedUtm = _appSettingsContext.GetReceivedUtm();
            if (string.IsNullOrEmpty(receivedUtm)) return null;

            try
            {
                var utmData = JsonConvert.DeserializeObject<Common.Models.InterProductCommunication.UtmTracking.UtmData>(receivedUtm);
                if (utmData == null) return null;

                // Missing fields become "n/a". Note the mapping as written: install_medium is
                // filled from Campaign and install_referrer from Content. For example, stored data
                // with Source "web" and no Campaign yields install_source "web" and install_medium
                // "n/a".
                var utmProperties = new Dictionary<string, object>
                {
                    ["install_source"] = utmData.Source ?? "n/a",
                    ["install_medium"] = utmData.Campaign ?? "n/a",
                    ["install_referrer"] = utmData.Content ?? "n/a"
                };

                Logger.Debug("Resolved UTM properties for App Installed event");

                return utmProperties;
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Failed to parse receivedUtm as JSON, skipping UTM properties");
                return null;
            }
        }

        private void TrackAppLaunchedEvent()
        {
            _analytics.TrackEvent("launched_app", "lifecycle", "user", "", "", null, null);
        }

        /// <summary>
        /// Returns early when no extension manager can be resolved; otherwise it sets the
        /// web-extension bundling flag once, and later starts see it already set and leave it
        /// alone.
        /// </summary>
        private void TriggerExtensionsInstallationAndStateTracking()
        {
            var extensionManager = _serviceProvider.GetService<IExtensionManager>();
            if (extensionManager == null) return;

            if (!_appSettingsContext.GetWebExtensionsBundlingTriggered())
            {
                _appSettingsContext.SetWebExtensionsBundlingTriggered();
            }
        }

        /// <summary>
        /// Async void so startup is not blocked; the catch stops a failing validation from crashing
        /// startup through the dispatcher.
        /// </summary>
        private async void CheckForValidUserSession()
        {
            try
            {
                await _brandSpecificMethods.ValidateUser();
            }
            catch (Exception ex)
            {
                // Catch any unhandled exceptions to prevent crashes during startup
                Logger.Warn(ex, "Unhandled exception during user session validation");
            }
        }

        /// <summary>
        /// Resolved first in AppOnStartup because almost every handler here calls into these
        /// brand-specific objects without null checks.
        /// </summary>
        private void InitializeBrandSpecificInterface()
        {
            _brandSpecificMethods = _serviceProvider.GetService<IBrandSpecificMethods>();
            _brandSpecificConstants = _serviceProvider.GetService<IBrandSpecificConstants>();
        }

        private void InitializeAppSettings()
        {
            _appSettingsContext = _serviceProvider.GetService<IAppSettings>();

            var eventAggregator = _serviceProvider.GetService<IEventAggregator>();
            // The auth wall service is fetched only under the brand flag; elsewhere it stays null,
            // so the check below is always false.
            var authWallService = Flags.IsGalvavio
                ? _serviceProvider.GetRequiredService<IAuthWallService>()
                : null;
            // Runs on every login change. The auth-wall part is marshalled to the UI thread and
            // awaited, so the controller refresh and side panel close finish before the logout
            // steps below. A required auth wall also closes the side panel.
            eventAggregator?.Subscribe<LoginUserChangedEvent>(async _ =>
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    var shouldShowAuthWall = authWallService?.ShouldShowAuthWall() == true;
                    _appController?.RefreshAuthWallState();
                    if (shouldShowAuthWall)
                    {
                        _serviceProvider.GetService<ISidePanelService>()?.CloseAndRestore(false);
                    }
                });

                // Logout-only steps run in order: close the web editor, swap a visible host app
                // for the auth wall, notify the web session, and finally clear the shared cookies
                // so later HTTP requests no longer carry the old session.
                if (!_.LoggedIn)
                {
                    CloseEditor();
                    ShowAuthWallForOpenHostApp();
                    await HandleLogout();
                    _serviceProvider.GetService<CookieContainerHolder>()?.ClearCookies();
                }
            });

            Logger.Trace("App Settings Initialized");
        }

        /// <summary>
        /// Errors from the web-session logout call are logged and swallowed, so the cookie clearing
        /// in the login-change handler still runs.
        /// </summary>
        private async Task HandleLogout()
        {
            try
            {
                await _brandSpecificMethods.HandleWebSessionLogout();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to notify web session logout");
            }
        }


        /// <summary>
        /// Start the Grammar Checking Modules
        /// </summary>
        private void InitializeController()
        {
            // Resolves the controller synchronously on a dedicated STA worker thread, with the
            // extended timeout. If no earlier lookup has resolved IController, its constructor and
            // anything it builds run on that thread rather than the UI thread.
            WorkerThreadFactory.GetThread("MainLtThread", ApartmentState.STA).ExecuteSync(() =>
            {
                _appController = _serviceProvider.GetService<IController>();
                Logger.Trace("Text Active Accessebility init - Check for Paid Subscription");
            }, WorkerThread.ExtendedSyncTimeout, false);

            Logger.Trace("Text Active Accessebility Initialized");
        }

        /// <summary>
        /// The tray window's settings and editor buttons call OpenHostAppSettings and OpenWebEditor
        /// through these actions.
        /// </summary>
        private void InitializeTrayAppWindowViewModel()
        {
            _trayAppWindowViewModel = _serviceProvider.GetService<TrayAppWindowViewModel>();
            _trayAppWindowViewModel.SettingsAction = OpenHostAppSettings;
            _trayAppWindowViewModel.EditorAction = () => { OpenWebEditor(); };

            _trayAppWindowViewModel.PropertyChanged += (o, args) => {
                // Only a change of WinVisibility to Visible passes this guard; other property
                // changes, and the window being hidden, return immediately.
                if (args.PropertyName != nameof(TrayAppWindowViewModel.WinVisibility) || ((TrayAppWindowViewModel)o).WinVisibility != Visibility.Visible) return;
                if (_appController != null && !_appController.CurrentAppSupported())
                {
                    _ = _appController.GetCurrentProcessName() == "DraleDex.Desktop";
                }
            };
            Logger.Trace("Tray Window ViewModel Initialized");
        }

        public void InitializeAnalytics()
        {
            _analytics = _serviceProvider.GetService<IAnalytics>();
            // Refreshes the user properties right after resolving, before any event is tracked
            // during the rest of startup.
            _analytics.RefreshUserProperties();
            Logger.Trace("Analytics Initialized");
        }

        private void InitializeToastNotificationManager()
        {
            try
            {
                // Toast button clicks reach ToastNotificationManagerCompatOnOnActivated through
                // this handler. A registration failure is logged at debug level, and the toasts
                // themselves still show.
                ToastNotificationManagerCompat.OnActivated += ToastNotificationManagerCompatOnOnActivated;
                Logger.Trace("Toast Notification Manager - On Activated Set");
            }
            catch (Exception e)
            {
                Logger.Debug("Could not register on activated listener for ToastNotifications", e);
            }
        }

        private void InitializeOverlay()
        {
            // Overlay is transient, so this creates the single overlay window kept in _overlay;
            // CloseTheApp and the clipboard listener use this same instance.
            _overlay = _serviceProvider.GetService<DraleDex.View.Overlay.Overlay>();
            var overlayOps = _serviceProvider.GetService<IOverlayOps>();
            var assistantSidebar = _serviceProvider.GetService<DraleDex.ViewModels.AssistantSidebar.AssistantSidebarViewModel>();

            // The overlay is shown at startup because RegisterClipboardManager later passes it to
            // the clipboard listener.
            _overlay.Activate();
            _overlay.Show();

            Logger.Trace("Overlay Initialized");
        }

        private void InitializeUpdateCheck()
        {
            var updateCheckService = _serviceProvider.GetService<UpdateCheckService>();
            // Starts the periodic update check; its up-to-date results come back through the
            // UpToDateEvent delegate to HandleUpToDateEvent.
            updateCheckService.Start();

            Logger.Trace("Update Check Initialized");
        }

        /// <summary>
        /// Only logs; no hook is registered from here.
        /// </summary>
        private void RegisterMouseHook()
        {
            Logger.Trace("Mouse Hook will be registered by Controller");
        }

        private void InitializeTrayAppWindow()
        {
            // TrayAppWindow is a singleton, so this is the instance CloseTheApp closes later.
            _trayAppWindow = _serviceProvider.GetService<TrayAppWindow>();
            _trayAppWindow.Activate();
            Logger.Trace("Tray Window Initialized");
        }

        private void InitializeFloatingWidget()
        {
            var overlayService = _serviceProvider.GetService<FloatingWidget>();
            var overlayViewModel = _serviceProvider.GetService<FloatingWidgetViewModel>();
            var assistantSidebar = _serviceProvider.GetService<AssistantSidebarViewModel>();
            // The floating widget singleton is activated here so it can act as Owner for assistant
            // sidebars; without it the method returns without doing anything.
            if (overlayService == null) return;
            overlayService.Show();
            overlayService.Activate();
        }

        /// <summary>
        /// Makes the overlay the cursor window's owner, so the overlay must already be created; the
        /// window is a brand-only singleton and is null elsewhere.
        /// </summary>
        private void InitializeAICursor()
        {
            var aiCursorWindow = _serviceProvider.GetService<AICursorWindow>();
            if (aiCursorWindow == null)
            {
                Logger.Error("InitializeAICursor - AICursorWindow service is NULL!");
                return;
            }
            
            aiCursorWindow.Owner = _overlay;
            aiCursorWindow.Activate();
            aiCursorWindow.Show();
            
            Logger.Trace("AI Cursor Initialized");
        }

        private void InitializeAutomation()
        {
            _automation = _serviceProvider.GetService<IAutomation>();
            // Automation is started before the side panel is initialized and before the
            // enabled-app list is pushed to it.
            _automation.Start();
            _serviceProvider.GetRequiredService<ISidePanelService>().Initialize();
            Logger.Trace("Side Panel Initialized");

            Logger.Trace("Automation Initialized");

            // Must follow the assignment of _automation above, since RefreshEnabledApplications
            // does nothing while that field is null.
            RefreshEnabledApplications();
            Logger.Trace("Automation - Refreshed Enabled Apps");
        }

        /// <summary>
        /// Returns early when either the bridge or the data handler is missing, which is always the
        /// case without the brand flag.
        /// </summary>
        private void InitializeBridgeDataHandling()
        {
            var bridge = _serviceProvider.GetService<IWebAppBridgeService>();
            var dataHandler = _serviceProvider.GetService<IDataHandler>();
            if (bridge == null || dataHandler == null) return;

            // Every payload the bridge reads is forwarded as device ID, token and UTM to the data
            // handler; the browser name is ignored here.
            bridge.PayloadReceived += (payload, _) =>
            {
                dataHandler.HandleReceivedData(payload.DeviceId, payload.Token, payload.Utm);
            };

            Logger.Trace("Bridge Data Handling Initialized");
        }

        /// <summary>
        /// Attaches analytics to the three bridge events; the payload handler here is in addition
        /// to the one in InitializeBridgeDataHandling.
        /// </summary>
        private void InitializeBridgeAnalytics()
        {
            var bridge = _serviceProvider.GetService<IWebAppBridgeService>();
            if (bridge == null) return;

            bridge.PageEstablished += browser => {
                TrackBridgeStatus("webpage-open-established", browser);
            };

            // Records only whether each field was present, as booleans, never the values
            // themselves.
            bridge.PayloadReceived += (payload, browser) => {
                TrackBridgeStatus("data-sourced", browser, new Dictionary<string, object> {
                    ["device_id_present"] = payload.HasDeviceId,
                    ["login_credentials_present"] = payload.HasToken,
                    ["utm_source_present"] = payload.HasUtmSource,
                    ["utm_medium_present"] = payload.HasUtmMedium,
                    ["utm_campaign_present"] = payload.HasUtmCampaign,
                    ["utm_content_present"] = payload.HasUtmContent,
                    ["utm_term_present"] = payload.HasUtmTerm
                });
            };

            // Session ends without a mapped failure reason are not tracked at all.
            bridge.SessionEnded += (reason, browser) => {
                var failureReason = GetBridgeFailureReason(reason);
                if (failureReason == null) return;

                TrackBridgeStatus("data-source-failed", browser, new Dictionary<string, object> {
                    ["reason"] = failureReason
                });
            };

            Logger.Trace("Bridge Analytics Initialized");
        }

        /// <summary>
        /// Maps three end reasons to analytics strings; every other reason yields null, which makes
        /// the SessionEnded handler skip tracking.
        /// </summary>
        private static string GetBridgeFailureReason(BridgeSessionEndReason reason)
        {
            return reason switch {
                BridgeSessionEndReason.Timeout => "nothing-found",
                BridgeSessionEndReason.ParseFailed => "parse-failed",
                BridgeSessionEndReason.UiaReadError => "uia-read-error",
                _ => null
            };
        }

        private void TrackBridgeStatus(string action, string browserProcessName, Dictionary<string, object> properties = null)
        {
            _analytics.TrackAction(
                category: "status_tracker",
                action: action,
                source: "uia-connection",
                appState: "system",
                product: string.Equals(browserProcessName, "msedge", StringComparison.OrdinalIgnoreCase) ? "edge" : "chrome",
                data: properties);
        }

        private void InitializeNotifyIconHelper()
        {
            _notifyIconHelper = _serviceProvider.GetService<TrayIcon>();
            _notifyIconHelper.OnEditorClicked += () => { OpenWebEditor(); };
            _notifyIconHelper.OnSettingsClicked += OpenHostAppSettings;
            // The "AI Chat" item (brand flag and insider mode) opens the host app on its chat tab
            // without a starting prompt.
            _notifyIconHelper.OnAiChatClicked += () => OpenHostAppChat(string.Empty);
            _notifyIconHelper.OnSendFeedbackClicked += StartSendFeedback;
            _notifyIconHelper.OnExitClicked += CloseTheApp;
            // Handlers are attached before Init, so they are in place before the icon starts
            // raising events.
            _notifyIconHelper.Init();

            // The stored insider mode is applied right away, which refreshes the enabled
            // applications.
            var insiderMode = _appSettingsContext.GetInsiderMode();
            HandleTriggerInsiderMode(insiderMode);
            Logger.Trace($"Notify Icon Initialized - Insider Mode={insiderMode}");
        }

        private void RegisterHotKey()
        {
            // The editor hot key is only used without the brand flag; under Galvavio nothing is
            // registered.
            if (Flags.IsGalvavio) return;

            var hotKeyManager = _serviceProvider.GetService<IHotKeyManager>();
            var shortcutEnabled = _appSettingsContext.GetEditorShortcutEnabled();
            if (shortcutEnabled)
            {
                // The hot key is enabled only when the setting allows it, using the stored key
                // combination.
                hotKeyManager.EnableHotKey(_appSettingsContext.GetEditorShortcutKey());
            }
            Logger.Trace($"Hot Key Initialized - Enabled={shortcutEnabled}");
        }

        private void RegisterClipboardManager()
        {
            _clipboardTool = _serviceProvider.GetService<DraleDex.Clipboard.ClipboardTool>();
            // The listener is registered against the overlay window, so InitializeOverlay must run
            // first.
            _clipboardTool.RegisterClipboardListener(_overlay);
            Logger.Trace("Clipboard Manager Initialized");
        }

        /// <summary>
        /// Resolving the singleton constructs it; nothing else is called here. A failing
        /// constructor is logged rather than stopping interproduct startup.
        /// </summary>
        private void InitializeProductStateManager()
        {
            try
            {
                if (_serviceProvider.GetService<IProductStateManager>() != null)
                {
                    Logger.Trace("Product State Manager initialized");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to initialize Product State Manager");
            }
        }

        /// <summary>
        /// Opens the localized link for the given app when the brand provides one; a null link set
        /// opens nothing.
        /// </summary>
        private void OpenEnhanceUserExperienceLink(string appName)
        {
            var links = _brandSpecificMethods.GetEnhanceUserExperienceLinksPerApp(appName);
            if (links != null)
            {
                CommonMethods.OpenUrl(links.GetLocalizedLink());
            }
        }

        private void ToastNotificationManagerCompatOnOnActivated(ToastNotificationActivatedEventArgsCompat eventArgs)
        {
            try
            {
                // Toast buttons carry their action as an argument. Toasts without an "action"
                // argument, or with an unknown action, are ignored.
                var args = ToastArguments.Parse(eventArgs.Argument);
                if (!args.Contains("action")) return;

                switch (args["action"])
                {
                    case "showUserExperienceEnhancement":
                        if (args.Contains("appName"))
                        {
                            _analytics.TrackEvent("user_experience_guide_opened", "toast_notification", "system", args["appName"], "", null, null);
                            OpenEnhanceUserExperienceLink(args["appName"]);
                        }
                        break;
                    // Triggered by the update toast from SendUpdateNotification. The restart flag
                    // is set before CloseTheApp, which checks it after shutdown and relaunches
                    // through the protocol URL.
                    case "update":
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Flags.RestartApplication = true;
                            CloseTheApp();
                        });
                        break;
                    // Triggered by the session-expired toast and opens the brand login page in the
                    // browser.
                    case "login":
                        CommonMethods.OpenUrl(_brandSpecificConstants.LoginUrl);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed parsing ToastNotificationActivatedEventArgsCompat", ex);
            }
        }

        /// <summary>
        /// Refreshes the extension install states before showing the host app, so the window opens
        /// on current data. IProductStateManager is registered only under the brand flag, and
        /// otherwise GetRequiredService throws, which the catch logs.
        /// </summary>
        private async Task HandleExtensionRedirectAsync(string actionSource)
        {
            try
            {
                await _serviceProvider.GetRequiredService<IProductStateManager>().RefreshInstallationStatesAsync();
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    ShowHostAppWindow(trackActionSource: actionSource, topmost: true);
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error handling extension redirect");
            }
        }

        /// <summary>
        /// Opening the desired application page/window from url call
        /// </summary>
        public void HandleUriArguments(string[] args, bool onAppStartup)
        {
            Uri activationUri = null;

            foreach (string arg in args)
            {
                if (arg.Length > 0 && Uri.IsWellFormedUriString(arg, UriKind.Absolute) && arg.StartsWith(_brandSpecificConstants.UriProtocolName))
                {
                    activationUri = new Uri(arg);
                }
            }

                // Hosts are checked in order: login, extension redirect and forced restart have
                // their own handling, and anything else goes to NavigateInApp.
                if (activationUri != null)
                {
                    try
                    {
                        // URIs must follow a strict format to prevent potential open redirect issues        
                        string host = activationUri.Host;
                        if (host.EqualTo("login"))
                        {
                            // Only the query string is passed on; the brand methods read the login
                            // user from it.
                            HandleLoginParameter(activationUri.Query);
                        }
                        else if (host.Trim().EqualTo("extensionRedirect".ToLower()))
                        {
                            // Fire-and-forget; the async method catches and logs its own errors.
                            _ = HandleExtensionRedirectAsync("clicked-back-to-desktop");
                        }
                        else if (host.EqualTo("forcedRestart".ToLower()))
                        {
                            //do-nothing
                        }
                        else
                        {
                            // Trailing slashes are trimmed before matching, so a settings link
                            // with or without a final slash reaches the same branch.
                            string url = activationUri.AbsoluteUri.TrimEnd('/');
                            NavigateInApp(url);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Handle URI arguments error: " + ex.Message);
                    }
                }
                else if (args.Length != 0 && args[0].EndsWith(".dll") && !onAppStartup)
                {
                    ShowHostAppWindow(trackActionSource: "-", topmost: true);
                }
                
        }

        /// <summary>
        /// Pushes the current enabled-app list from settings to automation; called at startup, on
        /// the EnabledAppsChanged delegate and event, and when insider mode is toggled.
        /// </summary>
        private void RefreshEnabledApplications()
        {
            if (_automation == null) return;
            _automation.RefreshEnabledApplications(_serviceProvider.GetService<IAppSettings>().GetEnabledApps());
        }

        private void NavigateInEditor(string destination = "")
        {
            ShowWebEditor(destination);
        }

        /// <summary>
        /// Clears the sidebar and overlay first, then queues the copy on the dispatcher, so the
        /// text is captured after the app's own UI is out of the way; the ClipboardTextCallback
        /// registered in Initialize can then route that text to the editor.
        /// </summary>
        private void HandleHotKey()
        {
            _analytics.TrackEvent("executed_shortcut", "user", "user", "", "", null, null);
            HideAssistantSidebar();
            _appController?.CleanOverlay(true);
            Application.Current.Dispatcher.BeginInvoke(() => { _clipboardTool.CopyTextAndSend(); });
        }

        private void HandleUpdateRedLineAreaVisibility(bool visibility, string errorId = null)
        {
            _serviceProvider.GetService<IOverlayOps>()?.UpdateRedLineAreaVisibility(visibility, errorId);
        }

        private void HandleCloseErrorCard(bool ignoreCloseActionTracking)
        {
            _serviceProvider.GetService<IErrorCardOps>()?.CloseErrorCard(ignoreCloseActionTracking);
        }

        private void HandleClearSentenceHighlights()
        {
            _serviceProvider.GetService<IOverlayOps>()?.ClearSentenceHighlights();
        }

        /// <summary>
        /// The enabled flag is not read; any toggle simply re-reads the enabled apps from settings.
        /// </summary>
        private void HandleTriggerInsiderMode(bool enabled)
        {
            RefreshEnabledApplications();
        }

        /// <summary>
        /// Handling the login parameter received from the url
        /// </summary>
        private async void HandleLoginParameter(string query)
        {
            try
            {
                await _brandSpecificMethods.SetLoginUserFromQuery(query);
                await _brandSpecificMethods.ReloadPremiumState();
                if (Flags.ShowEditorWindow)
                {
                    OpenWebEditor();
                    Flags.ShowEditorWindow = false;
                }
                else
                {
                                        // On a Galvavio first run this stays silent while the
                                        // installed-tracked flag is unset, because of the gate in
                                        // ShowHostAppWindow.
                                        ShowHostAppWindow(topmost: true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message + (ex.InnerException?.ToString()));
            }
        }

        /// <summary>
        /// Start the Interproduct Communication service
        /// </summary>
        private async Task StartInterproductCommunication()
        {
            InitializeProductStateManager();
            var ipcHost = _serviceProvider.GetRequiredService<IInterproductCommunicationHost>();
            // The awaited start completes asynchronously; the caller in AppOnStartup does not wait
            // for it.
            await ipcHost.StartAsync(5786);

            Logger.Debug("Interproduct Communication started");
        }

        private void SubscribeToEvents()
        {
            var eventAggregator = _serviceProvider.GetService<IEventAggregator>();
            if (eventAggregator == null) return;

            // Keeps automation in sync whenever the enabled-app list changes.
            eventAggregator.Subscribe<EnabledAppsChangedEvent>(_ =>
            {
                RefreshEnabledApplications();
            });

            // When another application window comes into focus, the sidebar is hidden and the
            // overlay is cleaned.
            eventAggregator.Subscribe<AppWindowInFocusEvent>(_ =>
            {
                HideAssistantSidebar();
                _appController?.CleanOverlay(true);
            });

            eventAggregator.Subscribe<LoginCredentialsReceivedEvent>(HandleLoginCredentialsReceived);

            eventAggregator.Subscribe<ExtensionRedirectEvent>(evt =>
            {
                // Same refresh-and-show path as the extension redirect link, with a different
                // analytics source.
                _ = HandleExtensionRedirectAsync("extension-install-redirect");
            });
        }

        /// <summary>
        /// Async void handler for IPC credentials. It does nothing when a user is already logged in
        /// or when the token is null or empty.
        /// </summary>
        private async void HandleLoginCredentialsReceived(LoginCredentialsReceivedEvent eventData)
        {
            if (_appSettingsContext.IsUserLoggedIn())
            {
                Logger.Debug("Received login credentials, but skipped processing because the user is already logged-in");
                return;
            }
            try
            {
                // Logs only the token length, never the token itself.
                Logger.Debug($"Handling login credentials from IPC (token length: {eventData.CustomToken?.Length ?? 0})");

                if (!string.IsNullOrEmpty(eventData.CustomToken))
                {
                    await _brandSpecificMethods.SetLoginUserFromToken(eventData.CustomToken);
                    // The host app opens only after the login call succeeds; a failure skips it
                    // and is logged below.
                    ShowHostAppWindow(topmost: true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to log in user from IPC credentials");
            }
        }

        /// <summary>
        ///  Ensures the Device ID is present after application startup
        ///  If already present, does nothing. Otherwise (un-managed browser), 
        ///  opens the login page which listens for the Device ID via the WebAppBridgeService
        /// </summary>
        private void EnsureDeviceIdIsPresent()
        {
            // Don't do anything if already present
            if (_appSettingsContext.HasDeviceId()) return;

            // Another device ID measure in case no browser listened it
            if (!Flags.IsGalvavio)
            {
                _appSettingsContext.GenerateDeviceId();
                return;
            }

            // Background task waits for the Device ID to be present
            Task.Run(async () =>
            {
                try
                {
                    // Runs on a thread-pool thread and opens the login page first; the bridge is
                    // expected to read the device ID from that page and raise
                    // DeviceIdPresentEvent.
                    HandleOpenLoginPage();

                    var eventAggregator = _serviceProvider.GetService<IEventAggregator>();
                    var received = new TaskCompletionSource<bool>();

                    // The handler only completes the TaskCompletionSource; TrySetResult makes
                    // repeated events harmless.
                    Action<DeviceIdPresentEvent> handler = _ => received.TrySetResult(true);
                    eventAggregator?.Subscribe(handler);

                    try
                    {
                        // Wait up to 20s for the device ID to arrive
                        var timeoutTask = Task.Delay(TimeSpan.FromSeconds(20));
                        // Waits for whichever comes first, the event or 20 seconds; the result is
                        // not inspected, because the stored device ID is what decides the next
                        // step.
                        var completed = await Task.WhenAny(received.Task, timeoutTask);

                        // Settings are checked after either outcome. For example, if the event
                        // arrives at 5 seconds with the ID stored, nothing more happens; at 20
                        // seconds with no ID, a fallback ID is generated.
                        if (!_appSettingsContext.HasDeviceId())
                        {
                            Logger.Debug("Device ID not received within timeout, generating new Device ID");
                            _appSettingsContext.GenerateDeviceId();
                            _analytics.TrackAction(category: "ipc", action: "no_device_id_received_fallback", source: "", appState: "system");
                            
                            // The false argument marks the published ID as a generated fallback,
                            // so subscribers can tell it from one that was received.
                            eventAggregator?.Publish<DeviceIdPresentEvent>(new DeviceIdPresentEvent(false)); // False indicates this was generated as fallback
                        }
                    }
                    finally
                    {
                        // Unsubscribing in finally removes the captured handler on both the
                        // timeout and the error path.
                        eventAggregator?.Unsubscribe(handler);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error ensuring Device ID is present: " + ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// Shown when onboarding is skipped. If hide-on-startup is off, the host app opens in
        /// front; otherwise only a short "app started" toast appears.
        /// </summary>
        private static void NotifyAppStartup()
        {
            if (!_appSettingsContext.GetHideWindowOnStartup())
            {
                ShowHostAppWindow(topmost: true);
                return;
            }
            ShowAppStartedToast();
        }

        private static void ShowAppStartedToast()
        {
            // Toast creation is marshalled synchronously to the UI thread; a failure there is
            // logged and does not block startup.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    new ToastContentBuilder()
                        .AddText(LocalizationProvider.GetLocalizedString("AppStartedTitle"))
                        .AddText(LocalizationProvider.GetLocalizedString("AppStartedMessage"))
                        .SetToastDuration(ToastDuration.Short)
                        .Show();
                }
                catch (Exception ex)
                {
                    Logger.Debug("Failed to send App started ToastNotification", ex);
                }
            });
        }


        #region Navigation

        /// <summary>
        /// Queues display on the dispatcher, so callers on any thread can use it. An open
        /// onboarding window takes priority over the launch window.
        /// </summary>
        private static void ShowLaunchWindow(string trackActionSource = "-", bool topmost = false)
        {
            // Under the brand flag nothing is shown until the installed-tracked flag is set;
            // during the first AppOnStartup that happens only in MarkInstalledTracked, so earlier
            // calls return here.
            var isUserApproved = _appSettingsContext.GetAppInstalledTracked();
            if (!isUserApproved && Flags.IsGalvavio) return;
            
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // Check if OnboardingWindow already exists
                var onboardingWindow = Application.Current.Windows.OfType<DraleDex.View.Onboarding.OnboardingWindow>().FirstOrDefault();
                if (onboardingWindow != null)
                {
                    // Show existing OnboardingWindow
                    onboardingWindow.Show();
                    onboardingWindow.Activate();
                    
                    if (topmost)
                    {
                        // Setting Topmost to true and then straight back to false pushes the
                        // window above other windows once without leaving it always on top.
                        onboardingWindow.Topmost = true;
                        onboardingWindow.Topmost = false;
                    }
                    return;
                }

                // Reuses an open LaunchWindow; only when none exists is a new transient one
                // resolved.
                var launchWindow = Application.Current.Windows.OfType<LaunchWindow>().Any()
                    ? Application.Current.Windows.OfType<LaunchWindow>().First()
                    : _serviceProvider.GetService<LaunchWindow>();

                if (launchWindow == null)
                {
                    Logger.Error("LaunchWindow is null, cannot show it.");
                    return;
                }

                // Restores a minimized window before Show, since Show alone leaves it minimized.
                if (launchWindow.WindowState == WindowState.Minimized)
                {
                    launchWindow.WindowState = WindowState.Normal;
                }

                launchWindow.Show();

                if (topmost)
                {
                    launchWindow.Activate();

                    launchWindow.Topmost = true;
                    launchWindow.Topmost = false;
                }

                // Tracked inside the dispatcher callback, so the visit is recorded only when the
                // launch window was actually shown, not for the onboarding or null paths that
                // return earlier.
                _analytics.TrackAction(
                    category: "launch_window_interaction",
                    action: "visited-launch-window-home",
                    source: trackActionSource,
                    appState: "user",
                    product: "",
                    data: null);
            });
        }

        /// <summary>
        /// Opens the host app on its Settings tab, in front.
        /// </summary>
        private void OpenHostAppSettings()
        {
            ShowHostAppWindow(HostAppTab.Settings, topmost: true);
        }

        private void OpenHostAppChat(string initialPrompt)
        {
            var chatViewModel = _serviceProvider.GetService<AiChatViewModel>();
            ShowHostAppWindow(HostAppTab.Chat, topmost: true);

            // Queued at Input priority after ShowHostAppWindow has queued its own work at the
            // default, higher priority, so the chat tab is selected before the prompt is handed to
            // the chat view model.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                chatViewModel?.InitializeChatWithPrompt(initialPrompt);
            }, DispatcherPriority.Input);
        }

        private void OpenHostApp(string trackActionSource, bool topmost) =>
            ShowHostAppWindow(trackActionSource: trackActionSource, topmost: topmost);

        private void OpenHostAppBypassingAuthWall(string trackActionSource, bool topmost)
        {
            ShowHostAppWindow(trackActionSource: trackActionSource, topmost: topmost, bypassAuthWall: true);
        }

        /// <summary>
        /// Central entry point for showing the host app. It hides the undocked sidebar, applies the
        /// first-run gate, then on the dispatcher prefers an open onboarding window, then the auth
        /// wall, and finally reuses or creates the host window. After that come the badge and
        /// banner updates, bringing it to the front, tab selection and analytics.
        /// </summary>
        private static void ShowHostAppWindow(
            HostAppTab? hostAppTab = null,
            string trackActionSource = "-",
            bool topmost = false,
            bool bypassAuthWall = false)
        {
            // Runs synchronously before the gate, so the sidebar is hidden even when the host app
            // itself is not shown.
            HideAssistantSidebar();

            // Same gate as in ShowLaunchWindow: under the brand flag nothing opens until the
            // installed-tracked flag is set.
            var isUserApproved = _appSettingsContext.GetAppInstalledTracked();
            if (!isUserApproved && Flags.IsGalvavio) return;
            
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                // If OnboardingWindow exists use this one
                var onboardingWindow = Application.Current.Windows.OfType<DraleDex.View.Onboarding.OnboardingWindow>().FirstOrDefault();
                // While onboarding is open, every request to open the host app just brings
                // onboarding forward; tab, badge and analytics steps are skipped.
                if (onboardingWindow != null)
                {
                    onboardingWindow.Show();
                    onboardingWindow.Activate();

                    if (topmost)
                    {
                        onboardingWindow.Topmost = true;
                        onboardingWindow.Topmost = false;
                    }
                    return;
                }

                // Check if user should see auth wall (new users without premium access)
                if (!bypassAuthWall && _serviceProvider.GetService<IAuthWallService>()?.ShouldShowAuthWall() == true)
                {
                    ShowAuthWallWindow();
                    return;
                }

                // Fallback to HostApp for existing users or when OnboardingWindow doesn't exist
                var hostAppWindow = System.Linq.Enumerable.Any(Application.Current.Windows.OfType<HostApp>())
                    ? System.Linq.Enumerable.First(Application.Current.Windows.OfType<HostApp>())
                    : _serviceProvider.GetService<HostApp>();

                // The host app is a transient service, and GetService can return null only if it
                // cannot be resolved, which is logged.
                if (hostAppWindow == null)
                {
                    Logger.Error("HostAppWindow is null, cannot show it.");
                    return;
                }

                if (hostAppWindow.WindowState == WindowState.Minimized)
                {
                    hostAppWindow.WindowState = WindowState.Normal;
                }

                if (hostAppWindow.DataContext is HostAppViewModel hostAppVm)
                {
                    // The taskbar badge shows only if the privacy-policy banner has never been
                    // shown and the current time falls within the brand's notice period, bounds
                    // included. For example, a time equal to GracePeriodEnd still counts, and one
                    // second later it does not.
                    var privacyPolicyBannerLastShown = _appSettingsContext.GetPrivacyPolicyBannerAug2026LastShown();
                    var now = DateTime.Now;
                    var isInNoticePeriod = now >= _brandSpecificConstants.NoticePeriodStart && now <= _brandSpecificConstants.GracePeriodEnd;
                    hostAppVm.HasTaskbarBadge = privacyPolicyBannerLastShown == null && isInNoticePeriod;
                }

                hostAppWindow.Show();

                // Motivation content is refreshed on every show, after the window is visible.
                if (hostAppWindow.DataContext is HostAppViewModel hostAppViewModel)
                {
                    hostAppViewModel.Tabs?.Home?.RefreshMotivation();
                }

                // The banner is attempted once per process; _hostAppShownOnce is set whether or
                // not the banner was actually shown.
                if (!_hostAppShownOnce)
                {
                    if (hostAppWindow.DataContext is HostAppViewModel viewModel &&
                        (viewModel.Tabs?.Home?.TryShowPrivacyPolicyBannerAndTrackIfShown() ?? false))
                    {
                        viewModel?.MarkPrivacyBannerShownThisSession();
                    }
                    _hostAppShownOnce = true; // Only show Privacy Policy Banner on first show
                }

                // Bringing the window to the front also clears the overlay first, so overlay
                // markings do not stay drawn over it.
                if (topmost)
                {
                    _appController?.CleanOverlay(true);
                    hostAppWindow.Activate();

                    hostAppWindow.Topmost = true;
                    hostAppWindow.Topmost = false;
                }

                // A requested tab is selected only when the window's DataContext is the expected
                // view model; otherwise the error is logged and the window stays on its current
                // tab.
                if (hostAppTab != null)
                {
                    if (hostAppWindow.DataContext is HostAppViewModel appVm)
                    {
                        appVm.SelectTab(hostAppTab.Value);
                    }
                    else
                    {
                        Logger.Error("HostApp DataContext is not HostAppViewModel, cannot switch tab.");
                    }
                }

                // isFirstLaunch is true only when the caller passed the exact source
                // "navigated-from-onboarding".
                _analytics.TrackAction(
                    category: "app_interaction",
                    action: "visited-app-home",
                    source: trackActionSource,
                    appState: "user",
                    product: "",
                    data: new Dictionary<string, object> { { "isFirstLaunch", trackActionSource.Equals("navigated-from-onboarding") } }
                );
            });
        }

        /// <summary>
        /// Must run on the UI thread because it reads Application.Current.Windows; other callers
        /// queue it with BeginInvoke. An open wall window is reused, otherwise a new transient one
        /// is resolved.
        /// </summary>
        private static void ShowAuthWallWindow()
        {
            var authWallWindow = Application.Current.Windows.OfType<AuthWallWindow>().FirstOrDefault()
                ?? _serviceProvider.GetService<AuthWallWindow>();

            if (authWallWindow == null)
            {
                Logger.Error("AuthWallWindow is null, cannot show it.");
                return;
            }

            if (authWallWindow.WindowState == WindowState.Minimized)
            {
                authWallWindow.WindowState = WindowState.Normal;
            }

            authWallWindow.Show();
            authWallWindow.Activate();
        }

        /// <summary>
        /// Used after logout. It acts only if the auth wall is now required and a host app window
        /// is visible; it then closes that window and opens the wall in its place.
        /// </summary>
        private static void ShowAuthWallForOpenHostApp()
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (_serviceProvider.GetService<IAuthWallService>()?.ShouldShowAuthWall() != true)
                {
                    return;
                }

                var hostAppWindow = Application.Current.Windows.OfType<HostApp>().FirstOrDefault();
                if (hostAppWindow?.IsVisible != true)
                {
                    return;
                }

                hostAppWindow.Close();
                ShowAuthWallWindow();
            });
        }

        private static void ShowOnboardingWindow()
        {
            // isUserApproved is the negation of the installed-tracked flag. On a first run the
            // flag is still unset when AppOnStartup gets here, so the value is true.
            var isUserApproved = !_appSettingsContext.GetAppInstalledTracked();
            var isGalvavioApp = Flags.IsGalvavio;

            // Onboarding is shown only on a Galvavio first run; every other start goes through
            // NotifyAppStartup.
            if (isUserApproved && isGalvavioApp)
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    var onboardingWindow = _serviceProvider.GetRequiredService<OnboardingWindow>();
                    if (onboardingWindow == null)
                    {
                        Logger.Error("OnboardingWindow is null, cannot show it.");
                        return;
                    }

                    onboardingWindow.Show();
                    onboardingWindow.Activate();
                });
            } 
            else NotifyAppStartup();
        }

        /// <summary>
        /// Opens the brand feedback page. Without the brand flag a query string of Base64-encoded
        /// diagnostics is appended: OS, app version, OS version, UI culture, preferred languages,
        /// language variants, device ID, and the user name when logged in.
        /// </summary>
        private static void StartSendFeedback()
        {
            try
            {
                string queryString = "";

                if (!Flags.IsGalvavio)
                {
                    // Every value is encoded separately with Base64Encode before being added. A
                    // null app version makes the encoder throw, which the outer catch logs, and
                    // then no form is opened.
                    NameValueCollection collection = new();
                    collection.Add("os", Base64Encode("windows"));
                    collection.Add("av", Base64Encode(Assembly.GetExecutingAssembly().GetName().Version?.ToString()));
                    collection.Add("sv", Base64Encode(Environment.OSVersion.ToString()));
                    collection.Add("osl", Base64Encode(CultureInfo.InstalledUICulture.Name));

                    // Four variant IDs are joined with ", " in a fixed order: English, German,
                    // Portuguese, Catalan.
                    string[] languageVariants = [
                        _appSettingsContext.GetLanguageVariantEnglish().LanguageVariantId,
                        _appSettingsContext.GetLanguageVariantGerman().LanguageVariantId,
                        _appSettingsContext.GetLanguageVariantPortuguese().LanguageVariantId,
                        _appSettingsContext.GetLanguageVariantCatalan().LanguageVariantId
                    ];

                    var preferredLanguages = new List<string>();
                    _appSettingsContext.GetAllPreferredLanguages().ForEach(e => { preferredLanguages.Add(e.LanguageId); });
                    collection.Add("pl", Base64Encode(string.Join(", ", preferredLanguages)));

                    collection.Add("lv", Base64Encode(string.Join(", ", languageVariants)));
                    collection.Add("uid", Base64Encode(string.Join(", ", _appSettingsContext.GetDeviceId())));
                    // The user name is added only for a logged-in user.
                    if (_appSettingsContext.IsUserLoggedIn())
                    {
                        collection.Add("eml", Base64Encode(_appSettingsContext.GetLoginUser().UserName));
                    }
                    queryString = collection.ToQueryString();
                }

                // With the brand flag the query string stays empty and the bare feedback URL is
                // opened.
                var url = _brandSpecificConstants.FeedbackUrl + queryString;
                Logger.Info(url);
                CommonMethods.OpenUrl(url);

                _analytics.TrackEvent("opened_feedback_form", "tray_window", "user", "", "", null, null);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to launch Feedback form", ex);
            }
        }

        public void NavigateToWordAddInInstallation()
        {
            CommonMethods.OpenUrl(_brandSpecificConstants.WordAddInUrl);
        }

        /// <summary>
        /// Encodes the string as UTF-8 and then Base64. For example "windows" becomes
        /// "d2luZG93cw==". A null input throws from GetBytes.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Only settings links are handled: a URL starting with the protocol name followed by
        /// "://settings" opens the Settings tab; any other URL is ignored.
        /// </summary>
        private void NavigateInApp(string url)
        {
            if (url.StartsWith(_brandSpecificConstants.UriProtocolName + "://settings"))
            { 
                ShowHostAppWindow(HostAppTab.Settings);
            }
        }

        private void GoToEditor()
        {
            OpenWebEditor();
        }

        /// <summary>
        /// Only the first not-up-to-date report produces a toast, and up-to-date reports never do.
        /// </summary>
        private void HandleUpToDateEvent(bool upToDate)
        {
            if (!_updateNotified && !upToDate)
            {
                SendUpdateNotification();
            }
        }

        private void SendUpdateNotification()
        {
            // Set before the dispatcher call, so a failing toast is still counted as sent and is
            // not retried.
            _updateNotified = true;
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // The toast's button carries action=update, which
                    // ToastNotificationManagerCompatOnOnActivated turns into a restart through
                    // CloseTheApp.
                    new ToastContentBuilder()
                        .AddText(LocalizationProvider.GetLocalizedString("UpdateAvailable"))
                        .AddButton(new ToastButton()
                            .SetContent(LocalizationProvider.GetLocalizedString("Update"))
                            .AddArgument("action", "update")
                        )
                        .Show();
                }
                catch (Exception ex)
                {
                    Logger.Debug("Failed to send update ToastNotification", ex);
                }
            });
        }

        /// <summary>
        /// Tracks the invalidated session and shows a toast whose button carries action=login,
        /// which opens the login page when clicked.
        /// </summary>
        private void SendSessionInvalidatedNotification()
        {
            _analytics.TrackEvent("invalidated_session", "lifecycle", "system", "", "", null, null);
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    new ToastContentBuilder()
                        .AddText(LocalizationProvider.GetLocalizedString("SessionExpired"))
                        .AddButton(new ToastButton()
                            .SetContent(LocalizationProvider.GetLocalizedString("LogIn"))
                            .AddArgument("action", "login")
                        )
                        .Show();
                }
                catch (Exception ex)
                {
                    Logger.Debug("Failed to send session invalidated ToastNotification", ex);
                }
            });
        }

        private void  ShowLoginSignUp(bool showEditor = false)
        {
            // Records whether the editor should open after login; HandleLoginParameter reads this
            // flag when the login link comes back.
            Flags.ShowEditorWindow = showEditor;
            var loginWindow = (Window) _serviceProvider.GetRequiredService<LoginSignUp>();
            loginWindow.Activate();
            loginWindow.Show();

            _analytics.TrackEvent("opened_login_sign_up", "editor", "system", "", "", null, null);
        }

        private void OpenSettingsDefault()
        {
            OpenSettings();
        }

        private void HandleOpenLaunchWindow(string trackActionSource, bool topmost)
        {
            ShowLaunchWindow(trackActionSource, topmost);
        }

        /// <summary>
        /// Opens the settings window on a given tab index; OpenSettingsAccountTab passes 3 for the
        /// account tab. The opened_settings event is tracked immediately, before the queued window
        /// work runs.
        /// </summary>
        private static void OpenSettings(int tabSelectedIndex = 0)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
             {
                 var settingsWindow = System.Linq.Enumerable.Any(Application.Current.Windows.OfType<AppSetting>()) ?
                     System.Linq.Enumerable.First(Application.Current.Windows.OfType<AppSetting>()) :
                     _serviceProvider.GetService<AppSetting>();

                 // A minimized window is only restored; the tab is not changed and Show and
                 // Activate are not called on that path.
                 if (settingsWindow.WindowState == WindowState.Minimized)
                 {
                     settingsWindow.WindowState = WindowState.Normal;
                 }
                 else
                 {
                     // The tab index is applied before the window is shown.
                     var viewModel = ((AppSetting)settingsWindow).DataContext as AppSettingViewModel;
                     viewModel.SelectedTabIndex = tabSelectedIndex;
                     settingsWindow.Show();
                     settingsWindow.Activate();
                     if (viewModel == null) return;
                     viewModel.CheckForUserLogin();
                 }
             });

            _analytics.TrackEvent("opened_settings", "tray_window", "user", "", "", null, null);
        }

        /// <summary>
        /// Closes the first open web editor, if any; queued on the dispatcher, so it can be called
        /// from the login-change handler.
        /// </summary>
        private static void CloseEditor()
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                if (System.Linq.Enumerable.Any(Application.Current.Windows.OfType<WebEditor>()))
                {
                    System.Linq.Enumerable.First(Application.Current.Windows.OfType<WebEditor>()).Close();
                }
            });
        }

        public void OpenWebEditor()
        {
            OpenWebEditorWithParameter(string.Empty, false);
        }

        /// <summary>
        /// Entry point for editor text, including text from the clipboard callback. Under the brand
        /// flag it returns without doing anything. Logged-out users get the login window with
        /// ShowEditorWindow set, so the editor opens after login.
        /// </summary>
        public void OpenWebEditorWithParameter(string text, bool isHtml)
        {
            // Cleared first so that an older pending request to open the editor after login does
            // not fire later.
            Flags.ShowEditorWindow = false;
            if(Flags.IsGalvavio) return;

            // Text is posted to the editor view model before the window is shown; empty text skips
            // the post.
            if (!string.IsNullOrEmpty(text))
            {
                SendParamToEditor(text, isHtml);
            }
            if (_appSettingsContext.IsUserLoggedIn())
            {
                ShowWebEditor("");
                // With empty text the editor opens without sending anything; otherwise SendText
                // pushes the posted text.
                if (text.Equals(string.Empty)) return;
                _serviceProvider.GetService<WebEditorViewModel>().SendText();
            }
            else ShowLoginSignUp(true);
        }

        private void ShowWebEditor(string destination = "")
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var webEditor = System.Linq.Enumerable.Any(Application.Current.Windows.OfType<WebEditor>()) ?
                    System.Linq.Enumerable.First(Application.Current.Windows.OfType<WebEditor>()) : _serviceProvider.GetService<WebEditor>();

                // Sets visibility before Show and makes sure the view model has a default source
                // loaded.
                webEditor.Visibility = Visibility.Visible;
                _serviceProvider.GetService<WebEditorViewModel>()?.EnsureDefaultSource();

                webEditor.Show();
                webEditor.Activate();
                webEditor.Focus();

                // Any non-normal state, minimized or maximized, is reset to normal.
                if (webEditor.WindowState != WindowState.Normal)
                {
                    webEditor.WindowState = WindowState.Normal;
                }

                // A blank or whitespace destination keeps the editor on its current page.
                if (!string.IsNullOrWhiteSpace(destination))
                {
                    _serviceProvider.GetService<WebEditorViewModel>()?.GoToPage(destination);
                }
            });

            // Tracked outside the dispatcher callback, right after queuing, so the event is sent
            // even before the editor window appears.
            _analytics.TrackEvent("opened_editor", "editor", "user", "", destination);
        }

        #region Assistant Sidebar

        /// <summary>
        /// Only available with the brand flag. When the auth wall is required, the wall is shown
        /// instead. Otherwise the closed flag is cleared, which lets GetAssistant create a sidebar
        /// again, and the side panel service toggles the panel.
        /// </summary>
        public void OpenAssistantSidebar(string actionSource, AssistantSidebarTab? targetTab = null)
        {
            if (!Flags.IsGalvavio) return;

            if (_serviceProvider.GetService<IAuthWallService>()?.ShouldShowAuthWall() == true)
            {
                Application.Current.Dispatcher.BeginInvoke(ShowAuthWallWindow);
                return;
            }

            _assistantSidebarClosed = false;
            _serviceProvider.GetService<ISidePanelService>()?.Toggle(actionSource, targetTab);
        }

        /// <summary>
        /// The docked panel, if any, as owned by the side panel service. The sidebar lookups
        /// exclude it, so only undocked sidebars are hidden or restored here.
        /// </summary>
        private static AssistantSidebar DockedSidePanel =>
            _serviceProvider?.GetService<ISidePanelService>()?.DockedPanel as AssistantSidebar;

        /// <summary>
        /// Returns the open undocked sidebar, owned by the floating widget. Only when none is open
        /// does it create one, and then only if createIfMissing is true and the user has not closed
        /// the last one.
        /// </summary>
        private AssistantSidebar GetAssistant(bool createIfMissing)
        {
            var dockedPanel = DockedSidePanel;
            var sidebar = Application.Current.Windows
                .OfType<AssistantSidebar>()
                .FirstOrDefault(window => window != dockedPanel);
            // An existing sidebar is adopted: cached, marked open, and re-parented to the floating
            // widget if its owner differs.
            if (sidebar != null)
            {
                _assistantSidebar = sidebar;
                _assistantSidebarClosed = false;

                var overlay = _serviceProvider.GetService<FloatingWidget>();
                if (overlay != null && !ReferenceEquals(sidebar.Owner, overlay))
                {
                    sidebar.Owner = overlay;
                }

                return sidebar;
            }

            if (!createIfMissing)
            {
                return null;
            }

            // Once the user has closed the sidebar, nothing is recreated until
            // OpenAssistantSidebar clears the flag.
            if (_assistantSidebarClosed)
            {
                return null;
            }

            try
            {
                var createdSidebar = _serviceProvider.GetRequiredService<AssistantSidebar>();
                // The handler resets the cache and sets the closed flag, so
                // RestoreAssistantSidebar and ShowAssistantSidebar do not reopen a window the user
                // dismissed, and it tracks the close.
                createdSidebar.Closed += (_, _) =>
                {
                    Logger.Debug("AssistantSidebar Closed by user");
                    _assistantSidebarClosed = true;
                    _assistantSidebar = null;
                    _analytics.TrackAction("assistant_interaction", "closed-assistant", "clicked-close");
                };

                var overlay = _serviceProvider.GetService<FloatingWidget>();
                if (overlay != null)
                {
                    // Owning the sidebar by the floating widget ties its minimizing and z-order to
                    // that window.
                    createdSidebar.Owner = overlay;
                }
                
                // Store the sidebar instance and set the flag
                _assistantSidebar = createdSidebar;
                _assistantSidebarClosed = false;

                return createdSidebar;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to create AssistantSidebar via DI");
                return null;
            }
        }

        /// <summary>
        /// Safe to call from any thread: off the UI thread it re-enters itself synchronously at
        /// Send priority, so the caller returns only after the sidebar is hidden. It hides rather
        /// than closes, so the window and its state are kept.
        /// </summary>
        private static void HideAssistantSidebar()
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(HideAssistantSidebar, DispatcherPriority.Send);
                return;
            }

            var dockedPanel = DockedSidePanel;
            var sidebar = Application.Current.Windows
                .OfType<AssistantSidebar>()
                .FirstOrDefault(window => window != dockedPanel);
            sidebar?.Hide();
        }

        /// <summary>
        /// Shows the undocked sidebar near the floating widget, creating it if allowed, then
        /// activates it and tracks the open. Like the hide method, it marshals itself synchronously
        /// onto the UI thread.
        /// </summary>
        private void ShowAssistantSidebar(string actionSource, bool repositionNearOwner = true, bool createIfMissing = true)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() => {
                    ShowAssistantSidebar(actionSource, repositionNearOwner, createIfMissing);
                }, DispatcherPriority.Send);
                return;
            }

            // Null covers three cases: no sidebar with createIfMissing false, a sidebar the user
            // closed, or a failed creation.
            var sidebar = GetAssistant(createIfMissing: createIfMissing);
            if (sidebar is null)
            {
                Logger.Debug("ShowAssistantSidebar: no assistant instance and createIfMissing=false -> nothing to do");
                return;
            }

            var overlayRef = _serviceProvider.GetRequiredService<FloatingWidget>();
            if (!ReferenceEquals(sidebar.Owner, overlayRef))
            {
                sidebar.Owner = overlayRef;
            }

            // Toggling Topmost from false to true makes WPF apply topmost again, which lifts the
            // sidebar above other topmost windows.
            sidebar.Topmost = false;
            sidebar.Topmost = true;

            sidebar.WindowStartupLocation = WindowStartupLocation.Manual;

            // Placement is manual, so repositioning near the floating widget happens only when
            // asked; otherwise the sidebar keeps its last position.
            if (repositionNearOwner)
            {
                Common.Helpers.WindowPlacementHelper.PlaceNearTarget(
                    sidebar,
                    overlayRef
                    );
            }

            // Show is skipped for an already visible sidebar, while Activate still runs to give it
            // focus.
            if (!sidebar.IsVisible)
                sidebar.Show();

            sidebar.Activate();
            _analytics.TrackAction("assistant_interaction", "opened-grammar-assistant", actionSource);
        }

        /// <summary>
        /// Forwards the error to the controller, which must already be initialized.
        /// </summary>
        private void HandleScrollAndHighlightErrorInText(MainError error)
        {
            _appController.FocusErrorInDocument(error);
        }

        /// <summary>
        /// Like ShowAssistantSidebar but never creates a window and does not activate it or track
        /// anything; with no open undocked sidebar it just returns.
        /// </summary>
        private void RestoreAssistantSidebar(bool repositionNearOwner = false)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() => {
                    RestoreAssistantSidebar(repositionNearOwner);
                }, DispatcherPriority.Send);
                return;
            }

            var sidebar = GetAssistant(false);
            if (sidebar is null)
            {
                return;
            }

            var overlayRef = _serviceProvider.GetRequiredService<FloatingWidget>();
            if (!ReferenceEquals(sidebar.Owner, overlayRef))
            {
                sidebar.Owner = overlayRef;
            }

            // Topmost is set before placement and then toggled again after it, so the sidebar sits
            // above other topmost windows at its final position.
            sidebar.Topmost = true;

            sidebar.WindowStartupLocation = WindowStartupLocation.Manual;

            if (repositionNearOwner)
            {
                Common.Helpers.WindowPlacementHelper.PlaceNearTarget(
                    sidebar,
                    overlayRef
                    );
            }

            sidebar.Topmost = false;
            sidebar.Topmost = true;

            if (!sidebar.IsVisible)
                sidebar.Show();
        }
        #endregion

        /// <summary>
        /// Posts text to the web editor view model; WebEditorViewModel is a singleton, so the later
        /// SendText call reads the same instance.
        /// </summary>
        private void SendParamToEditor(string text, bool isHtml)
        {
            _serviceProvider.GetService<WebEditorViewModel>().PostText(text, isHtml);
        }

        /// <summary>
        /// Opens the settings window showing the Account Tab
        /// </summary>
        private void OpenSettingsAccountTab()
        {
            // Clears the pending request to show settings before opening the account tab.
            Flags.ShowSettingsWindow = false;
            // Index 3 selects the account tab in the settings window.
            OpenSettings(3);
        }

        private void HandleOpenLoginPage()
        {
            CommonMethods.OpenUrl(_brandSpecificConstants.LoginUrl);
        }

        private void HandleOpenSignUpPage()
        {
            CommonMethods.OpenUrl(_brandSpecificConstants.SignUpUrl);
        }

        /// <summary>
        /// The one-argument form passes an empty active app, so no active_app property is tracked.
        /// </summary>
        private void HandleOpenPremium(string referrer)
        {
            HandleOpenPremium(referrer, string.Empty);
        }

        /// <summary>
        /// Uses the brand's upgrade URL rather than the premium URL, but tracks the same
        /// premiumLinkClicked event with no active app.
        /// </summary>
        private void HandleOpenUpgrade(string referrer)
        {
            CommonMethods.OpenUrl(_brandSpecificMethods.GetUpgradeUrl(referrer));
            TrackPremiumLinkClicked(referrer, string.Empty);
        }

        /// <summary>
        /// Opens the upgrade to premium page
        /// </summary>
        private void HandleOpenPremium(string referrer, string activeApp)
        {
            // Opens the premium page for the referrer and then records the click with the active
            // app, if any.
            CommonMethods.OpenUrl(_brandSpecificMethods.GetPremiumUrl(referrer));
            TrackPremiumLinkClicked(referrer, activeApp);
        }

        /// <summary>
        /// Tracks premiumLinkClicked event
        /// </summary>
        /// <param name="referrer">Referrer description</param>
        private void TrackPremiumLinkClicked(string referrer, string activeApp)
        {
            // Every click carries the referrer and a fixed product source value.
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                { "productReferrer", referrer },
                { "productSource", "windows-app-active" }
            };

            // active_app is added only when non-blank; for example "word" adds it and "   " does
            // not.
            if (!string.IsNullOrWhiteSpace(activeApp))
                properties.Add("active_app", activeApp);

            _analytics.TrackCustom("premiumLinkClicked", properties);
        }

        /// <summary>
        /// Reports which window hosts the chat web view. It runs synchronously on the dispatcher
        /// and returns "host-app", "assistant-sidebar", another window's type name, or an empty
        /// string when nothing matches or there is no application.
        /// </summary>
        private string HandleGetCurrentWebViewOwnerName()
        {
            string currentApp = string.Empty;
            Application.Current?.Dispatcher.Invoke(() => {
                var chatViewModel = _serviceProvider.GetService<AiChatViewModel>();
                // The window containing the chat web view decides first; a web view not yet placed
                // in a window falls through to the visibility checks.
                if (chatViewModel?.webView is not null)
                {
                    var targetWindow = Window.GetWindow(chatViewModel.webView);
                    if (targetWindow is not null)
                    {
                        if (targetWindow is HostApp)
                        {
                            currentApp = "host-app";
                        }
                        else if (targetWindow is AssistantSidebar)
                        {
                            currentApp = "assistant-sidebar";
                        }
                        else
                        {
                            currentApp = targetWindow.GetType().Name;
                        }
                        return;
                    }
                }

                // Fallback: determine visible ChatWindow owner
                var assistantSidebar = Application.Current.Windows.OfType<AssistantSidebar>().FirstOrDefault(window => window.IsVisible);
                // Without a web view owner, a visible sidebar wins over a visible host app.
                if (assistantSidebar is not null)
                {
                    currentApp = "assistant-sidebar";
                    return;
                }

                var hostApp = Application.Current.Windows.OfType<HostApp>().FirstOrDefault(window => window.IsVisible);
                if (hostApp is not null)
                {
                    currentApp = "host-app";
                    return;
                }

            });
            return currentApp;
        }
        #endregion

        /// <summary>
        /// Is user paid subscription
        /// </summary>
        private Task<bool> LoadPremiumState()
        {
            // Asks the core checker for the paid subscription state; only reached through the
            // non-Galvavio LoadPremiumStateAction delegate.
            return _serviceProvider.GetService<IAsyncCoreChecker>().CheckForPaidSubscriptionAsync();
        }

        private void HandleOpenTryItApp(string tryText)
        {
            try
            {
                // The brand name is inserted into the file name pattern, and the file goes into
                // the user's temp folder.
                string fileName = BrandNameHelper.InsertBrandName("Try_{0}.txt");
                string filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fileName);
                // Overwrites any earlier file of the same name and writes UTF-8 with a byte order
                // mark.
                File.WriteAllText(filePath, tryText, new UTF8Encoding(true));

                // Launches Notepad through the shell with the quoted path, so paths containing
                // spaces stay a single argument. Failures to write or launch are logged only.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo {
                    FileName = "notepad.exe",
                    Arguments = $"\"{filePath}\"",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to open Notepad for TryIt motivation", ex);
            }
        }

        /// <summary>
        /// Applies new hover timing to the controller's mouse hook and hover service; each one is
        /// skipped when the controller or that component is not available.
        /// </summary>
        private void HandleApplyMouseHoverThresholds(int mouseThrottleMs, int hoverStartDelayMs, int hoverEndDelayMs)
        {
            var mouseHook = _appController?.GetMouseHook();
            var hoverService = _appController?.GetHoverDetectionService();

            if (mouseHook != null)
            {
                mouseHook.MouseMoveThrottleMs = mouseThrottleMs;
                // The log reads the value back from the hook. For example, a 50 ms throttle logs
                // about 20.0 updates per second (1000 / 50).
                Logger.Info($"Applied mouse throttle: {mouseHook.MouseMoveThrottleMs}ms (~{1000.0/mouseHook.MouseMoveThrottleMs:F1} updates/sec)");
            }

            if (hoverService != null)
            {
                hoverService.UpdateDelays(hoverStartDelayMs, hoverEndDelayMs);
                Logger.Info($"Applied hover delays: Start={hoverStartDelayMs}ms, End={hoverEndDelayMs}ms");
            }
        }

        /// <summary>
        /// Stores UTM data for a product whose installation was triggered. Source and medium are
        /// fixed, while campaign and content come from the caller. The JSON uses the shared enum
        /// serializer settings.
        /// </summary>
        private void HandlePrepareUtmData(ProductType productType, string campaign, string content)
        {
            var utmData = new Common.Models.InterProductCommunication.UtmTracking.UtmData
            {
                Campaign = campaign,
                Content = content,
                Source = "windows-app",
                Medium = "referral"
            };

            var jsonUtmData = JsonConvert.SerializeObject(utmData, Constants.StandardEnumSerializerSettings);
            _appSettingsContext.SetProductInstallationTriggered(productType, jsonUtmData);
        }

        /// <summary>
        /// Best-effort teardown on exit. The side panel shuts down first, then the IPC host is
        /// stopped synchronously, then the product state manager is disposed, and finally the tray
        /// icon; each failure is logged without stopping the later steps.
        /// </summary>
        public void Application_Exit()
        {
            ShutdownSidePanel();

            // Stop IPC host (best-effort):
            // Doesn't matter if no inter-product communication exists at all
            try
            {
                var ipcHost = _serviceProvider.GetService<IInterproductCommunicationHost>();
                // Blocks until the host has stopped; with no host registered, the ?. skips the
                // call.
                ipcHost?.StopAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to stop IPC host on exit", ex);
            }

            // Dispose Product State Manager (best-effort)
            try
            {
                _serviceProvider.GetService<IProductStateManager>()?.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to dispose Product State Manager on exit", ex);
            }

            // Dispose Tray Icon
            _notifyIconHelper?.Dispose();
        }

        /// <summary>
        /// Static and null-safe on the provider, so both CloseTheApp and Application_Exit can call
        /// it; shutdown errors are logged only.
        /// </summary>
        private static void ShutdownSidePanel()
        {
            try
            {
                _serviceProvider?.GetService<ISidePanelService>()?.Shutdown();
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to shut down side panel", ex);
            }
        }

        #region Controller - Overlay Settings
        private void HandleTriggerToolbox(string? anchorErrorId = null)
        {
            // The Handle* forwarders in this region assume the controller is initialized, since
            // they call it without a null check.
            _appController.ProcessSentence(anchorErrorId);
        }

        private void HandleReplaceMainSentence(MainSentence mainSentence, string replacementText)
        {
            _appController.ReplaceMainSentence(mainSentence, replacementText);
        }

        private void HandleTriggerTranslationService(MainSentence mainSentence, TranslationLanguage targetLanguage, bool fromOptionChange, CancellationToken token)
        {
            _appController.TriggerTranslationService(mainSentence, targetLanguage, fromOptionChange, token);
        }

        private void HandleTriggerParaphrasingService(MainSentence mainSentence, ParaphrasingMode mode, bool fromOptionChange, CancellationToken token)
        {
            _appController.TriggerParaphrasingService(mainSentence, mode, fromOptionChange, token);
        }

        /// <summary>
        /// Close all elements of the app and kill process
        /// </summary>
        public static void CloseTheApp()
        {
            // The termination event is tracked first, while analytics is still available;
            // unregistering the clipboard listener assumes startup reached
            // RegisterClipboardManager.
            _analytics.TrackEvent("terminated_app", "lifecycle", "system", "", "", null, null);
            _clipboardTool.UnregisterClipboardListener();

            // Toast history is cleared synchronously on the UI thread, so notifications from this
            // session do not stay in the notification center after exit.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    ToastNotificationManagerCompat.History.Clear();
                }
                catch (Exception ex)
                {
                    Logger.Debug("Failed to clear ToastNotification history", ex);
                }
            });

            // Teardown order: side panel, controller, tray icon, overlay and tray window, and then
            // automation is stopped before WPF shutdown.
            ShutdownSidePanel();

            _appController?.Dispose();

            _notifyIconHelper?.Dispose();

            _overlay?.Close();
            _trayAppWindow?.Close();
            _serviceProvider?.GetService<IAutomation>()?.Stop();
            // Shutdown asks WPF to end; the restart check and Environment.Exit below still run in
            // this method.
            Application.Current.Shutdown();

            // Set by the update toast action. The app is relaunched through its protocol URL
            // before this process exits.
            if (Flags.RestartApplication)
            {
                CommonMethods.RestartApplicationViaUrl(_brandSpecificConstants.UriProtocolName);
            }
            // Ends the process with exit code 0, regardless of any work still pending after
            // Shutdown.
            System.Environment.Exit(0);
        }
        #endregion

        /// <summary>
        /// TrayIcon is a singleton, so this resolves the same instance that _notifyIconHelper
        /// holds.
        /// </summary>
        public void OnExit()
        {
            // Explicitly dispose the tray icon here. The .NET host may be
            // torn down before a finalizer or hold can release the shell
            // notification icon, leaving a "ghost" until the user hovers
            _serviceProvider.GetService<TrayIcon>()?.Dispose();
        }
        #endregion
    }
}
