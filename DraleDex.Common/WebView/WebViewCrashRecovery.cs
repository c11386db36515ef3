namespace DraleDex.Common.WebView;

/// <summary>
/// Decides how the host answers a WebView2 process failure: a browser exit recreates the control (when the
/// host allows it), any other failure reloads it; after <c>maxAttempts</c> recoveries without a page loading
/// again it gives up. One recovery runs at a time.
/// </summary>
public sealed class WebViewCrashRecovery(int maxAttempts)
{
    private int _attempts;
    private bool _isRecovering;

    /// <summary>
    /// Called when the page has loaded again: the failures so far are over.
    /// </summary>
    public void Reset() => _attempts = 0;

    /// <summary>
    /// The action to take, or null while another recovery is still running. Every non-null answer must be
    /// followed by <see cref="EndRecovery"/>.
    /// </summary>
    public WebViewRecoveryAction? TryBeginRecovery(WebViewProcessFailureKind kind, bool recreateOnBrowserExit)
    {
        if (_isRecovering)
            return null;

        _isRecovering = true;
        if (kind == WebViewProcessFailureKind.BrowserProcessExited && !recreateOnBrowserExit)
            return WebViewRecoveryAction.None;

        if (_attempts >= maxAttempts)
            return WebViewRecoveryAction.GiveUp;

        _attempts++;
        return kind == WebViewProcessFailureKind.BrowserProcessExited
            ? WebViewRecoveryAction.Recreate
            : WebViewRecoveryAction.Reload;
    }

    public void EndRecovery() => _isRecovering = false;
}
