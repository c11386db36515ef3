/*
 * Declares one callback shape: a single string in, nothing returned.
 */
namespace DraleDex.Common
{
    /// <summary>
    /// Every attached handler receives the same origin string when invoked.
    /// </summary>
    public delegate void TrackPremiumAttribution(string origin);
}
