/*
 * Hosts the web writing editor inside a WebView2 and bridges it to the desktop app. Host options
 * are built statically and passed to the base constructor: they supply the start URL and a
 * navigation filter that turns editor links into native login, sign-up, purchase or
 * external-browser actions. Named events posted by the page are dispatched to handlers for
 * auth-gated loading, auth status, clipboard reads and analytics forwarding. A clipboard request
 * is answered with a custom event tagged with the request's key, or else by a simulated Ctrl+V
 * sent through DevTools. After DOM content loads, scrollbars are hidden with injected CSS.
 */
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.Common.WebView;
using DraleDex.Common.WebView.Messages;
using DraleDex.EventAggregator;
using DraleDex.ViewModels.Common;
using DraleDex.ViewModels.WritingStudio.message;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace DraleDex.ViewModels.WritingStudio
{
    public class WritingStudioViewModel : WebAppViewModelBase
    {
        /// <summary>
        /// Compared against detail.Name in HandleWebAppEventAsync; the other event names there are
        /// inline literals.
        /// </summary>
        private const string LoadedEventName = "LOADED";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IAnalytics _analytics;

        public WebView2 WebView => Host.WebView;

        protected override string WebViewPropertyName => nameof(WebView);

        public string LoadingAnimation => AssetsHelper.ChatLoadingAnimation;

        public WritingStudioViewModel(
            IAppSettings appSettings,
            IEventAggregator eventAggregator,
            IAnalytics analytics,
            IBrandSpecificConstants brandSpecificConstants,
            OpenLoginPage openLoginPage,
            OpenSignUpPage openSignUpPage,
            OpenPremiumAction openPremiumAction,
            OpenUpgradeAction openUpgradeAction)
            : base(appSettings, eventAggregator, CreateHostOptions(
                brandSpecificConstants, openLoginPage, openSignUpPage, openPremiumAction, openUpgradeAction))
        {
            _analytics = analytics;
        }

        /// <summary>
        /// Static because it runs inside the base constructor call, before this instance exists.
        /// Every input it needs is therefore captured in the lambdas it returns.
        /// </summary>
        private static WebViewHostOptions CreateHostOptions(
            IBrandSpecificConstants brandSpecificConstants,
            OpenLoginPage openLoginPage,
            OpenSignUpPage openSignUpPage,
            OpenPremiumAction openPremiumAction,
            OpenUpgradeAction openUpgradeAction)
        {
            // Environment-keyed start URLs handed to WebViewUrlBuilder.Build together with the key
            // "PROD", the brand base URL and the "/docs/new" path.
            var envUrls = new Dictionary<string, string>
            {
                ["DEV"] = "https://workspace.dev.example/docs/new?backendHost=qa.dev.example",
                ["PROD"] = "https://app.writing-assistant.example/docs/new"
            };

            return new WebViewHostOptions
            {
                LogName = "Writing Studio",
                UserAgentProduct = "GalvaVioDesktopWindows",
                BuildUrl = () => WebViewUrlBuilder.Build(
                    envUrls,
                    "PROD",
                    brandSpecificConstants.BaseUrl,
                    "/docs/new",
                    SysThemeHelper.IsDarkTheme),
                ShouldInterceptNavigation = url => TryRouteExternalUrl(
                    url, brandSpecificConstants, openLoginPage, openSignUpPage, openPremiumAction, openUpgradeAction),
            };
        }

        /// <summary>
        /// Returns true for every routed action, including Block, and false only in the default
        /// case. That false result is the one case this filter leaves to the WebView.
        /// </summary>
        private static bool TryRouteExternalUrl(
            string url,
            IBrandSpecificConstants brandSpecificConstants,
            OpenLoginPage openLoginPage,
            OpenSignUpPage openSignUpPage,
            OpenPremiumAction openPremiumAction,
            OpenUpgradeAction openUpgradeAction)
        {
            Logger.Trace($"navigation started to : {url}");

            // Prefix matching against the brand's allowed editor routes, with the brand base URL
            // for context; the resulting decision carries the action plus any referrer, coupon,
            // external URL or error.
            var decision = ExternalUrlRouter.Route(url, brandSpecificConstants.AllowedEditorRoutes,
                matchMode: ExternalUrlMatchMode.StartsWith, baseUrl: brandSpecificConstants.BaseUrl);

            switch (decision.Action)
            {
                case ExternalUrlAction.OpenPremium:
                    openPremiumAction.Invoke(BuildPurchaseReferrer("writing-studio", decision));
                    return true;
                case ExternalUrlAction.OpenUpgrade:
                    openUpgradeAction.Invoke(BuildPurchaseReferrer("writing-studio", decision));
                    return true;
                case ExternalUrlAction.OpenLogin:
                    openLoginPage.Invoke();
                    return true;
                case ExternalUrlAction.OpenSignUp:
                    openSignUpPage.Invoke();
                    return true;
                case ExternalUrlAction.OpenExternally:
                    CommonMethods.OpenUrl(decision.ExternalUrl);
                    return true;
                // Fail-closed: the navigation is still claimed (true) but nothing is opened, and
                // the error is only logged.
                case ExternalUrlAction.Block:
                    Logger.Warn(decision.Error, $"Error while checking Writing Studio navigation URL (fail-closed): {url}");
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds the source string for the purchase actions. Example: source "writing-studio",
        /// Referrer "top bar", Coupon "X1" gives "writing-studio-top%20bar&amp;coupon=X1". A null
        /// Referrer yields "writing-studio-", and a null or empty Coupon adds no coupon part.
        /// </summary>
        internal static string BuildPurchaseReferrer(string source, ExternalUrlDecision decision)
        {
            var referrer = Uri.EscapeDataString(decision.Referrer ?? string.Empty);
            var purchaseSource = $"{source}-{referrer}";
            if (!string.IsNullOrEmpty(decision.Coupon))
            {
                purchaseSource += $"&coupon={Uri.EscapeDataString(decision.Coupon)}";
            }
            return purchaseSource;
        }

        protected override void OnDomContentLoaded()
        {
            // Hide the page scrollbars. AddScriptToExecuteOnDocumentCreatedAsync
            // re-injects the CSS whenever a new document is created.
            _ = HideScrollbarsAsync();
        }

        /// <summary>
        /// The document-created script covers later navigations; the ExecuteScriptAsync call
        /// applies the same CSS to the document that is already loaded, since it was created before
        /// the script was registered.
        /// </summary>
        private async Task HideScrollbarsAsync()
        {
            // Make sure CoreWebView2 is initialized before injecting scripts.
            await Host.EnsureCoreWebView2Async();

            await Host.AddScriptToExecuteOnDocumentCreatedAsync(@"
        (function() {
            const style = document.createElement('style');
            style.textContent = `
                html, body {
                    -ms-overflow-style: none;   /* IE/Edge legacy */
                    scrollbar-width: none;      /* Firefox */
                }
                html::-webkit-scrollbar,
                body::-webkit-scrollbar {
                    display: none;              /* Chromium/WebView2 */
                }
            `;
            (document.head || document.documentElement).appendChild(style);
        })();
    ");

            await Host.ExecuteScriptAsync(@"
        (function() {
            const style = document.createElement('style');
            style.textContent = 'html::-webkit-scrollbar, body::-webkit-scrollbar { display: none; } html, body { -ms-overflow-style: none; scrollbar-width: none; }';
            (document.head || document.documentElement).appendChild(style);
        })();
    ");
        }

        /// <summary>
        /// Dispatch is by event name only; any name not matched here is passed to
        /// HandleAnalyticsEvent, which quietly drops events that are not valid analytics events.
        /// </summary>
        protected override async Task HandleWebAppEventAsync(WebAppEventDetail detail)
        {
            if (detail.Name == LoadedEventName)
            {
                await HandleLoadedWithAuthAsync("Writing Studio");
            }
            else if (detail.Name == "AUTH_STATUS")
            {
                HandleAuthStatus(detail);
            }
            else if (detail.Name == "readClipboard")
            {
                await HandleReadClipboardAsync(detail);
            }
            else
            {
                HandleAnalyticsEvent(detail);
            }
        }

        /// <summary>
        /// Answers the page's clipboard request. The reply goes out as a custom event named from
        /// the key, e.g. key "p7" gives "appEvent_p7" carrying { detail: { key, clipboardData,
        /// clipboardHtml } }. Without a key, or when the clipboard yields neither text nor HTML, it
        /// falls back to a simulated Ctrl+V.
        /// </summary>
        private async Task HandleReadClipboardAsync(WebAppEventDetail detail)
        {
            if (!Host.IsAvailable || WebView.CoreWebView2 == null)
            {
                Logger.Warn("HandleReadClipboardAsync skipped because CoreWebView2 is not available");
                return;
            }

            var key = detail.Metadata?.Value<string>("key");

            if (string.IsNullOrEmpty(key))
            {
                Logger.Warn("readClipboard received without a key; falling back to native paste");
                await SimulateNativePasteAsync();
                return;
            }

            var (clipboardData, clipboardHtml) = ReadClipboardSafely();

            if (string.IsNullOrEmpty(clipboardData) && string.IsNullOrEmpty(clipboardHtml))
            {
                Logger.Warn("Failed to read clipboard contents; falling back to native paste");
                await SimulateNativePasteAsync();
                return;
            }

            var payload = new ClipboardMetadata(key, clipboardData, clipboardHtml);
            await Host.DispatchCustomEventAsync($"appEvent_{key}", new
            {
                detail = payload
            });
        }

        /// <summary>
        /// Clipboard access is marshalled onto the application dispatcher thread. A COMException on
        /// a read is retried up to three times, sleeping 50 ms after each failure, so at most 150
        /// ms is spent waiting. It returns two empty strings when there is no dispatcher or every
        /// attempt fails.
        /// </summary>
        private (string text, string html) ReadClipboardSafely()
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                Logger.Error("Cannot read clipboard: no application dispatcher available");
                return (string.Empty, string.Empty);
            }

            return dispatcher.Invoke(() =>
            {
                const int maxAttempts = 3;
                for (int i = 0; i < maxAttempts; i++)
                {
                    try
                    {
                        var text = System.Windows.Clipboard.ContainsText()
                            ? System.Windows.Clipboard.GetText(TextDataFormat.UnicodeText)
                            : string.Empty;

                        // The HTML clipboard format wraps markup in a header and full document, so
                        // only the marked fragment is kept.
                        var html = System.Windows.Clipboard.ContainsText(TextDataFormat.Html)
                            ? ExtractHtmlFragment(System.Windows.Clipboard.GetText(TextDataFormat.Html))
                            : string.Empty;

                        return (text, html);
                    }
                    catch (COMException ex)
                    {
                        Logger.Debug($"Clipboard read attempt {i + 1} failed: {ex.Message}");
                        Thread.Sleep(50);
                    }
                }

                Logger.Warn("Failed to read clipboard after multiple attempts");
                return (string.Empty, string.Empty);
            });
        }

        /// <summary>
        /// Example:
        /// "Version:0.9…&lt;body&gt;&lt;!--StartFragment--&gt;&lt;b&gt;Hi&lt;/b&gt;&lt;!--EndFragment--&gt;&lt;/body&gt;"
        /// gives "&lt;b&gt;Hi&lt;/b&gt;". Markers are matched case-insensitively. If either is
        /// missing, or the end comes before the start, the whole input is returned unchanged.
        /// </summary>
        private static string ExtractHtmlFragment(string cfHtml)
        {
            if (string.IsNullOrEmpty(cfHtml))
                return string.Empty;

            const string startFragment = "<!--StartFragment-->";
            const string endFragment = "<!--EndFragment-->";

            var startIndex = cfHtml.IndexOf(startFragment, StringComparison.OrdinalIgnoreCase);
            var endIndex = cfHtml.IndexOf(endFragment, StringComparison.OrdinalIgnoreCase);

            if (startIndex >= 0 && endIndex > startIndex)
            {
                startIndex += startFragment.Length;
                return cfHtml.Substring(startIndex, endIndex - startIndex).Trim();
            }

            return cfHtml;
        }

        /// <summary>
        /// Focus comes first so the synthetic keys reach the web view. The four events must keep
        /// this down/down/up/up order to form a complete chord. Failures are logged and not
        /// rethrown, so a failed paste never faults the event handler.
        /// </summary>
        private async Task SimulateNativePasteAsync()
        {
            if (!Host.IsAvailable || WebView.CoreWebView2 == null)
            {
                Logger.Warn("SimulateNativePasteAsync skipped because CoreWebView2 is not available");
                return;
            }

            try
            {
                WebView.Focus();

                // Ctrl down (VK_CONTROL)
                await SendKeyEventAsync("keyDown", 17, "Control", "ControlLeft", modifiers: 0);

                // 'V' down with ctrl modifier (VK_V + ctrl modifier 2)
                await SendKeyEventAsync("rawKeyDown", 86, "v", "KeyV", modifiers: 2);
                await SendKeyEventAsync("keyUp", 86, "v", "KeyV", modifiers: 2);

                // Ctrl up
                await SendKeyEventAsync("keyUp", 17, "Control", "ControlLeft", modifiers: 0);

                Logger.Debug("Dispatched Ctrl+V paste to Writing Studio");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SimulateNativePasteAsync failed to simulate paste");
            }
        }

        /// <summary>
        /// Serializes the event as a DevTools Protocol Input.dispatchKeyEvent payload. Property
        /// names come from the anonymous type, so renaming a local or parameter changes the JSON
        /// field name. The Windows and native key codes are set to the same value.
        /// </summary>
        private async Task SendKeyEventAsync(string type, int virtualKeyCode, string key, string code, int modifiers)
        {
            var keyEvent = new
            {
                type,
                modifiers,
                windowsVirtualKeyCode = virtualKeyCode,
                nativeVirtualKeyCode = virtualKeyCode,
                key,
                code
            };

            var json = JsonConvert.SerializeObject(keyEvent);
            await Host.CallDevToolsProtocolMethodAsync("Input.dispatchKeyEvent", json);
        }

        /// <summary>
        /// Clears the loading flag for every AUTH_STATUS event, whether or not it carries metadata.
        /// </summary>
        private void HandleAuthStatus(WebAppEventDetail detail)
        {
            IsLoading = false;

            if (detail.Metadata == null)
            {
                return;
            }

            _ = detail.Metadata.ToObject<AuthStatusMetadata>()?.Status != "authenticated";
        }

        /// <summary>
        /// Forwards an event to the tracker only when its metadata parses, has analyticsEvent set,
        /// and has type exactly "Amplitude". The event name becomes the tracked event name and
        /// eventProperties its properties. The bool result reports whether the event was forwarded.
        /// </summary>
        private bool HandleAnalyticsEvent(WebAppEventDetail detail)
        {
            if (detail.Metadata == null)
            {
                return false;
            }

            StudioAnalyticsEventMetadata? metadata;
            try
            {
                metadata = detail.Metadata.ToObject<StudioAnalyticsEventMetadata>();
            }
            catch (JsonException)
            {
                // Malformed event metadata; drop the event instead of crashing the dispatch loop.
                return false;
            }

            if (metadata is not { IsValid: true } || metadata.Type != "Amplitude")
            {
                return false;
            }

            _analytics.TrackCustom(detail.Name, metadata.EventProperties);
            return true;
        }
    }
}
