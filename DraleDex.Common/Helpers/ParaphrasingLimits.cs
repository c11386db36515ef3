namespace DraleDex.Common.Helpers;

public static class ParaphrasingLimits
{
    public const int FreeWordLimit = 125;

    public static bool IsExceeded(int wordCount, bool isPremium)
        => !isPremium && wordCount > FreeWordLimit;

    /// <summary>
    /// Returns true when a paraphrasing mode is available for the current user.
    /// - premium users -> every mode is available
    /// - non-premium users -> only modes marked as free-user modes are available
    /// </summary>
    public static bool IsModeAvailable(bool freeUserAvailable, bool isPremium)
        => isPremium || freeUserAvailable;

    /// <summary>
    /// Returns true when the mode must be rendered as locked for the current user.
    /// </summary>
    public static bool IsModeLocked(bool freeUserAvailable, bool isPremium)
        => !IsModeAvailable(freeUserAvailable, isPremium);
}
