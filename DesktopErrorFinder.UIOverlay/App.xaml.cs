/*
 * Runs a single-instance WPF tray application: the constructor claims the single-instance slot,
 * hooks unhandled dispatcher exceptions and registers every service in a dependency-injection
 * container, then AppOnStartup resolves and wires those services in a fixed order. Most state
 * lives in static fields filled by the Initialize* steps, so static helpers such as OpenSettings,
 * StartSendFeedback and CloseTheApp rely on startup having run. URI arguments, from the first
 * launch or from later launches forwarded to OnInstanceInvoked, and toast-button activations are
 * routed to the login, settings or web-editor windows. CloseTheApp tears the services down, shuts
 * the application down, optionally relaunches it, and exits the process.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using DesktopErrorFinder.Analysis;
using DesktopErrorFinder.AppSettings;
using DesktopErrorFinder.AppSettings.Storage;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.Common.CommonMethods;
using DesktopErrorFinder.UIOverlay.Controls;
using DesktopErrorFinder.UIOverlay.CustomWindow;
using DesktopErrorFinder.UIOverlay.Helpers;
using DesktopErrorFinder.UIOverlay.ViewModels;
using DesktopErrorFinder.WindowsApi;
using DraleDex.Analytics;
using DraleDex.Dispatching;
using DraleDex.Hooks;
using DraleDex.Logging;
using DraleDex.PackageUpdater.Service;
using DraleDex.UIAccess;
using DraleDex.UIAccess.Common;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Toolkit.Uwp.Notifications;
using NLog;
using SingleInstanceCore;
using Windows.Storage;

namespace DesktopErrorFinder.UIOverlay
{
    public partial class App : ISingleInstance
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set by SendUpdateNotification and checked by HandleUpToDateEvent, so the update toast
        /// appears at most once per process run.
        /// </summary>
        private static bool _updateNotified = false;

        /// <summary>
        /// These static references are assigned by the Initialize* steps in AppOnStartup. Until
        /// those steps run they hold null despite the null! initializer.
        /// </summary>
        private static ServiceProvider _serviceProvider = null!;
        private static TextActiveAccessibility _textActiveAccessibility = null!;
        private static IAppSettings _appSettingsContext = null!;
        private static Overlay _overlay = null!;
        private static OverlayViewModel _overlayViewModel = null!;
        private static TrayAppWindow? _trayAppWindow;
        private static OnBoardingV2Window? _onboardingWindow;
        private static TrayAppWindowViewModel _trayAppWindowViewModel = null!;
        private static TermsAndPrivacyPolicy _termsAndPrivacyPolicy = null!;
        private static ClipboardHelper _clipboardHelper = null!;
        /// <summary>
        /// Unlike the other service references, these two are instance fields. They are set in
        /// InitializeAnalyzer and InitializeAutomation.
        /// </summary>
        private IAnalyzer _analyzer = null!;
        private static NotifyIconHelper _notifyIconHelper = null!;
        private IAutomation _automation = null!;
        private static IAnalytics _analytics = null!;

        /// <summary>
        /// Null until InitializeTrayAppWindow has run.
        /// </summary>
        public static TrayAppWindow? TrayAppWindow => _trayAppWindow;

        /// <summary>
        /// The order matters. The single-instance check runs before any other work so a second
        /// launch exits at once, and logging and the exception hook are set up before the
        /// container. The container only registers services here; nothing is created until
        /// GetService is called during startup.
        /// </summary>
        public App()
        {
            // Returns false when another process already holds this instance key. That process
            // then receives these arguments through OnInstanceInvoked, and this one exits with
            // code 0.
            var success = SingleInstance.InitializeAsFirstInstance<App>(this, "034f7481-cb36-4b5d-af52-460ea3bd0c9f");

            if (!success)
            {
                SingleInstance.Cleanup();
                Environment.Exit(0);
            }

            LoggingService.Initialize();
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            var serviceCollection = new ServiceCollection();

            // Most services are singletons. AppSetting, LoginSignUp, WebEditor and
            // AppSettingViewModel are transient, so each resolve yields a new object, which is why
            // OpenSettings and ShowWebEditor first look for an already open window.
            serviceCollection.AddSingleton<IAnalyzer, MatomoAnalyzer>();
            serviceCollection.AddSingleton<IAnalytics, AmplitudeImpl>();
            serviceCollection.AddSingleton<IStorage>(s => new SettingsContainerStorage(ApplicationData.Current.LocalSettings));
            serviceCollection.AddSingleton<IAppSettings, AppSettingsStorage>();
            serviceCollection.AddSingleton<CoreChecker.IChecker, CoreChecker.DraleDexCoreChecker>();
            serviceCollection.AddSingleton<PingService>();
            serviceCollection.AddSingleton<TrayAppWindow>();
            serviceCollection.AddTransient<AppSetting>();
            serviceCollection.AddTransient<LoginSignUp>();
            serviceCollection.AddTransient<WebEditor>();
            serviceCollection.AddTransient<AppSettingViewModel>();
            serviceCollection.AddSingleton<OverlayViewModel>();
            serviceCollection.AddSingleton<MultiSelectComboBox>();
            serviceCollection.AddSingleton<TextActiveAccessibility>();
            serviceCollection.AddSingleton<IAutomation, AutomationV2Impl>();
            serviceCollection.AddSingleton<TrayAppWindowViewModel>();
            serviceCollection.AddSingleton<LoginSignUpViewModel>();
            serviceCollection.AddSingleton<NotifyIconHelper>();
            // Methods of this App are wrapped in delegates and registered as singletons, so other
            // services can call back into App by resolving the delegate type.
            serviceCollection.AddSingleton(new CommonMethods.AppNavigation(NavigateInApp));
            serviceCollection.AddSingleton(new CommonMethods.GoToEditor(GoToEditor));
            serviceCollection.AddSingleton(new CommonMethods.UpToDateEvent(HandleUpToDateEvent));
            serviceCollection.AddSingleton(new CommonMethods.OpenWebEditorWithParameter(OpenWebEditorWithParameter));
            serviceCollection.AddSingleton(new CommonMethods.EnhanceUserExperienceEvent(OpenEnhanceUserExperienceLink));
            serviceCollection.AddSingleton(new EnabledAppsChanged(RefreshEnabledApplications));
            serviceCollection.AddSingleton<WebEditorViewModel>();
            serviceCollection.AddSingleton(new EditorNavigation(NavigateInEditor));
            serviceCollection.AddSingleton<TermsAndPrivacyPolicyViewModel>();
            serviceCollection.AddSingleton<TermsAndPrivacyPolicy>();
            serviceCollection.AddSingleton<HotKeyManager>();
            serviceCollection.AddSingleton(new HotKeyManager.HotKeyDelegate(HandleHotKey));
            serviceCollection.AddSingleton<UpdateCheckService>();
            // Dispatcher.CurrentDispatcher is read in the constructor, so the registered
            // dispatcher is the one of the thread constructing App.
            serviceCollection.AddSingleton<IDispatcher>(new DispatcherImpl(Dispatcher.CurrentDispatcher));
            serviceCollection.AddSingleton<MouseHook>();
            serviceCollection.AddSingleton<OnBoardingV2Window>();
            serviceCollection.AddSingleton<ClipboardHelper>();

            _serviceProvider = serviceCollection.BuildServiceProvider();
        }

        /// <summary>
        /// An async void event handler. It logs the exception, marks it handled so the application
        /// keeps running, and then appends the whole exception chain to a file.
        /// </summary>
        private async void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var exception = e.Exception;

            Logger.Error($"Unhandled Exception ({exception.GetType()}) : {exception.Message}");

            // Set before the first await: the dispatcher reads it when this handler returns.
            e.Handled = true;

            try
            {
                // OpenIfExists keeps earlier content, so entries from all runs accumulate in the
                // same file in the local cache folder.
                var errorFile =
                    await ApplicationData.Current.LocalCacheFolder.CreateFileAsync("Error.txt",
                        CreationCollisionOption.OpenIfExists);

                // Walks the InnerException chain. Each level writes a separator, the current time,
                // and its type, message and stack trace, ending when InnerException is null.
                while (exception != null)
                {
                    await FileIO.AppendTextAsync(errorFile, "-----------------------------------------------------------------------------");
                    await FileIO.AppendTextAsync(errorFile, "Date : " + DateTime.Now);
                    await FileIO.AppendTextAsync(errorFile, "\n");

                    await FileIO.AppendTextAsync(errorFile, "Type      : " + exception.GetType().FullName);
                    await FileIO.AppendTextAsync(errorFile, "Message   : " + exception.Message);
                    await FileIO.AppendTextAsync(errorFile, "StackTrace: " + exception.StackTrace);

                    exception = exception.InnerException;
                }
            }
            catch (Exception localEx)
            {
                // A failure while writing the file is only logged; nothing is rethrown from the
                // handler.
                Logger.Error("Failed to write exception to local file: " + localEx.Message, localEx);
            }
        }

        /// <summary>
        /// The order of steps carries dependencies. Settings come before the analyzer, which reads
        /// the UID. The analyzer comes before the overlay, which receives it. Analytics come before
        /// the beta hint, which tracks an event. The overlay comes before automation, whose refresh
        /// may clear overlay errors. The tray window comes before the clipboard listener, which is
        /// bound to it. URI arguments are handled only after all of these exist.
        /// </summary>
        private void AppOnStartup(object sender, StartupEventArgs e)
        {
            CheckDarkMode();
            InitializeAppSettings();
            InitializeAnalyzer();
            InitializeAnalytics();
            _serviceProvider.GetService<PingService>()!.Execute();
            Logger.Trace("Ping Service Initiallized");

            // Subscribed before any toast is shown, including the start toast below, so
            // activations of those toasts reach the handler.
            ToastNotificationManagerCompat.OnActivated += ToastNotificationManagerCompatOnOnActivated;
            Logger.Trace("Toast Notification Manager - On Activated Set");


            InitializeTrayAppWindowViewModel();

            InitializeOverlay();
            CheckShowBetaHint();
            InitializeTrayAppWindow();
            InitializeAutomation();
            CheckShowOnboarding();
            InitializeNotifyIconHelper();
            InitializeTextActiveAccessibility();
            RegisterMouseHook();
            RegisterHotKey();
            RegisterClipboardManager();

            ShowAppStartedToast();

            // Arguments from the first launch are handled with onAppStartup true, which decides
            // the event name used for the forced-restart route.
            if (e != null)
            {
                var args = e.Args;

                if (args != null && args.Length > 0)
                {
                    HandleUriArguments(e.Args, true);
                }
            }

            InitializeUpdateCheck();
        }

        /// <summary>
        /// Runs first in AppOnStartup, before any window is created. In dark mode it replaces many
        /// application brushes with dark colors and white text. In light mode only two keys are
        /// set, and every other key keeps its XAML value.
        /// </summary>
        private void CheckDarkMode()
        {
            SysThemeHelper.Init();

            if (SysThemeHelper.IsDarkTheme)
            {
                Resources["BlackFonts"] = new SolidColorBrush(Colors.White);
                Resources["MyForegroundBrush"] = new SolidColorBrush(Colors.White);
                Resources["WhiteBackground"] = new SolidColorBrush(Color.FromRgb(29, 30, 32));
                Resources["WhiteBackgroundDarkened"] = new SolidColorBrush(Color.FromRgb(44, 46, 48));
                Resources["FullWhite"] = new SolidColorBrush(Color.FromRgb(17, 18, 19));
                Resources["Fonts"] = new SolidColorBrush(Colors.White);
                Resources["BlueFont"] = new SolidColorBrush(Colors.White);
                Resources["ErrorCardBGClr"] = new SolidColorBrush(Color.FromRgb(47, 50, 55));
                Resources["SomeErrorText"] = new SolidColorBrush(Colors.White);

                Resources["Fontsnew"] = new SolidColorBrush(Color.FromRgb(143, 150, 163));
                Resources["GridBorder"] = new SolidColorBrush(Color.FromRgb(94, 99, 110));
                Resources["CurrentAppClr"] = new SolidColorBrush(Colors.Transparent);
                Resources["volumeIcon"] = new SolidColorBrush(Colors.White);
                Resources["TabItem"] = new SolidColorBrush(Colors.White);
                Resources["ButtonFrgClr"] = new SolidColorBrush(Colors.White);
                Resources["SetupPrivacy"] = new SolidColorBrush(Colors.White);
                Resources["FontsClr"] = new SolidColorBrush(Color.FromRgb(143, 150, 163));
                Resources["SetupSecondPageGridClr"] = new SolidColorBrush(Color.FromRgb(47, 50, 55));
                Resources["SetupSecondBorderClr"] = new SolidColorBrush(Color.FromRgb(94, 99, 110));
                Resources["OnboardPrivacyPolicyGridClr"] = new SolidColorBrush(Color.FromRgb(47, 50, 55));
                Resources["Border"] = new SolidColorBrush(Color.FromRgb(47, 50, 55));
                Resources["ToggleBGClr"] = new SolidColorBrush(Colors.White);
                Resources["ComboboxBorderClr"] = new SolidColorBrush(Color.FromRgb(102, 102, 102));
                Resources["TitleBarClr"] = new SolidColorBrush(Colors.White);
                Resources["ComboboxBgClr"] = new SolidColorBrush(Color.FromRgb(55, 55, 55));
                Resources["ToggleButtonBgClr"] = new SolidColorBrush(Colors.White);
                Resources["ChkBoxBrdrClr"] = new SolidColorBrush(Colors.White);
                Resources["ErrorDescription"] = new SolidColorBrush(Color.FromRgb(194, 201, 214));
                Resources["ErrGrid"] = new SolidColorBrush(Color.FromRgb(47, 50, 55));
                Resources["ErrShortDescription"] = new SolidColorBrush(Colors.White);
                Resources["DictionaryIcnClr"] = new SolidColorBrush(Colors.White);
                Resources["LTBenefitsFontClr"] = new SolidColorBrush(Color.FromRgb(143, 150, 163));
                Resources["AccountBackground"] = new SolidColorBrush(Color.FromRgb(47, 50, 55));
                Resources["SecondaryBackground"] = new SolidColorBrush(Color.FromRgb(47, 50, 55));
            }
            else
            {
                Resources["secondGrid"] = new SolidColorBrush(Colors.White);
                Resources["BlackShade"] = new SolidColorBrush(Colors.White);
            }
        }

        private void InitializeAppSettings()
        {
            _appSettingsContext = _serviceProvider.GetService<IAppSettings>()!;
            // A logout closes any open web editor.
            _appSettingsContext.LogoutEvent += CloseEditor;
            Logger.Trace("App Settings Initiallized");
        }

        /// <summary>
        /// Runs on a background thread so the 3-second wait does not block startup. IsBackground
        /// keeps this thread from holding the process open on exit. Because the field is assigned
        /// on this thread, other code such as the tray PropertyChanged handler must null-check it.
        /// </summary>
        private void InitializeTextActiveAccessibility()
        {
            var startupThread = new Thread(() =>
            {
                _textActiveAccessibility = _serviceProvider.GetService<TextActiveAccessibility>()!;
                // Both callbacks are App methods. SettingsAction opens settings on tab 3, and
                // SessionInvalidatedAction shows the login toast.
                _textActiveAccessibility.SettingsAction = CheckForPaidSubscription;
                _textActiveAccessibility.SessionInvalidatedAction = SendSessionInvalidatedNotification;
                Thread.Sleep(3000);
                _textActiveAccessibility.CheckForPaidSubscription(false);
                Logger.Trace("Text Active Accessebility init - Check for Paid Subscription");
            }) { IsBackground = true };

            startupThread.Start();
            Logger.Trace("Text Active Accessebility Initiallized");
        }

        private void InitializeTrayAppWindowViewModel()
        {
            _trayAppWindowViewModel = _serviceProvider.GetService<TrayAppWindowViewModel>()!;
            _trayAppWindowViewModel.SettingsAction = OpenSettings;
            // The editor action and the tray-icon editor click differ only in the analyzer event
            // name they record.
            _trayAppWindowViewModel.EditorAction += () =>
            {
                _analyzer.TrackEvent("open_editor_from_tray_window");
                OpenWebEditor();
            };
            _trayAppWindowViewModel.FeedbackAction += StartSendFeedback;
            // Each time the tray window becomes visible, it records an unsupported-app event
            // carrying the current app name. The event is skipped when the current app is
            // supported or has the excluded name.
            _trayAppWindowViewModel.PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == "WinVisibility" && ((TrayAppWindowViewModel)o).WinVisibility == Visibility.Visible)
                {
                    if (_textActiveAccessibility != null && !_textActiveAccessibility.CurrentAppSupported() && _textActiveAccessibility.GetCurrentAppName() != "DraleDex.Desktop")
                    {
                        _analyzer.TrackEvent("app_not_supported", "", _textActiveAccessibility.GetCurrentAppName());
                    }
                }
            };
            _trayAppWindowViewModel.InsiderModeChanged += UpdateInsiderMode;
            Logger.Trace("Tray Window ViewModel Initiallized");
        }

        /// <summary>
        /// A null UID is recorded as "unknown-user"; the version comes from
        /// CommonMethods.GetCurrentVersion.
        /// </summary>
        private void InitializeAnalyzer()
        {
            _analyzer = _serviceProvider.GetService<IAnalyzer>()!;
            _analyzer.SystemInformation =
                new SystemInformation(_appSettingsContext.GetUid() ?? "unknown-user", CommonMethods.GetCurrentVersion());
            Logger.Trace("Analyzer Initiallized - UID:" + _analyzer.SystemInformation.Uid + " / V:" + _analyzer.SystemInformation.ApplicationVersion);
        }

        public void InitializeAnalytics()
        {
            _analytics = _serviceProvider.GetService<IAnalytics>()!;
            _analytics.RefreshUserProperties();
            _analytics.TrackEvent("app_launced", "lifecycle", "event");
            Logger.Trace("Analytics Initiallized");
        }

        /// <summary>
        /// The overlay is built directly rather than through the container, and the view model gets
        /// a back-reference to it.
        /// </summary>
        private void InitializeOverlay()
        {
            _overlayViewModel = _serviceProvider.GetService<OverlayViewModel>()!;

            _overlay = new Overlay(_analyzer) { DataContext = _overlayViewModel };
            _overlayViewModel.overlay = _overlay;
            Logger.Trace("Overlay Initiallized");
        }

        private void InitializeUpdateCheck()
        {
            _serviceProvider.GetService<UpdateCheckService>()!.Start();
            Logger.Trace("Update Check Initiallized");
        }

        /// <summary>
        /// Each mouse message and point from the hook is forwarded to OverlayViewModel.OnMouseEvent
        /// through a dispatcher Invoke.
        /// </summary>
        private void RegisterMouseHook()
        {
            _serviceProvider.GetService<MouseHook>()!.Listener = new DraleDex.Hooks.MouseListenerImpl((msg, point) =>
            {
                Dispatcher.CurrentDispatcher.Invoke(() => _overlayViewModel.OnMouseEvent(msg, point));
            });
            Logger.Trace("Mouse Hook Registered");
        }

        /// <summary>
        /// Shown only once: the flag is stored before the dialog opens. ShowDialog blocks, so the
        /// rest of AppOnStartup, including the tray window and automation, waits until the dialog
        /// closes.
        /// </summary>
        private void CheckShowBetaHint()
        {
            if (!_appSettingsContext.BetaHintShown())
            {
                _appSettingsContext.SetBetaHintShown();
                _termsAndPrivacyPolicy = _serviceProvider.GetService<TermsAndPrivacyPolicy>()!;
                _analytics.TrackEvent("beta_window_opened", "beta_window", "event");
                _termsAndPrivacyPolicy.ShowDialog();

                Logger.Trace("Beta hint shown");
            }
        }

        private void InitializeTrayAppWindow()
        {
            _trayAppWindow = _serviceProvider.GetService<TrayAppWindow>();
            _trayAppWindow!.Activate();
            _trayAppWindow!.Show();

            Logger.Trace("Tray Window Initiallized");
        }

        /// <summary>
        /// Start runs before RefreshEnabledApplications, which reads the automation's
        /// SupportedApplicationList.
        /// </summary>
        private void InitializeAutomation()
        {
            _automation = _serviceProvider.GetService<IAutomation>()!;
            _automation.Start();
            Logger.Trace("Automation Initiallized");

            RefreshEnabledApplications();
            Logger.Trace("Automation - Refreshed Enabled Apps");
        }

        /// <summary>
        /// The install check runs on the thread pool, in parallel with showing the window.
        /// Flags.IsWhatsAppInstalled may therefore still be unset when the onboarding window first
        /// reads it.
        /// </summary>
        private void CheckShowOnboarding()
        {
            if (_appSettingsContext.NeedToShowOnbordingScreen())
            {
                Task.Run(() =>
                {
                    Flags.IsWhatsAppInstalled = CommonMethods.IsAppInstalled(Constants.EligibleProcessEnum.WhatsApp.ToString());
                });

                _onboardingWindow = _serviceProvider.GetService<OnBoardingV2Window>();
                _onboardingWindow?.Show();
                Logger.Trace("OnBoarding shown");
            }
        }

        /// <summary>
        /// Connects the tray-icon menu callbacks. The stored insider mode is applied only after
        /// Init, since UpdateInsiderMode adds or removes a dev-console menu entry.
        /// </summary>
        private void InitializeNotifyIconHelper()
        {
            _notifyIconHelper = _serviceProvider.GetService<NotifyIconHelper>()!;
            _notifyIconHelper.OnEditorClicked += () =>
            {
                _analyzer.TrackEvent("open_editor_by_tray_icon");
                OpenWebEditor();
            };
            _notifyIconHelper.OnSettingsClicked += OpenSettingsDefault;
            _notifyIconHelper.OnSendFeedbackClicked += StartSendFeedback;
            _notifyIconHelper.OnExitClicked += CloseTheApp;
            _notifyIconHelper.OnOpenDevConsole += OpenDevConsole;
            _notifyIconHelper.Init();
            var insiderMode = _appSettingsContext.GetInsiderMode();
            UpdateInsiderMode(insiderMode);
            Logger.Trace($"Notify Icon Initiallized - Insider Mode={insiderMode}");
        }

        /// <summary>
        /// The editor hotkey is registered only when enabled in settings, using the stored key.
        /// Otherwise nothing is registered.
        /// </summary>
        private void RegisterHotKey()
        {
            var hotkeyManager = _serviceProvider.GetService<HotKeyManager>()!;
            var hotKeyEnabled = _appSettingsContext.GetEditorShortcutEnabled();
            if (hotKeyEnabled)
            {
                hotkeyManager.EnableHotKey(_appSettingsContext.GetEditorShortcutKey());
            }
            Logger.Trace($"Hot Key Initiallized - Enabled={hotKeyEnabled}");
        }

        private void RegisterClipboardManager()
        {
            _clipboardHelper = _serviceProvider.GetService<ClipboardHelper>()!;
            // The listener is registered against the tray window, so InitializeTrayAppWindow must
            // run first.
            _clipboardHelper.RegisterClipboardListener(_trayAppWindow!);
            Logger.Trace("Clipboard Manager Initiallized");
        }

        /// <summary>
        /// When the app has no link, nothing opens. Otherwise the localized link goes to the shell,
        /// which opens it with the default handler.
        /// </summary>
        private void OpenEnhanceUserExperienceLink(string appName)
        {
            var link = CommonMethods.GetEnhanceUserExperienceLinksPerApp(appName);
            if (link != null)
            {
                Process.Start(new ProcessStartInfo(link.GetLocalizedLink()) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// The toast's "action" argument selects the behaviour. Unknown actions and arguments
        /// without "action" are ignored, and parse or handler errors are only logged.
        /// </summary>
        private void ToastNotificationManagerCompatOnOnActivated(ToastNotificationActivatedEventArgsCompat eventArgs)
        {
            try
            {
                var args = ToastArguments.Parse(eventArgs.Argument);

                if (!args.Contains("action")) return;

                switch (args["action"])
                {
                    case "showUserExperienceEnhancement":
                        if (args.Contains("appName"))
                        {
                            _analyzer.TrackEvent("open_user_experience_guide_from_notification", args["appName"]);
                            OpenEnhanceUserExperienceLink(args["appName"]);
                        }
                        break;
                    // Sets RestartApplication before CloseTheApp, so CloseTheApp relaunches via
                    // URL before exiting. Invoke runs the shutdown on the UI thread.
                    case "update":
                        _analyzer.TrackEvent("apply_update_from_notification", "", "", CommonMethods.GetCurrentVersion());
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Flags.RestartApplication = true;
                            CloseTheApp();
                        });
                        break;
                    case "login":
                        _analyzer.TrackEvent("login_from_notification");
                        Process.Start(new ProcessStartInfo()
                        {
                            FileName = Constants.LoginUrl,
                            UseShellExecute = true
                        });
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed parsing ToastNotificationActivatedEventArgsCompat $" + e.Message);
            }
        }

        private void OpenDevConsole()
        {
            _trayAppWindow!.OpenDevTools();
        }

        /// <summary>
        /// Use one argument like this to open a page in web editor, e.g.:
        /// draledex://settings/account
        /// </summary>
        /// <param name="args">Array with program arguments</param>
        /// <param name="onAppStartup">Must be true if call from initial start, otherwise false</param>
        public void HandleUriArguments(string[] args, bool onAppStartup)
        {
            Uri? theUri = null;

            // If several arguments qualify, the last one wins. An argument qualifies when it is a
            // well-formed absolute URI whose text starts with the scheme prefix; the check is
            // case-sensitive.
            foreach (var arg in args)
            {
                if (arg.Length > 0 && Uri.IsWellFormedUriString(arg, UriKind.Absolute) && arg.StartsWith("draledex"))
                {
                    theUri = new Uri(arg);
                }
            }

            if (theUri != null)
            {
                try
                {
                    // The host part selects the route. For example, with the URI from the doc
                    // comment the host is "settings", which matches neither the login nor the
                    // forced-restart route, so it goes to NavigateInApp.
                    var authority = theUri.Host;
                    _analyzer.TrackEvent("uri", "", authority);
                    if (CommonMethods.EqualTo(authority, Constants.LoginRoute))
                    {
                        HandleLoginParameter(theUri.Query);
                    }
                    else if (CommonMethods.EqualTo(authority, Constants.ForcedRestartRoute.ToLower()))
                    {
                        _analyzer.TrackEvent(onAppStartup ? "forced_restart" : "received_forced_restart_during_runtime",
                            "", "", CommonMethods.GetCurrentVersion());
                    }
                    else
                    {
                        // For a bare authority, AbsoluteUri ends with "/", and TrimEnd removes it.
                        // NavigateInApp's length check then sees the bare settings prefix as no
                        // sub-page and falls back to tab 0.
                        NavigateInApp(theUri.AbsoluteUri.TrimEnd('/'));
                    }
                }
                catch (Exception e)
                {
                    // GetLeftPart(UriPartial.Path) drops the query, so query values such as the
                    // login token are not included in the event.
                    _analyzer.TrackEvent("uri_error", "", e.GetType().ToString(), "URI: " + theUri.GetLeftPart(UriPartial.Path) + "_EXCEPTION: " + e.Message);
                    Logger.Error("Handle URI arguments error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Builds the list handed to the automation. Each enabled-app setting that is allowed to
        /// check adds the supported application whose ToString matches its process name, ignoring
        /// case. Each setting not allowed to check clears the overlay's errors, once per such
        /// setting.
        /// </summary>
        private void RefreshEnabledApplications()
        {
            var enabledApps = new List<SupportedApplication>();
            _appSettingsContext.GetEnabledApps().ForEach(app =>
            {
                if (app.IsAllowToCheck)
                {
                    enabledApps.Add(_automation.SupportedApplicationList.Find(e =>
                        e.ToString().ToLower().Equals(app.ProcessName.ToLower()))!);
                }
                else
                {
                    _overlayViewModel.ClearErrors();
                }
            });
            _automation.RefreshEnabledApplications(enabledApps);
        }

        private void NavigateInEditor(string destination)
        {
            ShowWebEditor(destination);
        }

        /// <summary>
        /// The copy-and-send runs later through BeginInvoke on the application dispatcher, not
        /// inside the hotkey callback itself.
        /// </summary>
        private void HandleHotKey()
        {
            _analyzer.TrackEvent("used_hotkey");
            _analytics.TrackEvent("shortcut_executed", "user", "action");
            Application.Current.Dispatcher.BeginInvoke(() => _clipboardHelper.CopyTextAndSend());
        }

        private void UpdateInsiderMode(bool enabled)
        {
            if (enabled)
            {
                _notifyIconHelper.AddDevConsoleToMenu();
            }
            else
            {
                _notifyIconHelper.RemoveDevConsoleFromMenu();
            }
        }

        /// <summary>
        /// Reads user, token and userId from the query. HttpUtility.ParseQueryString accepts a
        /// leading "?", so "?user=a&amp;token=t&amp;userId=1" yields "a", "t" and "1". A missing
        /// key yields null, which is passed on as is.
        /// </summary>
        private void HandleLoginParameter(string query)
        {
            try
            {
                var nameValueCollection = HttpUtility.ParseQueryString(query);
                var appSettings = _serviceProvider.GetService<IAppSettings>()!;
                var user = nameValueCollection.Get("user");
                var token = nameValueCollection.Get("token");
                var userId = nameValueCollection.Get("userId");

                // Makes settings the target after login unless the editor was requested, so
                // CheckForOpenSettingsScreen opens one of the two.
                Flags.NeedToShowSettings = !Flags.NeedToShowEditor;

                appSettings.UpdateLoginUser(user, userId, token);

                _analyzer.TrackEvent("login_successful");
                // Deferred to the application dispatcher through BeginInvoke.
                Application.Current.Dispatcher.BeginInvoke(CheckForOpenSettingsScreen);
            }
            catch (Exception e)
            {
                _analyzer.TrackEvent("login_failed", "", e.GetType().ToString());
                Logger.Error(e.Message + e.InnerException);
            }
        }

        private static void ShowAppStartedToast()
        {
            new ToastContentBuilder()
                .AddText(DesktopErrorFinder.LanguageResource.LocalizationProvider.GetLocalizedString("AppStartedTitle"))
                .AddText(DesktopErrorFinder.LanguageResource.LocalizationProvider.GetLocalizedString("AppStartedMessage"))
                .SetToastDuration(ToastDuration.Short)
                .Show();
        }

        /// <summary>
        /// Collects environment and language details, Base64-encodes each value and appends them as
        /// a query string to the feedback URL, which the shell opens. The "eml" parameter is added
        /// only for a logged-in user.
        /// </summary>
        private static void StartSendFeedback()
        {
            var languageVariantIds = new[] {
                _appSettingsContext.GetLanguageVariantEnglish().LanguageVairantId,
                _appSettingsContext.GetLanguageVariantGerman().LanguageVairantId,
                _appSettingsContext.GetLanguageVariantPortuguese().LanguageVairantId,
                _appSettingsContext.GetLanguageVariantCatalan().LanguageVairantId,
            };

            var preferredLanguages = new List<string>();
            // The preferred language IDs are joined with ", " into a single parameter value.
            _appSettingsContext.GetAllPreferredLanguages().ForEach(e => preferredLanguages.Add(e.LanguageId));

            var queryParams = new NameValueCollection();
            queryParams.Add("os", Base64Encode("windows"));
            queryParams.Add("av", Base64Encode(Assembly.GetExecutingAssembly().GetName().Version?.ToString()));
            queryParams.Add("sv", Base64Encode(Environment.OSVersion.ToString()));
            queryParams.Add("osl", Base64Encode(CultureInfo.InstalledUICulture.Name));
            queryParams.Add("pl", Base64Encode(string.Join(", ", preferredLanguages)));
            queryParams.Add("lv", Base64Encode(string.Join(", ", languageVariantIds)));
            queryParams.Add("uid", Base64Encode(string.Join(", ", CommonMethods.GetProcessorId())));

            if (_appSettingsContext.IsUserLoggedIn())
            {
                queryParams.Add("eml", Base64Encode(_appSettingsContext.GetLoginUser().UserName));
            }

            var feedbackUrl = "https://feedback.example/desktop-survey/" + CommonMethods.ToQueryString(queryParams);
            Logger.Info(feedbackUrl);
            Process.Start(new ProcessStartInfo()
            {
                FileName = feedbackUrl,
                UseShellExecute = true
            });

            _analytics.TrackEvent("feedback_form_opened", "tray_window", "action");
        }

        /// <summary>
        /// Encodes the text as UTF-8 and then as standard Base64, including padding. For example,
        /// "windows" becomes "d2luZG93cw==".
        /// </summary>
        public static string Base64Encode(string? plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Runs after a login through the URI route. The editor request takes precedence over
        /// settings, and each branch calls CheckForPaidSubscription with a different flag.
        /// </summary>
        private void CheckForOpenSettingsScreen()
        {
            if (Flags.NeedToShowEditor)
            {
                _textActiveAccessibility.CheckForPaidSubscription(false);
                OpenWebEditor();
            }
            else if (Flags.NeedToShowSettings)
            {
                _textActiveAccessibility.CheckForPaidSubscription(true);
            }
        }

        /// <summary>
        /// Handles only URLs that start with the settings route; any other URL is ignored. The text
        /// after the last "/" picks the tab: "general" 0, "languages" 1, "account" 3, "update" 4.
        /// Any other text keeps 0, and no name here maps to tab 2. For example, a URL ending in
        /// "/languages" opens tab 1.
        /// </summary>
        private void NavigateInApp(string url)
        {
            if (url.StartsWith($"{Constants.LtProtocol}://{Constants.SettingsRoute}"))
            {
                var settingsPageIndex = 0;
                if (url.Length > ($"{Constants.LtProtocol}://{Constants.SettingsRoute}").Length)
                {
                    var fragment = url.Substring(url.LastIndexOf("/", StringComparison.Ordinal) + 1);
                    settingsPageIndex = fragment switch
                    {
                        "general" => 0,
                        "languages" => 1,
                        "account" => 3,
                        "update" => 4,
                        _ => settingsPageIndex
                    };
                }
                OpenSettings(settingsPageIndex);
            }
        }

        private void GoToEditor()
        {
            OpenWebEditor();
        }

        /// <summary>
        /// Only the first not-up-to-date report shows the toast; later reports do nothing because
        /// _updateNotified is already true.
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
            _updateNotified = true;
            // The button carries action=update, which the toast activation handler routes to a
            // restart through CloseTheApp.
            new ToastContentBuilder()
                .AddText(DesktopErrorFinder.LanguageResource.LocalizationProvider.GetLocalizedString("UpdateAvailable"))
                .AddButton(new ToastButton()
                    .SetContent(DesktopErrorFinder.LanguageResource.LocalizationProvider.GetLocalizedString("Update"))
                    .AddArgument("action", "update")
                )
                .Show();
            _analyzer.TrackEvent("show_update_from_notification", "", "", CommonMethods.GetCurrentVersion());
        }

        private void SendSessionInvalidatedNotification()
        {
            // The button carries action=login, which the toast activation handler routes to
            // opening the login URL.
            new ToastContentBuilder()
                .AddText(DesktopErrorFinder.LanguageResource.LocalizationProvider.GetLocalizedString("SessionExpired"))
                .AddButton(new ToastButton()
                    .SetContent(DesktopErrorFinder.LanguageResource.LocalizationProvider.GetLocalizedString("LogIn"))
                    .AddArgument("action", "login")
                )
                .Show();
        }

        /// <summary>
        /// With showEditor set, NeedToShowEditor makes CheckForOpenSettingsScreen open the editor
        /// after login. LoginSignUp is transient, so each call creates a new window.
        /// </summary>
        private void ShowLoginSignUp(bool showEditor = false)
        {
            if (showEditor)
            {
                Flags.NeedToShowEditor = true;
            }
            var loginSignUp = _serviceProvider.GetRequiredService<LoginSignUp>();
            loginSignUp.Activate();
            loginSignUp.Show();
            _analytics.TrackEvent("login_signup_opened", "editor", "action");
        }

        private void OpenSettingsDefault()
        {
            OpenSettings();
        }

        /// <summary>
        /// Static and routed through BeginInvoke, so it can be called from any thread. It reuses
        /// the first open settings window or creates one. A minimized window is only restored, with
        /// the tab and login check skipped. Otherwise it selects the tab, briefly sets Topmost so
        /// the window comes to the front, and checks the login. The analytics event is recorded
        /// right away, before the queued work runs.
        /// </summary>
        private static void OpenSettings(int tabSelectedIndex = 0)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var appSettings = Application.Current.Windows.OfType<AppSetting>().Any()
                    ? Application.Current.Windows.OfType<AppSetting>().First()
                    : _serviceProvider.GetService<AppSetting>()!;

                if (appSettings.WindowState == WindowState.Minimized)
                {
                    appSettings.WindowState = WindowState.Normal;
                }
                else
                {
                    appSettings.TabControl.SelectedIndex = tabSelectedIndex;

                    var appSettingViewModel = appSettings.DataContext as AppSettingViewModel;

                    appSettings.Topmost = true;
                    appSettings.Show();
                    appSettingViewModel?.CheckForUserLogin();
                    appSettings.Topmost = false;
                }
            });

            _analytics.TrackEvent("settings_opened", "tray_window", "action");
        }

        /// <summary>
        /// Closes only the first open WebEditor window, if any.
        /// </summary>
        private static void CloseEditor()
        {
            if (Application.Current.Windows.OfType<WebEditor>().Any())
            {
                Application.Current.Windows.OfType<WebEditor>().First().Close();
            }
        }

        public void OpenWebEditor()
        {
            OpenWebEditorWithParameter(string.Empty, false);
        }

        /// <summary>
        /// Clears NeedToShowEditor first, and posts non-empty text to the editor view model before
        /// any window is shown. A logged-in user gets the editor, plus SendText when there was
        /// text. Otherwise the login window opens with the editor requested, so the editor follows
        /// a successful login.
        /// </summary>
        public void OpenWebEditorWithParameter(string text, bool isHtml)
        {
            Flags.NeedToShowEditor = false;

            if (!string.IsNullOrEmpty(text))
            {
                SendParamToEditor(text, isHtml);
            }

            if (_appSettingsContext.IsUserLoggedIn())
            {
                ShowWebEditor();

                if (text.Equals(string.Empty))
                {
                    return;
                }
                _serviceProvider.GetService<WebEditorViewModel>()!.SendText();
            }
            else
            {
                ShowLoginSignUp(true);
            }
        }

        /// <summary>
        /// Reuses the first open editor or resolves a new transient one. It makes the editor
        /// visible, activates and focuses it, and sets a minimized or maximized window back to
        /// Normal. A non-empty destination is handed to the view model's GoToPage.
        /// </summary>
        private void ShowWebEditor(string destination = "")
        {
            var webEditor = Application.Current.Windows.OfType<WebEditor>().Any()
                ? Application.Current.Windows.OfType<WebEditor>().First()
                : _serviceProvider.GetService<WebEditor>()!;
            webEditor.Visibility = Visibility.Visible;
            webEditor.Show();
            webEditor.Activate();
            webEditor.Focus();
            if (webEditor.WindowState != WindowState.Normal)
            {
                webEditor.WindowState = WindowState.Normal;
            }

            if (!string.IsNullOrEmpty(destination))
            {
                _serviceProvider.GetService<WebEditorViewModel>()!.GoToPage(destination);
            }
            _analytics.TrackEvent("editor_opened", "editor", "action", "", destination);
        }

        private void SendParamToEditor(string text, bool isHtml)
        {
            _serviceProvider.GetService<WebEditorViewModel>()!.PostText(text, isHtml);
        }

        /// <summary>
        /// The string argument is not used; it always opens settings on tab 3, the tab
        /// NavigateInApp maps to "account".
        /// </summary>
        private void CheckForPaidSubscription(string ignore)
        {
            OpenSettings(3);
        }

        /// <summary>
        /// Receives the arguments of a later launch and handles them with onAppStartup false. Empty
        /// or null arguments are ignored.
        /// </summary>
        public void OnInstanceInvoked(string[] args)
        {
            if (args != null && args.Length > 0)
            {
                HandleUriArguments(args, false);
            }
        }

        /// <summary>
        /// Releases the single-instance claim so that the next launch can become the first
        /// instance.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            _notifyIconHelper?.Dispose();
            SingleInstance.Cleanup();
        }

        private void OnExitClicked(object sender, EventArgs e)
        {
            CloseTheApp();
        }

        /// <summary>
        /// Records termination, then unregisters the clipboard listener, clears toast history,
        /// disposes the overlay model, accessibility service and tray icon, closes the overlay and
        /// tray windows, and stops automation. It then shuts the application down, relaunches via
        /// URL when RestartApplication is set, and ends the process with Environment.Exit(0).
        /// </summary>
        public static void CloseTheApp()
        {
            _analytics.TrackEvent("app_terminated", "lifecycle", "event");
            _clipboardHelper.UnregisterClipboardListener();
            ToastNotificationManagerCompat.History.Clear();
            _overlayViewModel?.Dispose();
            _textActiveAccessibility?.Dispose();
            _notifyIconHelper?.Dispose();
            _overlay?.Close();
            _trayAppWindow?.Close();
            _serviceProvider.GetService<IAutomation>()!.Stop();

            Current.Shutdown();

            if (Flags.RestartApplication)
            {
                CommonMethods.RestartApplicationViaUrl();
            }

            Environment.Exit(0);
        }

        /// <summary>
        /// Disposes the container's NotifyIconHelper singleton, the same object held in
        /// _notifyIconHelper, before the base exit handling runs.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            _serviceProvider.GetService<NotifyIconHelper>()?.Dispose();
            base.OnExit(e);
        }
    }
}
