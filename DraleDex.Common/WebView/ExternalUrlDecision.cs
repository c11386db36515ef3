namespace DraleDex.Common.WebView;

/// <summary>
/// What <see cref="ExternalUrlRouter.Route"/> decided for a URL the embedded web app tries to open.
/// </summary>
public sealed class ExternalUrlDecision
{
    public ExternalUrlAction Action { get; init; }

    /// <summary>The URL to hand to the OS browser (<see cref="ExternalUrlAction.OpenExternally"/>).</summary>
    public string ExternalUrl { get; init; }

    /// <summary>Why the URL was blocked when it could not be read.</summary>
    public Exception Error { get; init; }

    /// <summary>The "referrer" query value of a premium/upgrade link.</summary>
    public string Referrer { get; init; }

    /// <summary>The "coupon" query value of a premium/upgrade link.</summary>
    public string Coupon { get; init; }
}
