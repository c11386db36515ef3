using System.Web;

namespace DraleDex.Common.WebView;

/// <summary>
/// Decides what the host does with a URL the embedded web app navigates to: allowed routes stay in the
/// WebView, the brand site's premium/upgrade/login/sign-up pages go to the host's own flows, any other
/// web page opens in the OS browser. A URL that can't be read is blocked (fail-closed).
/// </summary>
public static class ExternalUrlRouter
{
    public static ExternalUrlDecision Route(
        string? url,
        IReadOnlyList<string> allowedRoutes,
        ExternalUrlMatchMode matchMode,
        string baseUrl)
    {
        if (string.IsNullOrEmpty(url))
            return new ExternalUrlDecision { Action = ExternalUrlAction.AllowNavigation };

        try
        {
            var uri = new Uri(url, UriKind.Absolute);

            // about:blank, data:, blob: ... belong to the WebView itself
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return new ExternalUrlDecision { Action = ExternalUrlAction.AllowNavigation };

            if (allowedRoutes != null && allowedRoutes.Any(route => Matches(uri, route, matchMode)))
                return new ExternalUrlDecision { Action = ExternalUrlAction.AllowNavigation };

            var baseUri = new Uri(baseUrl, UriKind.Absolute);
            if (IsBrandHost(uri, baseUri))
            {
                var path = uri.AbsolutePath.Trim('/').ToLowerInvariant();
                var query = HttpUtility.ParseQueryString(uri.Query);
                switch (path)
                {
                    case "premium":
                        return new ExternalUrlDecision
                        {
                            Action = ExternalUrlAction.OpenPremium, Referrer = query["referrer"], Coupon = query["coupon"]
                        };
                    case "upgrade":
                        return new ExternalUrlDecision
                        {
                            Action = ExternalUrlAction.OpenUpgrade, Referrer = query["referrer"], Coupon = query["coupon"]
                        };
                    case "signup":
                    case "register":
                        return new ExternalUrlDecision { Action = ExternalUrlAction.OpenSignUp };
                }

                if (path == "login" || path.EndsWith("/login"))
                    return new ExternalUrlDecision { Action = ExternalUrlAction.OpenLogin };
            }

            return new ExternalUrlDecision { Action = ExternalUrlAction.OpenExternally, ExternalUrl = url };
        }
        catch (Exception e)
        {
            return new ExternalUrlDecision { Action = ExternalUrlAction.Block, Error = e };
        }
    }

    // Compares scheme + host + path; the query and fragment don't count.
    private static bool Matches(Uri uri, string route, ExternalUrlMatchMode matchMode)
    {
        if (!Uri.TryCreate(route, UriKind.Absolute, out var routeUri))
            return false;

        var target = Normalize(uri);
        var pattern = Normalize(routeUri);
        return matchMode == ExternalUrlMatchMode.StartsWith
            ? target.StartsWith(pattern, StringComparison.OrdinalIgnoreCase)
            : string.Equals(target, pattern, StringComparison.OrdinalIgnoreCase);
    }

    private static string Normalize(Uri uri) =>
        $"{uri.Scheme}://{uri.Host}{uri.AbsolutePath.TrimEnd('/')}";

    // The brand site and its subdomains (www., app., ...)
    private static bool IsBrandHost(Uri uri, Uri baseUri) =>
        uri.Host.Equals(baseUri.Host, StringComparison.OrdinalIgnoreCase)
        || uri.Host.EndsWith("." + baseUri.Host, StringComparison.OrdinalIgnoreCase);
}
