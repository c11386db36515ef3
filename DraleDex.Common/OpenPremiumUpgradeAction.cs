/*
 * Declares a callback signature that takes one string and returns nothing.
 */
namespace DraleDex.Common
{
    /// <summary>
    /// The delegate itself never checks the string, so null passes through.
    /// </summary>
    public delegate void OpenPremiumUpgradeAction(string referrer);
}
