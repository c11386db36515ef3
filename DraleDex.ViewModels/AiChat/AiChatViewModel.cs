/*
 * Hosts the AI chat web app in the base class's WebView2 and drives its lifecycle. The constructor
 * builds host options that choose the URL and send intercepted navigations to login, sign-up,
 * purchase or external-browser callbacks. Claim and release methods move the single WebView
 * control between content hosts, keyed by an owner object and serialised by a one-permit
 * semaphore. The first AICHAT_LOADED goes through the base's auth-aware load, later ones send the
 * stored starting prompt, and AUTH_STATUS ends loading and may navigate once after login; other
 * events become analytics calls.
 */
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.Common.WebView;
using DraleDex.Common.WebView.Messages;
using DraleDex.EventAggregator;
using DraleDex.ViewModels.Common;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DraleDex.ViewModels.AiChat;

public class AiChatViewModel : WebAppViewModelBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    // The starting prompt is sent to the chat app as a message after it has loaded.
    private string _startingPrompt = "";

    private readonly IAnalytics _analytics;
    private readonly SendFeedback? _sendFeedbackAction;
    private readonly GetCurrentWebViewOwnerName? _getCurrentWebViewOwnerName;
    /// <summary>
    /// One permit, so _webViewOwner and a host's Content are always changed together by one caller
    /// at a time.
    /// </summary>
    private readonly SemaphoreSlim _webViewClaimLock = new(1, 1);

    private object? _webViewOwner;
    /// <summary>
    /// Arms a single Navigate(null) on the next authenticated AUTH_STATUS; set on login and before
    /// recreation, cleared on logout and once the reload fires.
    /// </summary>
    private bool _reloadAfterNextAuthStatus = true;
    /// <summary>
    /// Selects which path AICHAT_LOADED takes; cleared by any AUTH_STATUS, set again on logout and
    /// before recreation.
    /// </summary>
    private bool _isInitialLoad = true;

    public string ChatLoadingAnimation => AssetsHelper.ChatLoadingAnimation;
    public event Action<string>? MessageReceived;
    public WebView2 webView => Host.WebView;

    protected override string WebViewPropertyName => nameof(webView);



    public AiChatViewModel(IAppSettings appSettings,
                           IBrandSpecificConstants brandSpecificConstants,
                           IAnalytics analytics,
                           SendFeedback sendFeedback,
                           IEventAggregator eventAggregator,
                           GetCurrentWebViewOwnerName getCurrentWebViewOwnerName,
                           OpenLoginPage openLoginPage,
                           OpenSignUpPage openSignUpPage,
                           OpenPremiumAction openPremiumAction,
                           OpenUpgradeAction openUpgradeAction)
        : base(appSettings,
               eventAggregator,
               CreateHostOptions(brandSpecificConstants, openLoginPage, openSignUpPage, openPremiumAction, openUpgradeAction))
    {
        _analytics = analytics;
        _sendFeedbackAction = sendFeedback;
        _getCurrentWebViewOwnerName = getCurrentWebViewOwnerName;

        // Removed again in Dispose so the host keeps no reference to this view model.
        Host.RawMessageReceived += OnRawMessageReceived;
    }

    /// <summary>
    /// Builds the WebViewHostOptions for AiChat — connection/auth/theme lifecycle
    /// helpers live in the base.
    /// </summary>
    private static WebViewHostOptions CreateHostOptions(
        IBrandSpecificConstants brandSpecificConstants,
        OpenLoginPage openLoginPage,
        OpenSignUpPage openSignUpPage,
        OpenPremiumAction openPremiumAction,
        OpenUpgradeAction openUpgradeAction)
    {
        var envUrls = new Dictionary<string, string>
        {
            ["DEV"] = "https://dev-app.example/ai-chat",
            ["QA"]  = "https://qa-app.example/unified-ai-chat",
            ["PROD"]= "https://app.writing-assistant.example/ai-chat"
        };

        return new WebViewHostOptions
        {
            LogName = "AiChat",
            UserAgentProduct = "GalvaVioDesktopWindows",
            ReplaceHostedWebViewOnRecreate = true,
            DispatchDebugConsolePrefix = "[AiChat Debug]",
            BuildUrl = () => WebViewUrlBuilder.Build(
                envUrls,
                envKey: "PROD",
                baseUrl: brandSpecificConstants.BaseUrl,
                path: "/ai-chat",
                isDark: SysThemeHelper.IsDarkTheme),
            ShouldInterceptNavigation = url => TryRouteExternalUrl(
                url, brandSpecificConstants,
                openLoginPage, openSignUpPage, openPremiumAction, openUpgradeAction),
        };
    }

    /// <summary>
    /// Shared decision logic for AiChat external URL navigation. Routes the URL through
    /// the allowlist and delegates to the open-page callbacks.
    /// </summary>
    private static bool TryRouteExternalUrl(
        string? url,
        IBrandSpecificConstants brandSpecificConstants,
        OpenLoginPage openLoginPage,
        OpenSignUpPage openSignUpPage,
        OpenPremiumAction openPremiumAction,
        OpenUpgradeAction openUpgradeAction)
    {
        Logger.Trace("navigation started to : " + url);

        // Routes with exact matching against AllowedEditorRoutes, relative to the brand's BaseUrl.
        var decision = ExternalUrlRouter.Route(
            url,
            brandSpecificConstants.AllowedEditorRoutes,
            ExternalUrlMatchMode.Exact,
            brandSpecificConstants.BaseUrl);

        // Only the default case returns false; every recognised action, Block included, reports
        // the navigation as intercepted.
        switch (decision.Action)
        {
            case ExternalUrlAction.OpenPremium:
                openPremiumAction(BuildPurchaseReferrer(source: "ai-chat", decision));
                return true;
            case ExternalUrlAction.OpenUpgrade:
                openUpgradeAction(BuildPurchaseReferrer(source: "ai-chat", decision));
                return true;
            case ExternalUrlAction.OpenLogin:
                openLoginPage();
                return true;
            case ExternalUrlAction.OpenSignUp:
                openSignUpPage();
                return true;
            case ExternalUrlAction.OpenExternally:
                CommonMethods.OpenUrl(decision.ExternalUrl);
                return true;
            case ExternalUrlAction.Block:
                // Block logs the router's error and still returns true, so the URL is not opened
                // anywhere.
                Logger.Warn(decision.Error,
                    "Error while checking AiChat navigation URL (fail-closed): " + url);
                return true;
            default:
                return false;
        }
    }

    // Composes the full referrer string including referrer_data + optional coupon.
    internal static string BuildPurchaseReferrer(string source, ExternalUrlDecision decision)
    {
        // Example: source "ai-chat", Referrer "a b" and Coupon "X1" give
        // "ai-chat-a%20b&coupon=X1"; a null Referrer gives "ai-chat-".
        var escapedData = Uri.EscapeDataString(decision.Referrer ?? string.Empty);
        var referrer = $"{source}-{escapedData}";
        if (!string.IsNullOrEmpty(decision.Coupon))
            referrer += $"&coupon={Uri.EscapeDataString(decision.Coupon)}";
        return referrer;
    }

    public async Task EnsureInitializedAsync()
    {
        await Host.EnsureCoreWebView2Async();
    }

    public async Task ClaimWebViewAsync(object owner, ContentControl host)
    {
        await _webViewClaimLock.WaitAsync();
        try
        {
            // Already owned by this owner and shown in this host: return at once, skipping
            // initialisation and focus.
            if (_webViewOwner == owner && host.Content == webView)
                return;

            // A WPF element can have only one parent, so the control is detached from its current
            // one before it goes into the new host.
            ReclaimWebView();
            _webViewOwner = owner;
            host.Content = webView;
        }
        finally
        {
            _webViewClaimLock.Release();
        }

        // Awaited outside the lock so other claims or releases are not blocked while CoreWebView2
        // starts.
        await EnsureInitializedAsync();

        await _webViewClaimLock.WaitAsync();
        try
        {
            // Checked again because another owner may have claimed the control during the await;
            // focus only if this claim still holds.
            if (_webViewOwner == owner && host.Content == webView)
                webView.Focus();
        }
        finally
        {
            _webViewClaimLock.Release();
        }
    }

    public async Task ReleaseWebViewAsync(object owner, ContentControl host)
    {
        await _webViewClaimLock.WaitAsync();
        try
        {
            // A release from an owner that no longer holds the control is ignored, so it cannot
            // blank a newer host.
            if (_webViewOwner != owner)
                return;

            // Content is cleared only if this host still shows the control.
            if (host.Content == webView)
                host.Content = null;

            _webViewOwner = null;
        }
        finally
        {
            _webViewClaimLock.Release();
        }
    }

    public void ReclaimWebView()
    {
        if (webView.Parent is FrameworkElement currentHost)
        {
            // Clears the parent according to its kind; a parent of any other kind is left as it
            // is.
            switch (currentHost)
            {
                case ContentPresenter presenter:
                    presenter.Content = null;
                    break;
                case ContentControl control:
                    control.Content = null;
                    break;
                case Panel panel:
                    panel.Children.Remove(webView);
                    break;
            }
        }

        // Raised even when nothing was detached, so bindings re-read webView.
        OnPropertyChanged(nameof(webView));
    }

    /// <summary>Called before CoreWebView2 is recreated for a profile/environment change.</summary>
    protected override void OnBeforeWebViewRecreate()
    {
        base.OnBeforeWebViewRecreate();
        // Recreation starts a fresh load: the next AICHAT_LOADED takes the initial path and the
        // next authenticated status reloads once.
        _isInitialLoad = true;
        _reloadAfterNextAuthStatus = true;
    }

    /// <summary>Dispatches login changes: login → navigate; logout → frontend cleanup.</summary>
    protected override async Task HandleLoginUserChangedAsync(bool isLoggedIn)
    {
        if (isLoggedIn)
        {
            _reloadAfterNextAuthStatus = true;
            await LoginAsync();
        }
        else
        {
            // After logout an auth status must not reload; loading is shown again, the initial
            // path is re-armed and the base's auth loading timeout starts.
            _reloadAfterNextAuthStatus = false;
            await LogoutAsync();
            IsLoading = true;
            _isInitialLoad = true;
            StartAuthLoadingTimeout("AiChat");
        }
    }

    /// <summary>AiChat-specific events; common events are handled in the base.</summary>
    protected override async Task HandleWebAppEventAsync(WebAppEventDetail detail)
    {
        switch (detail.Name)
        {
            case "AICHAT_LOADED":
                // First load after start, logout or recreation goes through the base's auth
                // handling; later loads deliver the starting prompt.
                if (_isInitialLoad)
                {
                    await HandleLoadedWithAuthAsync("AiChat");
                }
                else
                {
                    await SendPayloadAsTextAsync();
                }
                // Sent after either path, on every AICHAT_LOADED.
                await SendSetFlagActionAsync();
                break;
            case "AUTH_STATUS":
                HandleAuthStatus(detail);
                break;
            case "FLAG_CLICKED":
                _sendFeedbackAction?.Invoke();
                break;
            default:
                // Any other event name is tried as analytics; the returned bool is not used here.
                HandleAnalyticsEvent(detail);
                break;
        }
    }

    private void HandleAuthStatus(WebAppEventDetail detail)
    {
        // Any AUTH_STATUS ends loading and the initial phase, even when its metadata is missing or
        // not authenticated.
        IsLoading = false;
        _isInitialLoad = false;

        if (!_reloadAfterNextAuthStatus || detail.Metadata == null) return;

        var authStatus = detail.Metadata.ToObject<AuthStatusMetadata>();
        if (authStatus == null) return;

        // Only the status "authenticated" triggers the reload, and the flag is cleared first so it
        // fires once per arming.
        if (authStatus.Status == "authenticated")
        {
            _reloadAfterNextAuthStatus = false;
            Host.Navigate(null);
        }
    }

    private bool HandleAnalyticsEvent(WebAppEventDetail detail)
    {
        if (!TryGetAnalyticsMetadata(detail, out var analyticsMetadata) || analyticsMetadata == null)
            return false;

        // With no owner-name callback, or a null result, active_app is an empty string.
        var activeApp = _getCurrentWebViewOwnerName?.Invoke() ?? string.Empty;
        // Missing optional fields become empty strings or false, so no value in the dictionary is
        // null; appMode is always "App".
        var props = new Dictionary<string, object>
        {
            ["active_app"]   = activeApp,
            ["fromWebApp"]   = analyticsMetadata.FromWebApp,
            ["theme"]        = analyticsMetadata.Theme ?? string.Empty,
            ["premium"]      = analyticsMetadata.Premium ?? false,
            ["authenticated"] = analyticsMetadata.Authenticated ?? false,
            ["appMode"]      = "App",
            ["product"]      = analyticsMetadata.Product ?? string.Empty,
            ["page"]         = analyticsMetadata.Page ?? string.Empty
        };

        _analytics.TrackCustom(detail.Name, props);
        return true;
    }

    private static bool TryGetAnalyticsMetadata(WebAppEventDetail detail, out AnalyticsEventMetadata? analyticsMetadata)
    {
        analyticsMetadata = null;
        if (detail.Metadata == null) return false;

        try
        {
            analyticsMetadata = detail.Metadata.ToObject<AnalyticsEventMetadata>();
            // Accepted only when the metadata is valid and its Type is "Amplitude"; a
            // JsonException during conversion counts as no metadata.
            return analyticsMetadata?.IsValid == true && analyticsMetadata.Type == "Amplitude";
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Sends the starting prompt to the chat web app as the initial payload, then clears it.
    /// </summary>
    private async Task SendPayloadAsTextAsync()
    {
        string text = _startingPrompt;
        // An empty prompt still sends the payload event, just without Text.
        var metadata = !string.IsNullOrEmpty(text)
            ? new DraleDex.ViewModels.Messages.InitialPayloadMetadata { Text = text }
            : new DraleDex.ViewModels.Messages.InitialPayloadMetadata();

        var appEvent = new AppEventMessage("SEND_INITIAL_PAYLOAD", metadata);
        await Host.DispatchAppEventAsync(appEvent);

        // Cleared after a successful dispatch so the prompt is sent once; later loads send an
        // empty payload.
        _startingPrompt = string.Empty;
    }

    /// <summary>
    /// Sends SET_FLAG_ACTION so the chat web app can show/hide its Flag ("Report an issue") button.
    /// </summary>
    private async Task SendSetFlagActionAsync()
    {
        var appEvent = new AppEventMessage(
            "SET_FLAG_ACTION",
            new SetFlagActionMetadata());
        await Host.DispatchAppEventAsync(appEvent);
    }

    private void SetStartingPrompt(string prompt)
    {
        _startingPrompt = prompt;
    }

    public void InitializeChatWithPrompt(string prompt)
    {
        SetStartingPrompt(prompt);

        // While loading, no navigation is started; the stored prompt is sent only from the
        // non-initial AICHAT_LOADED path.
        if (!IsLoading)
        {
            Host.Navigate(null);
        }
    }

    public void OpenDevTools()
    {
        Host.OpenDevTools();
    }

    private void OnRawMessageReceived(object? sender, string response)
    {
        // Forwards every raw host message unchanged to MessageReceived subscribers.
        MessageReceived?.Invoke(response);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Host.RawMessageReceived -= OnRawMessageReceived;
        }
        base.Dispose(disposing);
    }
}
