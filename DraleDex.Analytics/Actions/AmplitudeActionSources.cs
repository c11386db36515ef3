/*
 * Defines a static set of string constants naming user interactions and app occurrences, such as
 * clicks, hovers, text selection, navigation, app launches and restarts. Each value is the literal
 * string that ends up in tracking data, so renaming a constant is harmless but editing a value
 * changes what gets recorded. Because they are const, the strings are copied into every assembly
 * that uses them at compile time, so a changed value only reaches callers after they are rebuilt.
 */
namespace DraleDex.Analytics.Actions
{
    public static class AmplitudeActionSources
    {
        public const string CLICKED_TOOLBOX_ICON = "clicked-toolbox-icon";
        public const string CLICKED_PARAPHRASER = "clicked-paraphraser";
        public const string CLICKED_PARAPHRASE = "clicked-paraphrase";
        public const string CLICKED_TRANSLATOR = "clicked-translator";
        public const string CLICKED_SUMMARIZER = "clicked-summarizer";
        public const string CLICKED_BACK = "clicked-back";
        public const string CLICKED_APPLY = "clicked-apply";
        public const string CLICKED_COPY = "clicked-copy";
        public const string CLICKED_REPHRASE = "clicked-rephrase";
        public const string CLICKED_OUTPUT_BEAM = "clicked-output-beam";
        /// <summary>
        /// The value uses the short form "pphr" rather than the full word in the constant name, and
        /// CLICKED_TRANSLATOR_LANGUAGE below likewise uses "tltr"; search by value, not by name,
        /// when matching recorded data.
        /// </summary>
        public const string CLICKED_PARAPHRASER_MODE = "clicked-pphr-mode";
        public const string CLICKED_TRANSLATOR_LANGUAGE = "clicked-tltr-language";
        public const string CLICKED_QUILLY = "clicked-quilly";
        public const string CLICKED_ERROR_COUNT = "clicked-error-count";
        public const string AUTO_DILATED = "auto-dilated";
        public const string HOVERED_AI_CURSOR = "hovered-ai-cursor";
        public const string CLICKED_AI_CURSOR = "clicked-ai-cursor";
        public const string UIA_CONNECTION = "uia-connection";
        public const string OPENED_WORD_DOCUMENT = "opened-word-document";
        /// <summary>
        /// Unlike the clicked- entries, this value and APP_FIRST_LAUNCH describe app lifecycle
        /// occurrences rather than a user gesture.
        /// </summary>
        public const string APP_RESTART = "app-restart";
        public const string APP_FIRST_LAUNCH = "app-first-launch";
        public const string CLICKED_BACK_TO_DESKTOP = "clicked-back-to-desktop";
        public const string EXTENSION_INSTALL_REDIRECT = "extension-install-redirect";
        public const string UNDERLINE_CLICK = "underline-click";
        /// <summary>
        /// These two values and NAVIGATED_FROM_AUTH_WALL use underscores while most others use
        /// hyphens; keep each string exactly as written, since the separator is part of the
        /// recorded value.
        /// </summary>
        public const string ACCEPT_INDIVIDUAL_EXPANDED = "accept_individual_expanded";
        public const string IGNORED_INDIVIDUAL_EXPANDED = "ignored_individual_expanded";
        public const string CLICKED_ADD_TO_DICTIONARY = "clicked-add-to-dictionary";
        public const string CLICKED_TURN_OFF_SUGGESTION = "clicked-turn-off-suggestion";
        public const string CLICKED_DO_MORE = "clicked-do-more";
        public const string CLICKED_SETUP = "clicked-setup";
        public const string CLICKED_SKIP = "clicked-skip";
        public const string CLICKED_INSTALL = "clicked-install";
        public const string CLICKED_NEXT = "clicked-next";
        public const string CLICKED_CLOSE = "clicked-close";
        public const string TOGGLED_APP_PERMISSION = "toggled-app-permission";
        public const string CLICKED_FEEDBACK = "clicked-feedback";
        public const string CLICKED_PROFILE = "clicked-profile";
        public const string CLICKED_MY_DICTIONARY = "clicked-my-dictionary";
        public const string NAVIGATED_FROM_ONBOARDING = "navigated-from-onboarding";
        public const string NAVIGATED_FROM_AUTH_WALL = "navigated_from_auth_wall";
        public const string CLICKED_AI_CHAT = "clicked-ai-chat";
        public const string CLICKED_WRITING_STUDIO = "clicked-writing-studio";
        public const string CLICKED_GRAMMAR = "clicked-grammar";

        public const string CLICKED_PARAPHRASER_TAB = "clicked-paraphraser-tab";
        public const string OPENED_UNSUPPORTED_APP = "opened-unsupported-app";
        public const string CLICKED_WIDGET = "clicked-widget";
        public const string RESUMED_EDITOR_FOCUS = "resumed-editor-focus";
        public const string SELECTED_TEXT = "selected-text";
    }
}
