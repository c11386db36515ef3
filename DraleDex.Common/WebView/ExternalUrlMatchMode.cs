namespace DraleDex.Common.WebView;

public enum ExternalUrlMatchMode
{
    /// <summary>URL must equal the pattern after normalization (scheme + host + path).</summary>
    Exact,

    /// <summary>URL must start with the pattern (useful for SSO connection variants).</summary>
    StartsWith
}
