/*
 * Gathers action values as public const strings in one static class, so callers name each value by
 * identifier instead of repeating the literal. Nothing here holds state or runs code. Each member
 * is a compile-time constant, so the C# compiler copies its value into every assembly that uses
 * it, and a changed value reaches those assemblies only after they are rebuilt. The comment
 * headings group the values, but nothing in the code enforces that grouping.
 */
namespace DraleDex.Analytics.Actions;

public static class AmplitudeActions
{
    // Lifecyle
    public const string APP_INSTALLED = "installed_app";
    public const string APP_LAUNCHED = "launched_app";
    public const string APP_TERMINATED = "terminated_app";
    public const string DEVICE_ID_RECEIVED = "device_id_received";
    public const string NO_DEVICE_ID_RECEIVED_FALLBACK = "no_device_id_received_fallback";

    // IPC
    public const string IPC_MESSAGE_RECEIVED = "ipc_message_received";
    public const string IPC_INVALID_UTM_RECEIVED = "ipc_invalid_utm_received";
    public const string IPC_SKIP_DEVICE_ID_EXCHANGE = "ipc_skip_device_id_exchange";

    // User
    public const string EDITOR_OPENED = "opened_editor";
    public const string SETTINGS_OPENED = "opened_settings";
    public const string TRAY_WINDOW_OPENED = "opened_tray_window";
    public const string PRIVACY_POLICY_OPENED = "opened_privacy_policy";
    public const string APP_TOGGLED = "toggled_app";
    public const string SUPPORTED_APP_OPENED = "opened_supported_app";
    public const string ONBOARDING_STEP_WELCOME = "opened_onboarding_step_welcome";
    public const string ONBOARDING_STEP_APP_SELECT = "opened_onboarding_step_app_select";
    public const string ONBOARDING_STEP_TUTORIAL = "opened_onboarding_step_tutorial";
    public const string ONBOARDING_STEP_GET_STARTED = "opened_onboarding_step_get_started";
    public const string FEEDBACK_FORM_OPENED = "opened_feedback_form";
    /// <summary>
    /// Unlike its neighbours, this value puts the verb last, so a search by the opened_ prefix does
    /// not find it.
    /// </summary>
    public const string USER_EXPERIENCE_GUIDE_OPENED = "user_experience_guide_opened";
    public const string SHORTCUT_EXECUTED = "executed_shortcut";
    /// <summary>
    /// The value speaks of clicking a button while the name speaks of a page opening. Only the
    /// value reaches callers, so renaming the constant leaves the string they pass unchanged.
    /// </summary>
    public const string SIGN_UP_PAGE_OPENED = "clicked_sign_up_button";
    public const string LOGIN_PAGE_OPENED = "clicked_login_button";
    public const string LOGIN_SIGNUP_OPENED = "opened_login_sign_up";
    public const string SESSION_INVALIDATED = "invalidated_session";
    public const string SHORTCUT_CHANGED = "shortcut_changed";
    public const string ENABLE_WIDGET_TOGGLED = "toggled_show_floating_widget";
    public const string DICTIONARY_OPENED = "opened_personal_dictionary";
    public const string ACCOUNT_OPENED = "opened_account";
    /// <summary>
    /// The value is opened_account_cancel, so its wording does not follow the constant name.
    /// </summary>
    public const string CANCEL_SUBSCRIPTION = "opened_account_cancel";
    public const string SHORTCUT_TOGGLED = "toggled_editor_shortcut";
    public const string APP_STARTUP_TOGGLED = "toggled_app_startup";
    /// <summary>
    /// The value is clicked_check_updates, so its wording does not follow the constant name.
    /// </summary>
    public const string APPLY_UPDATE = "clicked_check_updates";
    
    /// <summary>
    /// From here on most values use hyphens rather than underscores. Both styles stay as written,
    /// because any edit changes the string itself and not just how it looks.
    /// </summary>
    public const string OPENED_WORD_EXTENSTION_LINK = "opened-word-extension-link";
    public const string CHANGED_APP_PERMISSIONS = "changed-app-permissions";
    
