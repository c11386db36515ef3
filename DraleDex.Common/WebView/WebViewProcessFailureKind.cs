namespace DraleDex.Common.WebView;

/// <summary>
/// Classifies a WebView2 <c>ProcessFailed</c> event into something the host can reason about.
///
/// <para><c>BrowserProcessExited</c> is the aggregated crash; the other kinds are surfaced
/// separately because they don't invalidate the whole embedded web app — a single frame can
/// die without touching the rest of the UI.</para>
/// </summary>
public enum WebViewProcessFailureKind
{
    /// <summary>The browser process exited — the loaded web app is unrecoverable.</summary>
    BrowserProcessExited,

    /// <summary>A render process (tab) exited — web app may or may not be recoverable.</summary>
    RenderProcessExited,

    /// <summary>A render process stopped responding.</summary>
    RenderProcessUnresponsive,

    /// <summary>Any other failure kind — treated as a generic crash.</summary>
    Other
}
