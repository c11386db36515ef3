namespace DraleDex.Common.WebView;

/// <summary>
/// Decision the embedded web app's navigation handler should make for a given URL
/// it tries to open. "Host" refers to the running app hosting the WebView2.
/// </summary>
public enum ExternalUrlAction
{
    /// <summary>Let the WebView navigate normally — no rule matched.</summary>
    AllowNavigation,

    /// <summary>Host should open its in-app Premium upgrade modal (with referrer).</summary>
    OpenPremium,

    /// <summary>Host should trigger the login flow.</summary>
    OpenLogin,

    /// <summary>Host should trigger the sign-up flow.</summary>
    OpenSignUp,

    /// <summary>Host should hand the URL off to the OS default browser.</summary>
    OpenExternally,

    /// <summary>Cancel navigation silently — the URL is intentionally a no-op.</summary>
    Block,

    /// <summary>Host should open its Upgrade-with-app modal (with referrer).</summary>
    OpenUpgrade
}
