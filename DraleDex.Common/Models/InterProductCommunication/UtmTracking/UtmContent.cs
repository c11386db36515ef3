/*
 * UTM content values; EnumMember supplies each serialized string, such as "settings_cta" for
 * SettingsWindow, to attribute-aware serializers.
 */
using System.Runtime.Serialization;

namespace DraleDex.Common.Models.InterProductCommunication.UtmTracking;

public enum UtmContent
{
    [EnumMember(Value = "onboarding_cta")]
    Onboarding,

    [EnumMember(Value = "launch_window_cta")]
    LaunchWindow,

    [EnumMember(Value = "settings_cta")]
    SettingsWindow
}
