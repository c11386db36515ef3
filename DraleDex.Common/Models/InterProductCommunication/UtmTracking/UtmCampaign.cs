using System.Runtime.Serialization;

namespace DraleDex.Common.Models.InterProductCommunication.UtmTracking;

public enum UtmCampaign
{
    // The campaign value matches the installation event type in the integration layer.
    [EnumMember(Value = "bundled_extension_auto_install")]
    AutoInstall,

    // The campaign value matches the installation event type in the integration layer.
    [EnumMember(Value = "bundled_extension_web_store")]
    WebStore
}
