/*
 * Init-only settings read by WebViewHostController; only UserAgentProduct is required, and the
 * defaults allow three recovery attempts, recreation after browser exit, message parsing, and turn
 * off the status bar, context menus and accelerator keys.
 */
namespace DraleDex.Common.WebView;

public sealed class WebViewHostOptions
{
    public Func<string> BuildUrl { get; init; }
    public required string UserAgentProduct { get; init; }

    public string LogName { get; init; } = "WebView";

    public int MaxCrashRecoveryAttempts { get; init; } = 3;
    public bool RecreateOnBrowserExit { get; init; } = true;

    public bool DisableStatusBar { get; init; } = true;
    public bool DisableContextMenus { get; init; } = true;
    public bool DisableBrowserAcceleratorKeys { get; init; } = true;
    public bool ReplaceHostedWebViewOnRecreate { get; init; }
    public bool ParseWebAppEvents { get; init; } = true;
    public Func<string, bool> ShouldInterceptNavigation { get; init; }
    /// <summary>
    /// When null, new-window requests use ShouldInterceptNavigation instead.
    /// </summary>
    public Func<string, bool> ShouldHandleNewWindow { get; init; }
    public string DispatchDebugConsolePrefix { get; init; }
}
