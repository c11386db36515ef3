/*
 * Six installation states for a product; Unknown is zero and the default.
 */
namespace DraleDex.Common.Models.InterProductCommunication;

public enum ProductInstallationState
{
    Unknown,
    Unavailable,
    NotInstalled,
    Blacklisted,
    Disabled,
    Installed
}
