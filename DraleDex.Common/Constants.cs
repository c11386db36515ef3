using System;
using System.Collections.Generic;
using DraleDex.Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DraleDex.Common;

/// <summary>
/// Values shared by every part: supported apps and processes, languages and their variants, result codes.
/// </summary>
public static class Constants
{
    public enum SupportedProcess
    {
        Notepad_Windows11,
        Notepad_Windows10,
        Wordpad,
        Outlook,
        Word,
        Outlook_365,
        WhatsApp,
        WhatsApp_WebView,
        Slack,
        Asana,
        Telegram,
        Thunderbird,
        MSTeams,

        // The same processes under the names the app archetypes use
        Win11Notepad = Notepad_Windows11,
        Notepad = Notepad_Windows10,
        Winword = Word,
        WinWord = Word,
        MicrosoftWord = Word,
        WhatsappWebView = WhatsApp_WebView,
        ThunderBird = Thunderbird,
        MsTeams = MSTeams
    }

    public enum ApiResults
    {
        Success,
        Fail,
        Timeout,
        UnknownError,

        // The same outcomes under the names the services return
        Ok = Success,
        ErrorOccurred = Fail,
        RequestTimeoutOccurred = Timeout
    }

    public enum ToolboxCardStates
    {
        ServiceSelection,
        Loading,
        Loaded,
        ApiError,
        ModeNotAvailable,
        WordCountExceeded
    }

    public enum PrivacyPolicyUpdateType
    {
        Toast,
        App
    }

    /// <summary>
    /// Language ids (as in <see cref="Language.LanguageId"/>) of the languages that have variants.
    /// </summary>
    public static class LanguagesIDForVariants
    {
        public const string English = "en";
        public const string German = "de";
        public const string Portuguese = "pt";
        public const string Catalan = "ca";
    }

    public static readonly string AssemblyBaseDir = AppDomain.CurrentDomain.BaseDirectory;

    public static readonly char[] BulletChars = ['•', '◦', '▪', '●', '○', '■', '·', '-', '*'];

    public static readonly string[] NewLineChars = ["\r\n", "\n", "\r"];

    /// <summary>
    /// Rule ids whose suggestions the user may turn off from the error card.
    /// </summary>
    public static readonly List<string> SuggestionTypesForTurnOff = ["PASSIVE_VOICE", "TOO_LONG_SENTENCE"];

    public static readonly JsonSerializerSettings StandardEnumSerializerSettings = new()
    {
        Converters = { new StringEnumConverter() }
    };

    public const int DefaultOverlayZOrder = 0;

    public static List<SupportedApplication> SupportedApplications =
    [
        new() { Name = "MS Word", DisplayName = "Microsoft Word", IconPath = "/Assets/SupportedAppsIcons/Word.png", SupportedProcesses = [SupportedProcess.Word] },
        new() { Name = "MS Outlook", DisplayName = "Microsoft Outlook", IconPath = "/Assets/SupportedAppsIcons/Outlook.png", SupportedProcesses = [SupportedProcess.Outlook, SupportedProcess.Outlook_365] },
        new() { Name = "Notepad", DisplayName = "Notepad", IconPath = "/Assets/SupportedAppsIcons/NotePad.png", SupportedProcesses = [SupportedProcess.Notepad_Windows11, SupportedProcess.Notepad_Windows10] },
        new() { Name = "Wordpad", DisplayName = "WordPad", IconPath = "/Assets/SupportedAppsIcons/WordPad.png", SupportedProcesses = [SupportedProcess.Wordpad] },
        new() { Name = "WhatsApp", DisplayName = "WhatsApp", IconPath = "/Assets/SupportedAppsIcons/Whatsapp.png", SupportedProcesses = [SupportedProcess.WhatsApp, SupportedProcess.WhatsApp_WebView] },
        new() { Name = "Slack", DisplayName = "Slack", IconPath = "/Assets/SupportedAppsIcons/Slack.png", SupportedProcesses = [SupportedProcess.Slack] },
        new() { Name = "MS Teams", DisplayName = "Microsoft Teams", IconPath = "/Assets/SupportedAppsIcons/Teams.png", SupportedProcesses = [SupportedProcess.MSTeams] },
        new() { Name = "Asana", DisplayName = "Asana", IconPath = "/Assets/SupportedAppsIcons/mascot-placeholder.png", SupportedProcesses = [SupportedProcess.Asana], InsiderOnly = true },
        new() { Name = "Telegram", DisplayName = "Telegram", IconPath = "/Assets/SupportedAppsIcons/mascot-placeholder.png", SupportedProcesses = [SupportedProcess.Telegram], InsiderOnly = true },
        new() { Name = "Thunderbird", DisplayName = "Thunderbird", IconPath = "/Assets/SupportedAppsIcons/mascot-placeholder.png", SupportedProcesses = [SupportedProcess.Thunderbird], InsiderOnly = true }
    ];

