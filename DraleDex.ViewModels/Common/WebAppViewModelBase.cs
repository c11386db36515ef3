using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.AppSettings;
using DraleDex.Common.Models;
using DraleDex.Common.WebView;
using DraleDex.Common.WebView.Messages;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.Common.Helpers;

namespace DraleDex.ViewModels.Common
{
    /// <summary>
    /// Base for view models that drive a WebView2-hosted web page and need the same
    /// runtime surface: loading flag, theme, login/logout dispatch, host recreation,
    /// and event-aggregator subscriptions.
    /// </summary>
    public abstract partial class WebAppViewModelBase : ObservableObject, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Suppresses login-event forwarding until the page has finished its first load.
        /// Reset to <c>true</c> on host recreation so only the genuine post-reload action
        /// is delivered.
        /// </summary>
        protected bool SuppressLoginEvents { get; set; } = true;

        [ObservableProperty] private bool _isLoading = true;

        protected WebAppViewModelBase(IAppSettings appSettings, IEventAggregator eventAggregator,
            WebViewHostOptions options)
        {
            AppSettings = appSettings;
            _eventAggregator = eventAggregator;

            Host = new WebViewHostController(options)
            {
                WebAppEventHandler = OnHostWebAppEventReceivedAsync
            };
            Host.WebViewChanged += OnHostWebViewChanged;
            Host.DomContentLoaded += OnHostDomContentLoaded;
            Host.BeforeRecreate += OnHostBeforeRecreate;

            SysThemeHelper.ThemeChanged += OnSystemThemeChanged;
            _eventAggregator.Subscribe<LoginUserChangedEvent>(OnLoginUserChanged);
        }

        protected NLog.Logger Logger => NLog.LogManager.GetLogger(GetType().FullName);
        protected IAppSettings AppSettings { get; }
        protected WebViewHostController Host { get; }

        /// <summary>
        /// Name of the property reported under <see cref="WebViewHostController.WebViewChanged"/>
        /// so the bound view rebinds.
        /// </summary>
        protected abstract string WebViewPropertyName { get; }

        protected virtual void OnDomContentLoaded()
        {
        }

        protected virtual void OnBeforeWebViewRecreate()
        {
            // Login events raised while the page reloads would otherwise be forwarded
            // before the page is ready again.
            SuppressLoginEvents = true;
            IsLoading = true;
        }

        protected abstract Task HandleWebAppEventAsync(WebAppEventDetail detail);

        protected virtual async Task HandleLoginUserChangedAsync(bool isLoggedIn)
        {
            if (isLoggedIn)
                await LoginAsync();
            else
                await LogoutAsync();
        }

        /// <summary>
        /// Dispatches the signed-in user's id token to the page as UPDATE_USER_ID_TOKEN.
        /// </summary>
        public async Task LoginAsync()
        {
            if (!AppSettings.IsUserLoggedIn())
            {
                Logger.Warn("LoginAsync called but user is not logged in");
                return;
            }

            var user = AppSettings.GetLoginUser();
            var eventMessage = new AppEventMessage("UPDATE_USER_ID_TOKEN",
                new UserIdTokenMetadata(user.IdToken, "DESKTOP_WINDOWS"));
            await Host.DispatchAppEventAsync(eventMessage);
        }

        /// <summary>
        /// Dispatches an empty id token, putting the page back into its logged-out state.
        /// </summary>
        public async Task LogoutAsync()
        {
            var eventMessage = new AppEventMessage("UPDATE_USER_ID_TOKEN",
                new UserIdTokenMetadata("empty-token", "DESKTOP_WINDOWS"));
            await Host.DispatchAppEventAsync(eventMessage);
        }

        /// <summary>
        /// Forces the loading indicator off if it is still on after 3 seconds.
        /// </summary>
        protected void StartAuthLoadingTimeout(string logContext)
        {
            _ = Task.Run(async () =>
            {
                await Task.Delay(3000);
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    if (!IsLoading)
                        return;

                    IsLoading = false;
                    Logger.Warn($"{logContext} auth timeout: IsLoading was still true after 3 seconds, forcing visibility.");
                });
            });
        }

        /// <summary>
        /// Authenticates the page for a DOM_CONTENT_LOADED: dispatches the login/logout
        /// action, starts the 3-second fallback timeout, and only then opens
        /// <see cref="SuppressLoginEvents"/>.
        /// </summary>
        protected async Task HandleLoadedWithAuthAsync(string logContext)
        {
            if (AppSettings.IsUserLoggedIn())
            {
                await LoginAsync();
                StartAuthLoadingTimeout(logContext);
            }
            else
            {
                await LogoutAsync();
                IsLoading = false;
            }

            // Only forward login events from here on.
            SuppressLoginEvents = false;
        }

        protected Task SendThemeChangedAsync()
        {
            // Pages expect the theme as "dark" or "default".
            string appTheme = SysThemeHelper.IsDarkTheme ? "dark" : "default";
            var eventMessage = new AppEventMessage("SWITCH_THEME", new SwitchThemeMetadata(appTheme));
            return Host.DispatchAppEventAsync(eventMessage);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            SysThemeHelper.ThemeChanged -= OnSystemThemeChanged;
            _eventAggregator.Unsubscribe<LoginUserChangedEvent>(OnLoginUserChanged);
            Host.WebAppEventHandler = null;
            Host.WebViewChanged -= OnHostWebViewChanged;
            Host.DomContentLoaded -= OnHostDomContentLoaded;
            Host.BeforeRecreate -= OnHostBeforeRecreate;
            Host.Dispose();
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private async Task OnHostWebAppEventReceivedAsync(WebAppEventDetail detail)
        {
            try
            {
                await HandleWebAppEventAsync(detail);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "HandleWebAppEventAsync failed");
            }
        }

        private void OnHostWebViewChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(WebViewPropertyName);
        }

        private void OnHostDomContentLoaded(object? sender, EventArgs e)
        {
            OnDomContentLoaded();
        }

        private void OnHostBeforeRecreate(object? sender, EventArgs e)
        {
            OnBeforeWebViewRecreate();
        }

        private async void OnSystemThemeChanged(object? sender, EventArgs e)
        {
            try
            {
                await SendThemeChangedAsync();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "OnSystemThemeChanged handler failed");
            }
        }

        private void OnLoginUserChanged(LoginUserChangedEvent evt)
        {
            if (SuppressLoginEvents)
                return;

            Application.Current?.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    await HandleLoginUserChangedAsync(AppSettings.IsUserLoggedIn());
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "OnLoginUserChanged handler failed");
                }
            });
        }
    }
}
