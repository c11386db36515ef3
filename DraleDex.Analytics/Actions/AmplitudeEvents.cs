/*
 * Holds event names as public const strings in a static class with no state or behaviour, used by
 * identifier in place of literal strings. The values mix snake_case, camelCase and slash forms.
 * Each is kept exactly as written, because editing one changes the string every caller passes.
 */
namespace DraleDex.Analytics.Actions;

public static class AmplitudeEvents
{
    public const string WIDGET_INTERACTION = "widget_interaction";
    public const string TOOLBOX_INTERACTION = "toolbox_interaction";
    public const string AI_CURSOR_INTERACTION = "ai_cursor_interaction";
    public const string PARAPHRASER_INTERACTION = "pphr_interaction";
    public const string TRANSLATOR_INTERACTION = "tltr_interaction";
    public const string EXTENSION_BUNDLING_INTERACTION = "extension_bundling_interaction";
    public const string ASSISTANT_INTERACTION = "assistant_interaction";
    public const string OPEN_LINK = "open_link";
    public const string SHOWN_UI_ELEMENT = "shown_ui_element";
    public const string TAPPED_UI_ELEMENT = "tapped_ui_element";
    public const string LAUNCH_WINDOW_INTERACTION = "launch_window_interaction";
    public const string SETTINGS_WINDOW_INTERACTION = "settings_window_interaction";
    public const string ONBOARDING_INTERACTION = "onboarding_interaction";
    public const string TAPPED_LOGIN_BUTTON = "tapped_login_button";
    public const string TAPPED_LOGOUT_BUTTON = "tapped_logout_button";
    public const string HOST_APP_INTERACTION = "app_interaction";
    public const string UNSUPPORTED_APP_OPENED = "opened_unsupported_app";
    public const string IPC = "ipc";
    /// <summary>
    /// This is the only camelCase value in the class.
    /// </summary>
    public const string PREMIUM_LINK_CLICKED = "premiumLinkClicked";
    /// <summary>
    /// This is the only value here that contains a slash, and the slash is part of the string as
    /// is.
    /// </summary>
    public const string CARD_INTERACTION = "grmr/card_interaction";
    public const string STATUS_TRACKER = "status_tracker";
}
