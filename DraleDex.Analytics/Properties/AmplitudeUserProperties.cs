/*
 * Holds user property names as public const strings in a stateless static class, mostly in
 * snake_case.
 */
namespace DraleDex.Analytics.Properties;

public static class AmplitudeUserProperties
{
    public const string PICKY_MODE = "is_picky_mode_on";
    public const string PREFERRED_LANGUAGES = "preferred_langs";
    public const string MOTHER_TONGUE = "mother_tongue";
    public const string WIDGET_ENABLED = "widget_enabled";
    public const string OPEN_ON_SYSTEM_START = "open_on_system_start";
    public const string ALLOWED_APPS = "allowed_apps";
    /// <summary>
    /// AUTHENTICATED and PREMIUM repeat values also defined in AmplitudeEventProperties, and the
    /// two classes keep separate copies.
    /// </summary>
    public const string AUTHENTICATED = "authenticated";
    public const string PREMIUM = "premium";
    public const string SHORTCUT_ENABLED = "is_shortcut_enabled";
    public const string INSTALLATION_TARGET = "installation_target";
    public const string TOS_19112024_ACCEPTED = "accepted_terms_2024_11_19";
    public const string WORD_EXTENSION_DEEPLINK_TRIGGERED = "word_extension_deeplink_triggered";
    
    /// <summary>
    /// The value puts version first, version_windows_app, so it does not match the word order of
    /// the name.
    /// </summary>
    public const string APP_VERSION = "version_windows_app";
    
    public const string TESTING_GROUP = "testing_group";
}
