/*
 * Product kinds for cross-product messages; Unknown is value zero and the default.
 */
namespace DraleDex.Common.Models.InterProductCommunication;

public enum ProductType
{
    Unknown,
    ChromeExtension,
    EdgeExtension,
    WebApp,
    WordPlugin,
    MicrosoftStore
}
