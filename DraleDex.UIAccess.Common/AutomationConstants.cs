/*
 * Central table of string and number constants that the UI automation code matches against:
 * process names, window class names, automation ids, element names, control type ids and regex
 * patterns. The file runs no logic of its own. The only links inside it are ClassesToSkip, which
 * is assembled from three class-name constants, and one pane-name array that reuses
 * ChromePaneClassName. Some collections are public static fields that hold one shared list. Others
 * are expression-bodied properties that build a fresh list on every access.
 */
namespace DraleDex.UIAccess.Common;

public class AutomationConstants
{
    /// <summary>
    /// This is a single shared mutable list, so a caller's Add or Remove affects every other user.
    /// The =&gt; properties further down differ: each read returns a new list.
    /// </summary>
    public static List<string> IgnoredApplications =
    [
        "ShellExperienceHost", // This is the (ugly) app behind the windows tray popover
        "csrss"
    ];

    public static List<string> IgnoredInternalElementNames =
    [
        "TrayWindow",
        "OverlayWindow",
        "Check new text",
        "Change Shortcut"
    ];

    public static List<string> ProcessedInternalClassNames =
    [
        "lt-textarea__textarea" // Writer Web app
    ];

    public const string ButtonClassName = "Button";

    public const int UIA_EditControlTypeId = 50004;
    public const int UIA_ListControlTypeId = 50008;
    public const int UIA_GroupControlTypeId = 50026;
    public const int UIA_WindowControlTypeId = 50032;
    public const int UIA_PaneControlTypeId = 50033;

    public const string TrayHostClass = "Shell_TrayWnd";

    public const string TrayExtensionClass = "TopLevelWindowForOverflowXamlIsland";

    public const string MsErrorCardAutomationId = "editor-critique-card-id";

    /// <summary>
    /// Built once at type initialization from the constants above, so editing one of those
    /// constants also changes this list.
    /// </summary>
    public static List<string> ClassesToSkip =
    [
        TrayHostClass,
        TrayExtensionClass,
        ButtonClassName
    ];

    public const string ProcessNameExplorer = "explorer";

    public const string ProcessNameNotepadW11 = "Notepad";

    public const string ProcessNameNotepadW10 = "notepad";
    
    public const string ProcessNameWordPad = "wordpad";
    
    public const string ProcessNameOutlook = "OUTLOOK";

    public const string ProcessNameWord = "WINWORD";

    public const string ProcessNameOutlook365 = "olk";

    public const string ProcessNameEdgeWebView = "msedgewebview2";

    public const string ProcessNameWhatsApp = "WhatsApp";
    
    public const string ProcessNameWhatsAppWebView = "WhatsApp.Root";

    public const string ProcessNameTaskManager = "Taskmgr";

    public const string ProcessNameChrome = "chrome";

    public const string ProcessNameMsEdge = "msedge";

    public const string ProcessNameSlack = "slack";

    public const string ProcessNameMsTeams = "ms-teams";
    
    /// <summary>
    /// In .NET regex, \p{Cs} matches one UTF-16 surrogate code unit. A character outside the Basic
    /// Multilingual Plane therefore matches twice, once for each half of its surrogate pair.
    /// </summary>
    public const string EmojiCharacter = @"\p{Cs}";

    /// <summary>
    /// The listed ranges run back to back, so the class covers every code point from U+0900 to
    /// U+109F.
    /// </summary>
    public const string BrahmiCharacter = @"[\u0900-\u097F\u0980-\u09FF\u0A00-\u0A7F\u0A80-\u0AFF\u0B00-\u0B7F\u0B80-\u0BFF\u0C00-\u0C7F\u0C80-\u0CFF\u0D00-\u0D7F\u0D80-\u0DFF\u0E00-\u0E7F\u0E80-\u0EFF\u0F00-\u0FFF\u1000-\u109F]";
    
