/*
 * Starts the WPF application as a single instance. The constructor either claims the instance slot
 * or exits, then sets up logging, global exception handlers and software rendering before handing
 * control to MainApplication. On startup it merges a light or dark style dictionary with the
 * shared components, and it repoints the style source whenever the system theme changes. Arguments
 * from later launches reach OnInstanceInvoked and are forwarded. On exit, MainApplication shuts
 * down first, and then the instance registration is released.
 */
#nullable enable
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using DraleDex.Common;
using DraleDex.Common.Helpers;
using DraleDex.Logging;
using DraleDex.Main;
using NLog;
using SingleInstanceCore;

namespace DraleDex.Desktop
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : ISingleInstance
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly MainApplication _mainApplication;
        private ResourceDictionary _themeDictionary;

        public App()
        {
            // The brand follows from the program's name, by the rule BrandNameHelper uses
            // (DraleDex.Desktop or Galvavio.Desktop); LoggingService and MainApplication read it.
            Flags.IsGalvavio = "{0}".InsertBrandName() == "Galvavio";

            _mainApplication = new MainApplication();

            // SingleInstanceCore: Initialize as first instance or cleanup
            if (!SingleInstance.InitializeAsFirstInstance(this, "034f7481-cb36-4b5d-af52-460ea3bd0c9f"))
            {
                // A later copy releases its registration and terminates here, before logging is
                // set up or any window is created.
                SingleInstance.Cleanup();
                System.Environment.Exit(0);
            }

            LoggingService.Initialize();

            DispatcherUnhandledException += _mainApplication.App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += (_, e) =>
            {
                Logger.Trace(e.Exception, "Unobserved exception caught");
                // Marking the exception observed stops it from escalating after it has been
                // traced.
                e.SetObserved();
            };

            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

            _mainApplication.Initialize();
        }

        private void AppOnStartup(object sender, StartupEventArgs e)
        {
            ApplyTheme();
            _mainApplication.AppOnStartup(sender, e);
        }

        private void ApplyTheme()
        {
            SysThemeHelper.Init();

            // Kept in a field so the ThemeChanged handler repoints this same merged dictionary
            // instead of adding another one.
            _themeDictionary = new ResourceDictionary
            {
                Source = new System.Uri(SysThemeHelper.IsDarkTheme ? "Theme\\Styles-Dark.xaml" : "Theme\\Styles-Light.xaml", System.UriKind.RelativeOrAbsolute)
            };

            Current.Resources.MergedDictionaries.Add(_themeDictionary);
            // Merged after the theme styles, so any key in both dictionaries resolves to the
            // shared components' value.
            Current.Resources.MergedDictionaries.Add(LoadResourceDictionary("pack://application:,,,/DraleDex.Main;component/Resources/SharedComponents.xaml"));

            SysThemeHelper.ThemeChanged += (_, _) =>
            {
                _themeDictionary.Source = new System.Uri(SysThemeHelper.IsDarkTheme ? "Theme\\Styles-Dark.xaml" : "Theme\\Styles-Light.xaml", System.UriKind.RelativeOrAbsolute);
            };
        }

        private ResourceDictionary LoadResourceDictionary(string path)
        {
            try
            {
                return new ResourceDictionary { Source = new System.Uri(path, System.UriKind.RelativeOrAbsolute) };
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, $"Failed to load theme resource: {path}");
                // An empty dictionary lets startup continue without the shared resources.
                return new ResourceDictionary();
            }
        }

        /// <summary>
        /// Handle URI and other arguments when another instance tries to start.
        /// </summary>
        public void OnInstanceInvoked(string[] args)
        {
            try
            {
                // A relaunch with no arguments does nothing here.
                if (args != null && args.Length > 0)
                {
                    // Process the URI or command line arguments
                    _mainApplication.HandleUriArguments(args, onAppStartup: false);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Error handling instance invocation from SingleInstanceCore");
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            _mainApplication.Application_Exit();

            try
            {
                SingleInstanceCore.SingleInstance.Cleanup();
            }
            catch (System.Exception ex)
            {
                // Cleanup failures are only logged, so shutdown still completes.
                Logger.Debug(ex, "Error during SingleInstance cleanup");
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _mainApplication.OnExit();
            base.OnExit(e);
        }
    }
}
