/*
 * Hosts a WebView2 control that shows a web text editor, choosing the start page from the login
 * state. It keeps navigation inside a set of allowed editor routes and sends other http or https
 * links to the system browser, while links using the app's own protocol go to a navigation
 * callback. Text given to PostText is held until the page posts a READY message, then sent as a
 * JSON check message. Ctrl+F is forwarded to the page as a SEARCH command. Handlers on
 * CoreWebView2 are attached only after initialization succeeds, and Dispose detaches them before
 * disposing the control.
 */
using DesktopErrorFinder.AppSettings;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.CoreChecker.messages;
using DesktopErrorFinder.LanguageResource;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using NLog;
using System;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Input;

namespace DesktopErrorFinder.UIOverlay.ViewModels
{
    public class WebEditorViewModel : ViewModelBase, IDisposable
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Backing field for webView; Dispose clears it directly rather than through the property,
        /// so no change notification is raised.
        /// </summary>
        private WebView2? m_webView21;
        private readonly IAppSettings _appSettingsContext;


        public WebView2? webView
        {
            get => m_webView21;
            set => SetRef(ref m_webView21, value);
        }

        /// <summary>
        /// Because the field is assigned before the check, PropertyChanged fires only when the new
        /// value is non-null; assigning null stays silent.
        /// </summary>
        protected void SetRef<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            field = value;
            if (webView != null) OnPropertyChanged(propertyName);
        }

        public string WebEditorTitle => LocalizationProvider.GetLocalizedString("EditorWindowTitle");
        public CommonMethods.AppNavigation? LtAppNavigation { get; set; }

        /// <summary>
        /// Page to open in place of the default editor; GoToPage stores it before the core exists,
        /// and NavigationStarting uses it once and clears it.
        /// </summary>
        private string _customDestination = string.Empty;
        /// <summary>
        /// Text waiting for the page's READY message; it is emptied once sent.
        /// </summary>
        private string lastText = string.Empty;
        private bool lastTextHtml;

        public WebEditorViewModel(IAppSettings appSettingsContext, CommonMethods.AppNavigation? appNavigation) : base()
        {
            _appSettingsContext = appSettingsContext;
            LtAppNavigation = appNavigation;
            this.webView = new WebView2();
            this.webView.CoreWebView2InitializationCompleted += WebView_OnInitialized;

            Uri destination
                ;
            // A logged-in user's start page is Constants.EditorLoginUrl with the user name and
            // token filled into its first two format slots.
            if (_appSettingsContext.IsUserLoggedIn())
            {
                var user = _appSettingsContext.GetLoginUser();
                var stringBuilder = new StringBuilder();
                stringBuilder.AppendFormat(Constants.EditorLoginUrl, user.UserName, user.UserToken);
                destination = new Uri(stringBuilder.ToString());
            }
            else
            {
                destination = new Uri(string.IsNullOrEmpty (_customDestination) ? "https://editor.example/editor" : _customDestination);
            }
            // Setting Source begins core creation; WebView_OnInitialized then wires the core
            // handlers.
            this.webView.Source = destination;
            this.webView.NavigationStarting += WebView_NavigationStarting;
        }

        /// <summary>
        /// Before the core exists, navigating is impossible, so the address is kept until the page
        /// reaches editor/new.
        /// </summary>
        internal void GoToPage(string destination)
        {
            if (webView.CoreWebView2 == null) _customDestination = destination;
            else
                webView.CoreWebView2.Navigate(destination);
        }

        /// <summary>
        /// On failure nothing is attached, so web messages, new-window requests and Ctrl+F all go
        /// unhandled.
        /// </summary>
        private void WebView_OnInitialized(object? sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                // The user agent is the product token, a slash and the executing assembly's
                // version, or nothing after the slash when the version is null.
                this.webView.CoreWebView2.Settings.UserAgent =
                    $"DraleDexDesktopWindows/{Assembly.GetExecutingAssembly().GetName().Version?.ToString()}";
                
                // Register a handler for the WebMessageReceived event.
                this.webView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
                this.webView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
                this.webView.CoreWebView2.DOMContentLoaded += CoreWebView2_OnDOMContentLoaded;
                this.webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                this.webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                // With the browser's own accelerator keys off, Ctrl+F no longer opens the built-in
                // find bar, which is why WebView_KeyUp forwards it to the page.
                this.webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;

                // Attached only here because WebView_KeyUp dereferences CoreWebView2 without a
                // null check.
                this.webView.KeyUp += WebView_KeyUp;
            }
        }

        private void CoreWebView2_OnDOMContentLoaded(object? sender, EventArgs e)
        {
            // Focus after the DOM loads so typing goes straight into the editor.
            webView.Focus();
        }

        private void WebView_KeyUp(object sender, KeyEventArgs e)
        {
            // HasFlag also matches when Shift or Alt is held along with Control.
            if (e.Key == Key.F && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                var dataToSend = new CommandMessage { command = "SEARCH" };

                var json = JsonConvert.SerializeObject(dataToSend, Formatting.Indented);
                webView.CoreWebView2.PostWebMessageAsJson(json);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The branches are checked in order: app protocol, blocked routes, routes outside the
        /// allowed list and login prefix, which open externally, then the editor/new redirect.
        /// </summary>
        private void WebView_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            var targetUri = e.Uri;
            if (targetUri.StartsWith(Constants.LtProtocol + "://"))
            {
                LtAppNavigation?.Invoke(targetUri);
                e.Cancel = true;
            }
            else if (Constants.NotAllowedEditorRoutes.Contains(targetUri))
            {
                e.Cancel = true;
            }
            else if (!Constants.AllowedEditorRoutes.Contains(targetUri) && !targetUri.StartsWith("https://editor.example/webextension/login", StringComparison.Ordinal))
            {
                e.Cancel = true;
                OpenInBrowser(targetUri);
            }
            else if (targetUri.Equals("https://editor.example/editor/new") && !string.IsNullOrEmpty(_customDestination))
            {
                webView.CoreWebView2.Navigate(_customDestination);
                _customDestination = string.Empty;
            }
        }

        private void CoreWebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            dynamic? data = JsonConvert.DeserializeObject<dynamic?>(args.TryGetWebMessageAsString());
            if (data == null) return;
            // Nothing is pending, so the message is ignored whatever its command.
            if (string.IsNullOrEmpty(lastText)) return;
            if (data.command != "READY") return;
            SendText();
            lastText = string.Empty;
        }

        /// <summary>
        /// Marking the request handled stops WebView2 from opening its own window; allowed, login
        /// and blocked addresses are dropped, and the rest go to the external browser.
        /// </summary>
        private void CoreWebView2_NewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            e.Handled = true;
            var url = e.Uri.ToString();

            if (!Constants.AllowedEditorRoutes.Contains(url) && !url.Contains("https://editor.example/webextension/login") && !Constants.NotAllowedEditorRoutes.Contains(url))
            {
                OpenInBrowser(url);
            }
        }

        /// <summary>
        /// Only absolute http or https addresses reach the shell; for example "mailto:x" is logged
        /// and dropped.
        /// </summary>
        private static void OpenInBrowser(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = uri.AbsoluteUri,
                    UseShellExecute = true
                });
            }
            else
            {
                logger.Warn($"Not opening link with unsupported scheme: {url}");
            }
        }

        public void Dispose()
        {
            var view = m_webView21;
            // A second call finds the field null and returns at once.
            if (view == null) return;
            view.CoreWebView2InitializationCompleted -= WebView_OnInitialized;
            view.NavigationStarting -= WebView_NavigationStarting;
            view.KeyUp -= WebView_KeyUp;
            if (view.CoreWebView2 != null)
            {
                view.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                view.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                view.CoreWebView2.DOMContentLoaded -= CoreWebView2_OnDOMContentLoaded;
            }
            m_webView21 = null;
            view.Dispose();
        }

        public void PostText(string text, bool isHtml)
        {
            // Strips a Windows clipboard HTML header, the Version through EndSelection fields each
            // ending in an ASCII separator, so only the content remains.
            lastText = Regex.Replace(text,
                @"Version:.+[\x00-\x7F]StartHTML:.+[\x00-\x7F]EndHTML:.+[\x00-\x7F]StartFragment:.+[\x00-\x7F]EndFragment:.+[\x00-\x7F]StartSelection:.+[\x00-\x7F]EndSelection:.+[\x00-\x7F]",
                string.Empty); ;
            lastTextHtml = isHtml;
        }

        /// <summary>
        /// With no core the call does nothing; called directly it may send empty text.
        /// </summary>
        internal void SendText()
        {
            var dataToSend = new CheckTextMessage(lastText, lastTextHtml);
            var json = JsonConvert.SerializeObject(dataToSend, Formatting.Indented);
            webView.CoreWebView2?.PostWebMessageAsJson(json);
        }

        /// <summary>
        /// The lowercase property yields the JSON key "command", the same key
        /// CoreWebView2_WebMessageReceived reads from incoming messages.
        /// </summary>
        public class CommandMessage
        {
            public string command { get; set; }
        }
    }
}
