/*
 * Hosts one WebView2 control at a time, configures its CoreWebView2 once initialization succeeds,
 * and offers guarded calls that run scripts and dispatch DOM CustomEvents in the page. String web
 * messages are optionally parsed into a WebAppEventDetail for WebAppEventHandler and are then
 * raised unchanged through RawMessageReceived. Browser process failures go through
 * WebViewCrashRecovery, which chooses reload, recreate or give up; recreation builds a new
 * WebView2 on the application dispatcher, raises BeforeRecreate and then WebViewChanged, and
 * re-initializes it. The _disposed and _isAvailable flags are shared by every path, and any
 * InvalidOperationException from a script call marks the host unavailable until initialization or
 * recovery succeeds again. Code that holds the WebView instance has to re-read it after
 * WebViewChanged.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using NLog;
using DraleDex.Common.WebView.Messages;

namespace DraleDex.Common.WebView;

public sealed class WebViewHostController : IWebAppMessenger, IDisposable
{
    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    
    private readonly WebViewHostOptions _options;
    private readonly WebViewCrashRecovery _crashRecovery;
    /// <summary>
    /// Replaced on every recreation; the WebView property always returns the current instance.
    /// </summary>
    private WebView2 _webView;
    private bool _disposed;
    /// <summary>
    /// Set false on failed initialization, a process failure or an InvalidOperationException from a
    /// call into the page; set true again by successful initialization, a reload, or recreation.
    /// </summary>
    private bool _isAvailable = true;

    public WebViewHostController(WebViewHostOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        // Values below 1 fall back to 3 with a warning, e.g. 0 or -2 become 3, while 5 is kept.
        var maxAttempts = options.MaxCrashRecoveryAttempts < 1
            ? 3
            : options.MaxCrashRecoveryAttempts;
        if (maxAttempts != options.MaxCrashRecoveryAttempts)
        {
            Logger.Warn($"{options.LogName}: MaxCrashRecoveryAttempts={options.MaxCrashRecoveryAttempts} is invalid; using default {maxAttempts}");
        }
        _crashRecovery = new WebViewCrashRecovery(maxAttempts);
        // CoreWebView2 stays null until initialization completes, so until then the dispatch
        // methods skip and Navigate, Reload and OpenDevTools do nothing.
        CreateAndAssignWebView();
    }

    public WebView2 WebView => _webView;
    public bool IsAvailable => _isAvailable;
    /// <summary>
    /// Raised with true after the core handlers are attached and with false on failure, including
    /// after each recreation.
    /// </summary>
    public event EventHandler<bool> Initialized;

    /// <summary>
    /// Awaited before RawMessageReceived is raised for the same message.
    /// </summary>
    public Func<WebAppEventDetail, Task> WebAppEventHandler { get; set; }
    public event EventHandler<string> RawMessageReceived;
    public event EventHandler DomContentLoaded;
    public event EventHandler WebViewChanged;
    public event EventHandler BeforeRecreate;

    /// <summary>
    /// Always acts on the current control, so after a recreation it targets the new instance.
    /// </summary>
    public Task EnsureCoreWebView2Async() => _webView.EnsureCoreWebView2Async();

    public void Navigate(string url = null)
    {
        // An explicit URL wins; otherwise BuildUrl runs again on each call, so it can reflect
        // current settings.
        var target = url ?? _options.BuildUrl?.Invoke();
        if (string.IsNullOrEmpty(target))
        {
            Logger.Warn(_options.LogName + " Navigate skipped because no URL was provided");
            return;
        }

        // With no CoreWebView2 yet, the navigation is dropped without a log entry.
        _webView.CoreWebView2?.Navigate(target);
    }

    public void Reload() => _webView.CoreWebView2?.Reload();

    public void OpenDevTools() => _webView.CoreWebView2?.OpenDevToolsWindow();

    public async Task DispatchAppEventAsync(AppEventMessage appEvent)
    {
        if (_disposed || !_isAvailable || _webView.CoreWebView2 == null)
        {
            Logger.Warn("DispatchAppEventAsync skipped because CoreWebView2 is not available");
            return;
        }

        var serializedData = JsonConvert.SerializeObject(appEvent);
        // Serializing the name turns it into a quoted, escaped JavaScript string literal for
        // console.log.
        var serializedName = JsonConvert.SerializeObject(appEvent.Name);
        // The whole message becomes the CustomEvent detail, so the page reads detail.name and
        // detail.metadata; the doubled braces in the interpolated form produce literal braces in
        // the script.
        var script = string.IsNullOrEmpty(_options.DispatchDebugConsolePrefix)
            ? "window.dispatchEvent(new CustomEvent('appEvent', { detail: " + serializedData + " }));"
            : $"console.log('{_options.DispatchDebugConsolePrefix} dispatching appEvent:', {serializedName}); window.dispatchEvent(new CustomEvent('appEvent', {{ detail: {serializedData} }}));";

        try
        {
            await _webView.CoreWebView2.ExecuteScriptAsync(script);
            Logger.Debug("Dispatched appEvent to " + _options.LogName + ": " + appEvent.Name);
        }
        catch (InvalidOperationException ex)
        {
            // Only InvalidOperationException is caught; it marks the host unavailable so later
            // calls skip, while other exceptions reach the caller.
            _isAvailable = false;
            Logger.Error(ex, "DispatchAppEventAsync failed because WebView2 is no longer valid");
        }
    }

    public async Task DispatchCustomEventAsync(string eventName, object detail)
    {
        if (_disposed || !_isAvailable || _webView.CoreWebView2 == null)
        {
            Logger.Warn("DispatchCustomEventAsync skipped because CoreWebView2 is not available");
            return;
        }

        var serializedName = JsonConvert.SerializeObject(eventName);
        var serializedDetail = JsonConvert.SerializeObject(detail);
        // For eventName "auth" this yields window.dispatchEvent(new CustomEvent("auth", { detail:
        // ... })), with detail being the JSON of the object.
        var script = $"window.dispatchEvent(new CustomEvent({serializedName}, {{ detail: {serializedDetail} }}));";

        try
        {
            await _webView.CoreWebView2.ExecuteScriptAsync(script);
            Logger.Debug("Dispatched " + eventName + " to " + _options.LogName);
        }
        catch (InvalidOperationException ex)
        {
            _isAvailable = false;
            Logger.Error(ex, "DispatchCustomEventAsync failed because WebView2 is no longer valid");
        }
    }

    public async Task ExecuteScriptAsync(string script)
    {
        // Skips silently, without the warning the dispatch methods log, and the script's result is
        // discarded.
        if (_disposed || !_isAvailable || _webView.CoreWebView2 == null)
            return;

        try
        {
            await _webView.CoreWebView2.ExecuteScriptAsync(script);
        }
        catch (InvalidOperationException ex)
        {
            _isAvailable = false;
            Logger.Error(ex, "ExecuteScriptAsync failed because WebView2 is no longer valid");
        }
    }

    public async Task AddScriptToExecuteOnDocumentCreatedAsync(string script)
    {
        // Only a missing CoreWebView2 is checked here, and any exception from the call reaches the
        // caller.
        if (_webView.CoreWebView2 == null)
            return;

        await _webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
    }

    public async Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson)
    {
        if (_disposed || !_isAvailable || _webView.CoreWebView2 == null)
        {
            Logger.Warn("CallDevToolsProtocolMethodAsync skipped because CoreWebView2 is not available");
            // An empty string is returned both when the call is skipped and when it throws
            // InvalidOperationException.
            return string.Empty;
        }

        try
        {
            return await _webView.CoreWebView2.CallDevToolsProtocolMethodAsync(
                methodName,
                parametersAsJson);
        }
        catch (InvalidOperationException ex)
        {
            _isAvailable = false;
            Logger.Error(ex, "CallDevToolsProtocolMethodAsync failed because WebView2 is no longer valid");
            return string.Empty;
        }
    }

    public void Dispose()
    {
        // Repeat calls do nothing; _disposed also stops the crash-recovery and recreation paths.
        if (_disposed)
            return;

        _disposed = true;
        // Handlers are detached before disposal so the disposed control keeps no references to
        // this controller.
        DetachWebViewEvents(_webView);
        _webView.Dispose();
    }

    private void CreateAndAssignWebView()
    {
        var newWebView = new WebView2();
        // Attached before Source is set, so the completion event cannot be missed.
        newWebView.CoreWebView2InitializationCompleted += WebView_OnInitialized;

        var url = _options.BuildUrl?.Invoke();
        // An empty or null URL leaves Source unset, so the control waits for
        // EnsureCoreWebView2Async before it has a core.
        if (!string.IsNullOrEmpty(url))
            newWebView.Source = new Uri(url);

        _webView = newWebView;
    }

    private void WebView_OnInitialized(object sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        if (!e.IsSuccess)
        {
            // Failure keeps the control unusable, and Initialized(false) tells subscribers not to
            // wait for it.
            _isAvailable = false;
            Logger.Error(e.InitializationException, _options.LogName + " WebView initialization failed");
            Initialized?.Invoke(this, false);
            return;
        }

        // The sender is used instead of _webView so the handlers attach to the instance that
        // actually finished initializing.
        if (sender is not WebView2 initializedWebView || initializedWebView.CoreWebView2 == null)
        {
            _isAvailable = false;
            Logger.Error(_options.LogName + " WebView initialization completed without a usable CoreWebView2 sender");
            Initialized?.Invoke(this, false);
            return;
        }

        CoreWebView2 webview = initializedWebView.CoreWebView2;
        Logger.Trace(_options.LogName + " WebView initialized");
        _isAvailable = true;

        webview.Settings.UserAgent = _options.UserAgentProduct + "/" +
                                    Assembly.GetExecutingAssembly().GetName().Version;
        // Each setting is only switched off when its option is true; false leaves the WebView2
        // default.
        if (_options.DisableStatusBar)
            webview.Settings.IsStatusBarEnabled = false;
        if (_options.DisableContextMenus)
            webview.Settings.AreDefaultContextMenusEnabled = false;
        if (_options.DisableBrowserAcceleratorKeys)
            webview.Settings.AreBrowserAcceleratorKeysEnabled = false;

        // These five subscriptions must match the ones removed in DetachWebViewEvents, or handlers
        // leak onto replaced controls.
        webview.WebMessageReceived += CoreWebView2_WebMessageReceived;
        webview.NewWindowRequested += CoreWebView2_NewWindowRequested;
        webview.DOMContentLoaded += CoreWebView2_OnDOMContentLoaded;
        webview.ProcessFailed += CoreWebView2_ProcessFailed;
        webview.NavigationStarting += CoreWebView2_NavigationStarting;

        // Raised last, so subscribers can navigate or dispatch at once.
        Initialized?.Invoke(this, true);
    }

    private void DetachWebViewEvents(WebView2 targetWebView)
    {
        targetWebView.CoreWebView2InitializationCompleted -= WebView_OnInitialized;

        try
        {
            // Reading CoreWebView2 on a control whose core was already invalidated can throw,
            // hence the catch below.
            if (targetWebView.CoreWebView2 != null)
            {
                targetWebView.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                targetWebView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                targetWebView.CoreWebView2.DOMContentLoaded -= CoreWebView2_OnDOMContentLoaded;
                targetWebView.CoreWebView2.ProcessFailed -= CoreWebView2_ProcessFailed;
                targetWebView.CoreWebView2.NavigationStarting -= CoreWebView2_NavigationStarting;
            }
        }
        catch (InvalidOperationException)
        {
            // The hidden WPF HwndHost can have a CoreWebView2 reference that WebView2 has already invalidated.
        }
    }

    private void CoreWebView2_OnDOMContentLoaded(object sender, object e)
    {
        // Reaching DOMContentLoaded resets the recovery tracker, so a page that loads again starts
        // a fresh count.
        _crashRecovery.Reset();
        DomContentLoaded?.Invoke(this, EventArgs.Empty);
        // Keyboard focus moves into the page after each load.
        _webView.Focus();
    }

    /// <summary>
    /// async void event handler, so every step that can throw is wrapped to keep exceptions off the
    /// dispatcher.
    /// </summary>
    private async void CoreWebView2_WebMessageReceived(object sender,
        CoreWebView2WebMessageReceivedEventArgs args)
    {
        string response;
        try
        {
            // TryGetWebMessageAsString throws when the page posted a non-string message; such
            // messages and empty strings are dropped.
            response = args.TryGetWebMessageAsString();
            if (string.IsNullOrEmpty(response))
                return;
        }
        catch (Exception)
        {
            return;
        }

        // Parsing only happens when enabled, successful and a handler is set; RawMessageReceived
        // is raised afterwards regardless, even if parsing fails or the handler throws.
        if (_options.ParseWebAppEvents && 
            WebAppEventParser.TryParse(response, out var detail) && 
            detail != null &&
            WebAppEventHandler != null)
        {
            try
            {
                await WebAppEventHandler(detail);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, _options.LogName + " WebAppEventHandler failed");
            }
        }

        try
        {
            RawMessageReceived?.Invoke(this, response);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, _options.LogName + " RawMessageReceived handler failed");
        }
    }

    private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        // A null ShouldHandleNewWindow falls back to ShouldInterceptNavigation; true sets Handled,
        // so WebView2 opens no window, and with both predicates null the default behaviour
        // applies.
        if ((_options.ShouldHandleNewWindow ?? _options.ShouldInterceptNavigation)?.Invoke(e.Uri) == true)
        {
            e.Handled = true;
        }
    }

    private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
    {
        // A true result cancels the navigation; a null predicate allows every navigation.
        if (_options.ShouldInterceptNavigation?.Invoke(e.Uri) == true)
        {
            e.Cancel = true;
        }
    }

    private async void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
    {
        try
        {
            if (_disposed)
                return;

            // Marked unavailable at once so dispatch calls skip while recovery runs.
            _isAvailable = false;
            Logger.Error($"{_options.LogName} WebView process failed. Kind={e.ProcessFailedKind}");

            var failureKind = MapFailureKind(e.ProcessFailedKind);
            var recoveryAction = _crashRecovery.TryBeginRecovery(
                failureKind,
                _options.RecreateOnBrowserExit);
            // A null action means nothing to do, and EndRecovery is then not called because the
            // try/finally is never entered.
            if (recoveryAction == null)
                return;

            try
            {
                switch (recoveryAction.Value)
                {
                    case WebViewRecoveryAction.Reload:
                        if (_disposed)
                            return;
                        // The existing core is reused, so availability is restored before
                        // reloading it.
                        _isAvailable = true;
                        var currentWebView = _webView.CoreWebView2;
                        currentWebView?.Reload();
                        break;

                    case WebViewRecoveryAction.Recreate:
                        await ReinitializeWebViewAfterCrashAsync();
                        break;

                    case WebViewRecoveryAction.GiveUp:
                        Logger.Error(_options.LogName + " WebView exceeded max crash recovery attempts");
                        break;
                }
            }
            finally
            {
                // Runs after every non-null action, even when recreation throws.
                _crashRecovery.EndRecovery();
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, _options.LogName + " WebView crash recovery failed");
        }
    }

    private async Task ReinitializeWebViewAfterCrashAsync()
    {
        if (_disposed)
            return;

        // Without a WPF Application there is no dispatcher, so recreation is skipped and the host
        // stays unavailable.
        var applicationDispatcher = System.Windows.Application.Current?.Dispatcher;
        if (applicationDispatcher == null)
        {
            Logger.Warn("Cannot reinitialize " + _options.LogName + " WebView because Application dispatcher is unavailable");
            return;
        }

        // InvokeAsync returns a DispatcherOperation<Task>, whose .Task is a Task<Task>; the first
        // await waits for the lambda to run on the dispatcher and the second waits for the
        // returned re-initialization.
        await await applicationDispatcher.InvokeAsync(() =>
        {
            if (_disposed)
                return Task.CompletedTask;

            // Raised while _webView still holds the old control, so subscribers can read it.
            BeforeRecreate?.Invoke(this, EventArgs.Empty);
            var oldWebView = _webView;

            try
            {
                // The old control is detached first so its late events no longer reach this
                // controller.
                DetachWebViewEvents(oldWebView);
                CreateAndAssignWebView();

                if (_options.ReplaceHostedWebViewOnRecreate)
                {
                    // Without this option, hosts must put the new control into their layout
                    // themselves when WebViewChanged fires.
                    ReplaceHostedWebView(oldWebView, _webView);
                }

                // Set before the new core exists; the dispatch methods still skip until
                // CoreWebView2 is non-null.
                _isAvailable = true;
                WebViewChanged?.Invoke(this, EventArgs.Empty);

                return ReinitializeCoreWebViewAsync();
            }
            finally
            {
                // Disposes the old control once the new one is assigned, before its
                // re-initialization finishes, and also when any step above throws.
                oldWebView.Dispose();
            }
        }).Task;
    }

    private async Task ReinitializeCoreWebViewAsync()
    {
        if (_disposed)
            return;

        try
        {
            // On success WebView_OnInitialized runs for the new control, attaching handlers and
            // raising Initialized.
            await _webView.EnsureCoreWebView2Async();
            Logger.Warn(_options.LogName + " WebView reinitialized after browser process failure");
        }
        catch (Exception ex)
        {
            _isAvailable = false;
            Logger.Error(ex, _options.LogName + " WebView reinitialization failed after browser process failure");
        }
    }

    private static void ReplaceHostedWebView(WebView2 oldWebView, WebView2 newWebView)
    {
        // Only three parent cases are handled: a ContentPresenter or ContentControl whose Content
        // is exactly the old control, or a Panel; any other parent leaves the tree unchanged.
        if (oldWebView.Parent is not FrameworkElement parent)
            return;

        switch (parent)
        {
            case ContentPresenter contentPresenter when ReferenceEquals(contentPresenter.Content, oldWebView):
                contentPresenter.Content = newWebView;
                break;
            case ContentControl contentControl when ReferenceEquals(contentControl.Content, oldWebView):
                contentControl.Content = newWebView;
                break;
            case Panel panel:
                var index = panel.Children.IndexOf(oldWebView);
                if (index >= 0)
                {
                    // Removing and inserting at the same index keeps the layout slot, e.g. an old
                    // control at index 2 of 4 children is replaced at index 2.
                    panel.Children.RemoveAt(index);
                    panel.Children.Insert(index, newWebView);
                }
                break;
        }
    }

    private static WebViewProcessFailureKind MapFailureKind(CoreWebView2ProcessFailedKind kind)
    {
        // Every kind not listed maps to Other.
        return kind switch
        {
            CoreWebView2ProcessFailedKind.BrowserProcessExited => WebViewProcessFailureKind.BrowserProcessExited,
            CoreWebView2ProcessFailedKind.RenderProcessExited => WebViewProcessFailureKind.RenderProcessExited,
            CoreWebView2ProcessFailedKind.RenderProcessUnresponsive => WebViewProcessFailureKind.RenderProcessUnresponsive,
            _ => WebViewProcessFailureKind.Other
        };
    }
}
