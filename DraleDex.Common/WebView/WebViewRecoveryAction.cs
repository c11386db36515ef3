namespace DraleDex.Common.WebView;

/// <summary>
/// What the host should do in response to a <see cref="WebViewProcessFailureKind"/>.
/// </summary>
public enum WebViewRecoveryAction
{
    /// <summary>Take no action.</summary>
    None,

    /// <summary>Dispose the control, build a fresh one, and reload the web app.</summary>
    Recreate,

    /// <summary>Reload the existing control in place.</summary>
    Reload,

    /// <summary>Stop retrying and surface a permanent failure to the user.</summary>
    GiveUp
}
