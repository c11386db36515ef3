/*
 * Two checking states for a product; Enabled is zero and so the default.
 */
namespace DraleDex.Common.Models.InterProductCommunication;

public enum ProductCheckingState
{
    Enabled,
    Disabled
}