    /// <summary>
    /// These three values number the steps 1 to 3 in the order of the constants.
    /// ONBOARDING_CLICKED_DO_LATER below reuses the number 3 in its value, which ties it to the
    /// third step.
    /// </summary>
    public const string ONBOARDING_SHOWN_ONBOARDING_GC = "opened-onboarding-step-1";
    public const string ONBOARDING_SHOWN_ONBOARDING_TOOLBOX_WIDGET = "opened-onboarding-step-2";
    public const string ONBOARDING_SHOWN_ONBOARDING_EXTENSIONS = "opened-onboarding-step-3";
    public const string ONBOARDING_CLICKED_DO_LATER = "skipped-onboarding-step-3";
    public const string INSTALLED_EXTENSIONS = "installed-extensions";
    public const string TAKEN_TO_WEBSTORE = "opened-webstore";
    public const string ONBOARDING_CLOSED = "closed-onboarding";
    public const string OPENED_TOOLBOX = "opened-toolbox";
    public const string OPENED_PARAPHRASER = "opened-paraphraser";
    public const string OPENED_TRANSLATOR = "opened-translator";
    public const string OPENED_SUMMARIZER = "opened-summarizer";
    public const string SUBMITTED_SENTENCE = "submitted-sentence";
    public const string SUBMITTED_SELECTED_TEXT = "submitted-selected-text";
    public const string SELECTED_SENTENCE_FROM_BEAM = "selected-sentence-from-beam";
    public const string OPENED_NEW_MODE = "opened-new-mode";
    public const string SELECTED_TEXT = "selected-text";
    public const string CHANGED_DESTINATION_LANGUAGE = "changed-destination-language";
    public const string OPENED_ASSISTANT = "opened-assistant";
    public const string SHOWN_AI_CURSOR = "shown-ai-cursor";
    
    // Launch Window
    public const string LAUNCHWINDOW_DISABLED_TOGGLED = "toggled_disable_launch_window";
    public const string LAUNCH_WINDOW_VISITED = "visited-launch-window-home";
    
    //Host app 
    public const string HOST_APP_HIDE_WINDOW_ON_STARTUP_TOGGLED = "toggled_hide_window_on_startup";
    public const string HOST_APP_VISITED = "visited-app-home";
    public const string OPENED_AI_CHAT = "opened-ai-chat";
    public const string OPENED_WRITING_STUDIO = "opened-writing-studio";
    
    // Browser extension
    public const string BROWSER_EXTENSION_REGISTRATION_STARTED = "started_registration";
    public const string BROWSER_EXTENSION_REGISTRATION_COMPLETED = "completed_registration";
    public const string BROWSER_EXTENSION_REGISTRATION_FAILED = "failed_registration";
    public const string BROWSER_EXTENSION_REGISTRY_UPDATE_STARTED = "started_registry_update";
    public const string BROWSER_EXTENSION_REGISTRY_KEY_CREATED = "created_registry_key";
    public const string BROWSER_EXTENSION_REGISTRY_KEY_CREATION_FAILED = "failed_registry_key_creation";
    public const string BROWSER_EXTENSION_BLACKLIST_CHECK_STARTED = "started_blacklist_check";
    public const string BROWSER_EXTENSION_BLACKLIST_CHECK_TRUE = "completed_blacklist_check_true";
    public const string BROWSER_EXTENSION_BLACKLIST_CHECK_FALSE = "completed_blacklist_check_false";
    public const string BROWSER_EXTENSION_BLACKLIST_CHECK_FAILED = "failed_blacklist_check";
    public const string BROWSER_EXTENSION_CHANGED_INSTALLATION_STATUS = "changed_installation_status";
    public const string BROWSER_EXTENSION_CHANGED_CONNECTION_STATUS = "changed_connection_status";
    public const string BROWSER_EXTENSION_CHANGED_CHECKING_STATUS = "changed_checking_status";
    /// <summary>
    /// These card values are bare words with no subject in them. So opened here is a different
    /// string from every opened_ and opened- value elsewhere in the class.
    /// </summary>
    public const string CARD_INTERACTION_OPENED = "opened";
    public const string CARD_INTERACTION_ACCEPTED = "accepted";
    public const string CARD_INTERACTION_IGNORED = "ignored";
    public const string CARD_INTERACTION_ADD_TO_DICTIONARY = "add-to-dictionary";
    public const string CARD_INTERACTION_TURN_OFF_SUGGESTIONS = "turn-off-suggestions";
    
    // AI Assistants
    public const string OPENED_CHAT_ASSISTANT = "opened-chat-assistant";
    public const string OPENED_GRAMMAR_ASSISTANT = "opened-grammar-assistant";
    public const string OPENED_PARAPHRASER_ASSISTANT = "opened-paraphraser-assistant";
    public const string CLOSED_ASSISTANT = "closed-assistant";
    
    //UIA Bridge
    public const string UIA_BRIDGE_PAGE_FOUND = "webpage-open-established";
    public const string UIA_BRIDGE_DATA_SOURCED = "data-sourced";
    public const string UIA_BRIDGE_DATA_SOURCE_FAILED = "data-source-failed";
}