    /// <summary>
    /// Under RegexOptions.Singleline, as RemoveOriginalMessage applies it, each pattern matches a
    /// run of header labels, and .*$ then swallows everything to the end of the text. Each
    /// [\x00-\x7F] stands for the single ASCII character, such as a line break, between header
    /// lines. Example: "Thanks\nFrom: A\nSent: B\nTo: C\nSubject: D\nold" leaves "Thanks\n".
    /// </summary>
    public static List<string> OutlookRegexList =>
    [  
        // Manual
        "From: .+[\\x00-\\x7F]Sent: .+[\\x00-\\x7F]To: .+[\\x00-\\x7F]Subject: .+[\\x00-\\x7F].*$", // Windows keyboard EN original message
        "Von: .+[\\x00-\\x7F]Datum: .+[\\x00-\\x7F]An: .+[\\x00-\\x7F]Betreff: .+[\\x00-\\x7F].*$", // Windows keyboard DE original message
        "Von: .+[\\x00-\\x7F]Gesendet: .+[\\x00-\\x7F]An: .+[\\x00-\\x7F]Betreff: .+[\\x00-\\x7F].*$", // Windows keyboard DE original message de
        "De : .+[\\x00-\\x7F]Date : .+[\\x00-\\x7F]À : .+[\\x00-\\x7F]Objet : .+[\\x00-\\x7F].*$", // Windows keyboard FR original message
        @"De\:.+[\x00-\x7F]Fecha\:.+[\x00-\x7F]Para\:.+[\x00-\x7F]Asunto\:.+[\x00-\x7F].*$", // Windows keyboard ES original message
        "-----Ursprüngliche Nachricht-----.*$", // outlook auto-clutter
        "-----Original Message-----.*$", // outlook auto-clutter
        // DraleDex generated
        "OS Version: .+[\\x00-\\x7F]App Version: .+[\\x00-\\x7F]OS Language: .+[\\x00-\\x7F]Preferred Languages: .+[\\x00-\\x7F]Language Variants: .+[\\x00-\\x7F].*$"
    ];

    /// <summary>
    /// [\s\S]* reaches the end of the text with or without Singleline. The lazy .*? takes the
    /// shortest stretch before the line breaks and the next label, and no label needs a colon.
    /// Example: "From x\r\nSent y\r\nTo z\r\nold" is removed entirely, from "From" onward.
    /// </summary>
    public static List<string> Outlook365RegexList =>
    [
        // Manual
        @"From.*?[\r\n]+Sent.*?[\r\n]+To.*?[\r\n]+[\s\S]*", // Windows keyboard EN original message
        @"Von.*?[\r\n]+Datum.*?[\r\n]+An.*?[\r\n]+[\s\S]*", // Windows keyboard DE original message
        @"Von.*?[\r\n]+Gesendet.*?[\r\n]+An.*?[\r\n]+[\s\S]*", // Windows keyboard DE original message de
        @"De.*?[\r\n]+Date.*?[\r\n]+À.*?[\r\n]+[\s\S]*", // Windows keyboard FR original message
        @"De.*?[\r\n]+Fecha.*?[\r\n]+Para.*?[\r\n]+[\s\S]*" // Windows keyboard ES original message
    ];

    public static List<string> Outlook365ScrollGroupElements =>
    [
        // New Outlook scroll container
        "_owa_projection_root",
        "app"
    ];

    public static List<string> Outlook365ReadingPaneGroupElements =>
    [
        // New Outlook reading pane container
        "Skip to message-region",
        "_owa_projection_root",
        "ReadingPaneContainerId"
    ];

    public const string Outlook365SendButtonName = "Send";

    public const string Outlook365AlertTextAutomationId = "notificationBarText";

    public const string Outlook365HeaderClassName = "D3zfd";

    public const string Outlook365TabsClassName = "N0Wue";

    public const string Outlook365SendButtonAutomationIdContains = "__primaryActionButton";

    public const string WhatsappWindowClassName = "ApplicationFrameWindow";

    public const string WhatsappEditAutomationId = "InputBarTextBox";

    public const string WhatsappWebViewEditClassName = "x1hx0egp x6ikm8r x1odjw0f x1k6rcq7 x6prxxf"; // this is the contenteditable p

    /// <summary>
    /// ChromePaneClassName is a const, so referring to it before its declaration is valid.
    /// </summary>
    public static readonly string[] WhatsappWebViewPaneClassNames =
    [
        "Chrome_WidgetWin_0", // This is the masked area above the screens
        ChromePaneClassName, // This is the area containing the chat screens
        "Microsoft.UI.Content.DesktopChildSiteBridge"
    ];

    public const string ThunderbirdSubjectAutomationId = "msgSubject";

    public const string ThunderbirdBodyName = "Message body";

    public const string MsTeamsWindowClassName = "TeamsWebView";

    public const string MsTeamsChatMessageAutomationId = "new-message-";

    public const string MsTeamsOuterPaneAutomationId = "message-pane-layout-a11y";

    public const string TabPanelAriaRole = "tabPanel";

    public const string ChromePaneClassName = "Chrome_WidgetWin_1";

    public const int DocumentRangeIndex = -1000;
}
