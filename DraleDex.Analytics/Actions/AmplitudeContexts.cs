/*
 * Lists context values as public const strings in one stateless static class, read by identifier.
 * As compile-time constants, their values are copied into calling assemblies when those assemblies
 * are built.
 */
namespace DraleDex.Analytics.Actions;

public static class AmplitudeContexts
{
    public const string LIFECYCLE = "lifecycle";
    /// <summary>
    /// These four reuse the AmplitudeActions ONBOARDING_STEP_ member names, with values that lack
    /// the opened_ prefix. Because both classes expose members with the same names, callers must
    /// qualify which class they mean.
    /// </summary>
    public const string ONBOARDING_STEP_WELCOME = "onboarding_step_welcome";
    public const string ONBOARDING_STEP_APP_SELECT = "onboarding_step_app_select";
    public const string ONBOARDING_STEP_TUTORIAL = "onboarding_step_tutorial";
    public const string ONBOARDING_STEP_GET_STARTED = "onboarding_step_get_started";
    public const string SETTINGS_WINDOW = "settings";
    public const string TRAY_WINDOW = "tray_window";
    public const string LOGIN_SIGNUP_WINDOW = "login_signup";
    public const string AUTH_WALL = "auth_wall";
    public const string EDITOR = "editor";
    public const string USER = "user";
    public const string TOAST_NOTIFICATION = "toast_notification";
    public const string PRIVACY_POLICY_UPDATE = "tos_banner";
    public const string LAUNCH_WINDOW = "launch-window";
    public const string PARAPHRASER = "paraphraser-mode";
    public const string ASSISTANT_PARAPHRASER_WORD_LIMIT = "assistant-paraphraser-word-limit";
    public const string ASSISTANT_PARAPHRASER_MODE = "assistant-paraphraser-mode";
    public const string HOST_APP_HOME = "app-home";
    public const string HOST_APP_SETTINGS = "app-settings";
    public const string HOST_APP_ACCOUNT = "account";
}
