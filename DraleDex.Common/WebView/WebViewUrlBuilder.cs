/*
 * Builds the page URL from an environment override or base plus path, then appends a theme
 * parameter unless the query already names one, keeping any fragment at the end.
 */
namespace DraleDex.Common.WebView;

public static class WebViewUrlBuilder
{
    public static string Build(
        IReadOnlyDictionary<string, string> envUrls,
        string envKey,
        string baseUrl,
        string path,
        bool isDark)
    {
        var theme = isDark ? "dark" : "default";
        // An override is used verbatim; otherwise exactly one slash joins the parts, e.g. base
        // "a/" with path "p" or "/p" gives "a/p".
        var rawUrl = envUrls.TryGetValue(envKey, out var envUrl)
            ? envUrl
            : baseUrl.TrimEnd('/') + (path.StartsWith('/') ? path : "/" + path);

        if (HasExactThemeQueryParameter(rawUrl))
            return rawUrl;

        var themeParam = "theme=" + theme;
        var hashIndex = rawUrl.IndexOf('#');
        var hasFragment = hashIndex >= 0;
        var baseWithoutFragment = hasFragment ? rawUrl[..hashIndex] : rawUrl;
        var fragment = hasFragment ? rawUrl[hashIndex..] : string.Empty;
        // E.g. "a/p#top" with dark gives "a/p?theme=dark#top", and "a/p?x=1" gives
        // "a/p?x=1&theme=default".
        var separator = baseWithoutFragment.Contains('?') ? '&' : '?';

        return $"{baseWithoutFragment}{separator}{themeParam}{fragment}";
    }

    private static bool HasExactThemeQueryParameter(string url)
    {
        var query = url.AsSpan();
        var queryStart = query.IndexOf('?');
        // A URL with no '?' or ending in '?' has no parameters to check.
        if (queryStart < 0 || queryStart == query.Length - 1)
            return false;

        query = query.Slice(queryStart + 1);
        var fragmentStart = query.IndexOf('#');
        if (fragmentStart >= 0)
            query = query.Slice(0, fragmentStart);

        while (!query.IsEmpty)
        {
            var parameterEnd = query.IndexOf('&');
            var parameter = parameterEnd < 0 ? query : query.Slice(0, parameterEnd);
            query = parameterEnd < 0
                ? ReadOnlySpan<char>.Empty
                : query.Slice(parameterEnd + 1);

            if (parameter.IsEmpty)
                continue;

            var nameEnd = parameter.IndexOf('=');
            var name = nameEnd < 0 ? parameter : parameter.Slice(0, nameEnd);
            // Only the parameter name is compared, ignoring case, so "?THEME=x" and a bare
            // "?theme" match while "?themes=1" or a theme in the fragment does not.
            if (name.Equals("theme".AsSpan(), StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }
}