    public static List<Language> DefaultLanguages =
    [
        new() { LanguageId = "en", LanguageName = "English", UsedForMotherTongue = true, IsPopularLanguage = true },
        new() { LanguageId = "de", LanguageName = "German", UsedForMotherTongue = true, IsPopularLanguage = true },
        new() { LanguageId = "fr", LanguageName = "French", UsedForMotherTongue = true, IsPopularLanguage = true },
        new() { LanguageId = "es", LanguageName = "Spanish", UsedForMotherTongue = true, IsPopularLanguage = true },
        new() { LanguageId = "nl", LanguageName = "Dutch", UsedForMotherTongue = true, IsPopularLanguage = true },
        new() { LanguageId = "pt", LanguageName = "Portuguese", UsedForMotherTongue = true, IsPopularLanguage = true },
        new() { LanguageId = "it", LanguageName = "Italian", UsedForMotherTongue = true },
        new() { LanguageId = "pl", LanguageName = "Polish", UsedForMotherTongue = true },
        new() { LanguageId = "ca", LanguageName = "Catalan", UsedForMotherTongue = true },
        new() { LanguageId = "da", LanguageName = "Danish", UsedForMotherTongue = true },
        new() { LanguageId = "uk", LanguageName = "Ukrainian", UsedForMotherTongue = true },
        new() { LanguageId = "ru", LanguageName = "Russian", UsedForMotherTongue = true },
        new() { LanguageId = "ja", LanguageName = "Japanese", UsedForMotherTongue = true }
    ];

    public static List<LanguageVariant> DefaultLanguageVariants =
    [
        new() { LanguageVariantId = "en_us", LanguageNameDescription = "English (US)", LanguageID = LanguagesIDForVariants.English },
        new() { LanguageVariantId = "en_gb", LanguageNameDescription = "English (UK)", LanguageID = LanguagesIDForVariants.English },
        new() { LanguageVariantId = "en_au", LanguageNameDescription = "English (Australia)", LanguageID = LanguagesIDForVariants.English },
        new() { LanguageVariantId = "en_ca", LanguageNameDescription = "English (Canada)", LanguageID = LanguagesIDForVariants.English },
        new() { LanguageVariantId = "en_nz", LanguageNameDescription = "English (New Zealand)", LanguageID = LanguagesIDForVariants.English },
        new() { LanguageVariantId = "en_za", LanguageNameDescription = "English (South Africa)", LanguageID = LanguagesIDForVariants.English },
        new() { LanguageVariantId = "de_de", LanguageNameDescription = "German (Germany)", LanguageID = LanguagesIDForVariants.German },
        new() { LanguageVariantId = "de_at", LanguageNameDescription = "German (Austria)", LanguageID = LanguagesIDForVariants.German },
        new() { LanguageVariantId = "de_ch", LanguageNameDescription = "German (Switzerland)", LanguageID = LanguagesIDForVariants.German },
        new() { LanguageVariantId = "pt_pt", LanguageNameDescription = "Portuguese (Portugal)", LanguageID = LanguagesIDForVariants.Portuguese },
        new() { LanguageVariantId = "pt_br", LanguageNameDescription = "Portuguese (Brazil)", LanguageID = LanguagesIDForVariants.Portuguese },
        new() { LanguageVariantId = "pt_ao", LanguageNameDescription = "Portuguese (Angola)", LanguageID = LanguagesIDForVariants.Portuguese },
        new() { LanguageVariantId = "pt_mz", LanguageNameDescription = "Portuguese (Mozambique)", LanguageID = LanguagesIDForVariants.Portuguese },
        new() { LanguageVariantId = "ca_es", LanguageNameDescription = "Catalan", LanguageID = LanguagesIDForVariants.Catalan },
        new() { LanguageVariantId = "ca_es_valencia", LanguageNameDescription = "Catalan (Valencian)", LanguageID = LanguagesIDForVariants.Catalan }
    ];

    /// <summary>
    /// The variants the Galvavio brand offers.
    /// </summary>
    public static List<LanguageVariant> GalvaVioLanguageVariants = DefaultLanguageVariants.FindAll(x => x.LanguageVariantId is "en_us" or "en_gb");
}
