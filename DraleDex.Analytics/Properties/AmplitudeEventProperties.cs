/*
 * Collects public const strings, most named as property keys, in one stateless static class. The
 * values come in several naming styles (snake_case, camelCase and capitalised words), and each
 * string is used exactly as written. Key-like and value-like constants share one flat set of
 * members, so the comment headings are the only grouping. As compile-time constants, the strings
 * are copied into each calling assembly at build time.
 */
namespace DraleDex.Analytics.Properties;

public static class AmplitudeEventProperties
{
    public const string ENABLED = "enabled";
    public const string CONTEXT = "context";
    public const string APP = "active_app";
    public const string TYPE = "type";
    public const string SOURCE = "source";
    public const string VALUE = "value";
    public const string ACTION = "action";
    public const string ACTION_SOURCE = "actionSource";
    public const string ACTION_SURFACE = "actionSurface";
    public const string MODE_NAME = "mode";
    /// <summary>
    /// The name says mode id while the value is strength, and PREVIOUS_MODE_ID below follows the
    /// same pattern. So a search of the values for mode finds neither of them.
    /// </summary>
    public const string MODE_ID = "strength";
    public const string MODEL_ID = "modelId";
    public const string SUBMISSION_ID = "submissionId";
    public const string CURRENT_SENTENCE = "currentSentence";
    public const string TOTAL_SENTENCES = "totalSentences";
    public const string SOURCE_LANGUAGE = "sourceLanguage";
    public const string PREVIOUS_MODE_NAME = "previousMode";
    public const string PREVIOUS_MODE_ID = "previousStrength";
    public const string DESTINATION_LANGUAGE = "destinationLanguage";
    public const string PREVIOUS_DESTINATION_LANGUAGE = "previousDestinationLanguage";
    public const string SENTENCE_START_INDEX = "sentenceStartIndex";
    public const string SENTENCE_END_INDEX = "sentenceEndIndex";
    public const string SELECTED_SENTENCE_COUNT = "selectedSentenceCount";
    public const string PARAPHRASING_LANGUAGE = "language";
    public const string ELEMENT = "element";
    public const string WORD_COUNT = "wordCount";
    public const string WORD_LIMIT_EXCEEDED = "wordLimitExceeded";
    public const string PRODUCT_REFERRER = "productReferrer";
    public const string PRODUCT_SOURCE = "productSource";
    /// <summary>
    /// STATE and PREVIOUS_STATE hold status and previousStatus, so their value wording differs from
    /// their names.
    /// </summary>
    public const string STATE = "status";
    public const string PREVIOUS_STATE = "previousStatus";
    public const string ACTIVE_BROWSER = "activeBrowser";
    /// <summary>
    /// These three CONNECTION_STATE_ values are plain lowercase words rather than camelCase keys
    /// like the constants around them.
    /// </summary>
    public const string CONNECTION_STATE_CONNECTED = "connected";
    public const string CONNECTION_STATE_DISCONNECTED = "disconnected";
    public const string CONNECTION_STATE_CONNECTING = "connecting";
    public const string GRAMMAR_SUGGESTION_ID = "grammarSuggestionId";
    public const string ERROR_CATEGORY = "errorCategory";
    public const string SUPER_CATEGORY = "superCategory";
    public const string INTERNAL_ERROR_CATEGORY = "internalErrorCategory";
    public const string GC_LANGUAGE = "gcLanguage";

    // Bundled extension
    public const string BROWSER_CHROME = "chrome";
    public const string BROWSER_EDGE = "edge";
    public const string WINDOWS_APP_ACTIVE = "windows-app-active";
    public const string EXTENSION_TYPE = "extensionType";
    public const string UTM_CAMPAIGN_AUTO_INSTALL = "bundled_extension_auto_install";
    public const string UTM_CAMPAIGN_WEB_STORE = "bundled_extension_web_store";
    public const string UTM_CONTENT_ONBOARDING = "onboarding_cta";
    public const string UTM_CONTENT_HOST_APP = "host_app_cta";
    public const string UTM_CONTENT_SETTINGS_WINDOW = "settings_cta";

    // IPC
    public const string MESSAGE_TYPE = "message_type";
    public const string CLIENT_TYPE = "client_type";
    public const string IPC_UTM_DATA = "utm_data";
    public const string IPC_UTM_PRESENT = "utm_present";
    public const string TIMESTAMP = "timestamp";

    // Other
    public const string IS_FIRST_LAUNCH = "isFirstLaunch";
    public const string ANALYTICS_EVENT = "analyticsEvent";
    public const string FROM_WEB_APP = "fromWebApp";
    public const string THEME = "theme";   
    /// <summary>
    /// PREMIUM and AUTHENTICATED hold the same strings as the like-named members of
    /// AmplitudeUserProperties. They are separate constants, so editing one pair does not change
    /// the other.
    /// </summary>
    public const string PREMIUM = "premium";   
    public const string AUTHENTICATED = "authenticated";   
    public const string APP_MODE = "appMode";   
    public const string FULL_URL = "fullUrl";   
    public const string PRODUCT = "product";
    public const string PAGE = "page";
    /// <summary>
    /// APP_PROPERTY and AMPLITUDE are the only capitalised values in this class.
    /// </summary>
    public const string APP_PROPERTY = "App";
    public const string AMPLITUDE = "Amplitude";
    public const string HOST_APP = "host-app";
    public const string ASSISTANT_SIDEBAR = "assistant-sidebar";
    public const string ASSISTANT = "assistant";
    public const string TEXT_SELECTED = "textSelected";
    public const string DILATION_ID = "dilationId";

    // UIA Bridge
    public const string BRIDGE_DEVICE_ID_PRESENT = "device_id_present";
    public const string BRIDGE_LOGIN_CREDENTIALS_PRESENT = "login_credentials_present";
    public const string BRIDGE_UTM_SOURCE_PRESENT = "utm_source_present";
    public const string BRIDGE_UTM_MEDIUM_PRESENT = "utm_medium_present";
    public const string BRIDGE_UTM_CAMPAIGN_PRESENT = "utm_campaign_present";
    public const string BRIDGE_UTM_CONTENT_PRESENT = "utm_content_present";
    public const string BRIDGE_UTM_TERM_PRESENT = "utm_term_present";
    public const string BRIDGE_FAILURE_REASON = "reason";
    public const string BRIDGE_FAILURE_REASON_NOTHING_FOUND = "nothing-found";
    public const string BRIDGE_FAILURE_REASON_PARSE_FAILED = "parse-failed";
    public const string BRIDGE_FAILURE_REASON_UIA_READ_ERROR = "uia-read-error";
}
