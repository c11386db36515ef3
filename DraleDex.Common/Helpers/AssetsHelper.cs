/*
 * Builds the path strings the UI uses to load images, icons, flags and animation files. Most
 * values are rooted strings starting with "/" under an Assets folder. Tray icons, flags, the
 * onboarding video and the Lottie JSON files are instead joined onto Constants.AssemblyBaseDir,
 * which gives file-system paths. Expression-bodied properties rebuild their string on each read,
 * so those built on a theme folder follow SysThemeHelper.IsDarkTheme at the moment of access,
 * while the public static fields at the end are computed once, when the class is first
 * initialized. Two lookup methods map a language code or a paraphrasing-mode name to a file, with
 * a default for anything unmatched.
 */
using System;
using System.IO;

namespace DraleDex.Common.Helpers;

public static class AssetsHelper
{
    /// <summary>
    /// Auto-property with an initializer, so its value is set during static initialization in text
    /// order; the fields at the end that concatenate it depend on it being declared above them.
    /// </summary>
    private static string MaskIconFolder { get; } = "/Assets/MaskIcons/";
    private static string BrandIconsFolder { get; } = "/Assets/BrandIcons/";
    /// <summary>
    /// Re-reads IsDarkTheme on every access: a dark theme gives "/Assets/Settings/DarkThemeIcons/"
    /// and a light theme gives "/Assets/Settings/LightThemeIcons/".
    /// </summary>
    private static string SettingsThemeAssetsFolder => SettingsAssetsFolder + (SysThemeHelper.IsDarkTheme ? "DarkThemeIcons/" : "LightThemeIcons/");
    /// <summary>
    /// Same theme switch as the settings folder, placed under the toolbox root, so every toolbox
    /// icon built from it changes with the theme.
    /// </summary>
    private static string ToolboxThemeAssetsFolder => ToolboxAssetsFolder + (SysThemeHelper.IsDarkTheme ? "DarkThemeIcons/" : "LightThemeIcons/");
    private static string ToolboxAssetsFolder => "/Assets/Toolbox/";
    private static string ParaphrasingModesAssetsFolder => ToolboxAssetsFolder + "ParaphrasingModes/";
    private static string SettingsAssetsFolder => "/Assets/Settings/";
    private static string SupportedAppsIconsFolder => "/Assets/SupportedAppsIcons/";
    private static string OnboardingAssetsFolder => "/Assets/Onboarding/";
    private static string OnboardingThemeIconsFolder => OnboardingAssetsFolder + (SysThemeHelper.IsDarkTheme ? "DarkThemeIcons/" : "LightThemeIcons/");
    /// <summary>
    /// No leading slash, unlike most folders here; GetFlag passes the result to Path.Combine, and a
    /// rooted second argument would make Path.Combine drop the base directory.
    /// </summary>
    private static string FlagAssetsFolder => "Assets/Flags/";
    /// <summary>
    /// Also has no leading slash, so AiIcon yields the relative string "Assets/aicursor/aiicon.png"
    /// rather than a rooted one.
    /// </summary>
    private static string AiCursorFolder => "Assets/aicursor/";
    /// <summary>
    /// Joined with the assembly base directory, so tray icons are file-system paths; a tray file
    /// name that started with a slash would make Path.Combine discard this folder.
    /// </summary>
    private static string TrayIconFolder => Path.Combine(Constants.AssemblyBaseDir, "Assets/TrayIcon/");
    private static string TrayWindowFolder => "/Assets/TrayWindow/";
    private static string AnimationsFolder => "/Assets/Animations/";
    private static string HostAppFolder => "/Assets/HostApp/";
    /// <summary>
    /// Chooses one of two widget icon folders by theme on each read; with a dark theme the result
    /// is "/Assets/DarkThemeWidgetIcons/".
    /// </summary>
    private static string AssetsWidgetThemeIconsFolder =>
       $"/Assets/{(SysThemeHelper.IsDarkTheme ? "DarkThemeWidgetIcons/" : "LightThemeWidgetIcons/")}";


    #region Images
    public static string BrandLogo => BrandIconsFolder + "BrandLogo.png";

    #region Your Plan
    public static string BasicAccountImage => SettingsAssetsFolder + "BasicAccount.png";
    public static string PremiumAccountImage => SettingsAssetsFolder + "PremiumAccount.png";
    #endregion

    #region Tray Icon
    /// <summary>
    /// Path.Combine adds no extra separator here because TrayIconFolder already ends with "/".
    /// </summary>
    public static string DefaultTrayIcon => Path.Combine(TrayIconFolder, "Default.ico");
    public static string PausedTrayIcon => Path.Combine(TrayIconFolder, "Paused.ico");
    public static string BlockedTrayIcon => Path.Combine(TrayIconFolder, "NotSupported.ico");
    public static string DoneTrayIcon => Path.Combine(TrayIconFolder, "NoError.ico");
    public static string ErrorsTrayIcon => Path.Combine(TrayIconFolder, "Errors.ico");
    #endregion

    #region Lauch Window
    public static string MainTitleIcon => TrayWindowFolder + "MainTitleIcon.PNG";
    public static string ApplicationIcon => "/Assets/AppIcon.ico";
    #endregion

    #region Settings Window
    public static string IconSetting => MaskIconFolder + "Settings.png";
    public static string IconCheckText => MaskIconFolder + "TextChecking.png";
    public static string IconInfo => MaskIconFolder + "Info.png";
    public static string IconOpen => MaskIconFolder + "Open.png";
    public static string IconOnOff => MaskIconFolder + "Standby.png";
    public static string IconPicky => MaskIconFolder + "Glasses.png";
    public static string IconFeedback => MaskIconFolder + "Feedback.png";
    public static string IconReload => MaskIconFolder + "Reload.png";
    public static string IconMute => MaskIconFolder + "Mute.png";
    public static string IconDictionary => MaskIconFolder + "Dictionary.png";
    public static string QuillyIcon => MaskIconFolder + "Quilly.png";
    public static string BrandIcon => MaskIconFolder + "IconBrand.png";
    public static string TurnOffIcon => MaskIconFolder + "TurnOff.png";
    public static string IconBlueChecked => SettingsAssetsFolder + "Check.png";
    /// <summary>
    /// Unlike the other settings tabs, this icon comes from the widget theme folder, giving
    /// "/Assets/LightThemeWidgetIcons/GearIcon.png" in a light theme.
    /// </summary>
    public static string GeneralTabIcon => AssetsWidgetThemeIconsFolder + "GearIcon.png";
    public static string LanguagesTabIcon => SettingsThemeAssetsFolder + "Languages.png";
    /// <summary>
    /// Built on the non-themed settings folder, so it stays the same in both themes.
    /// </summary>
    public static string ApplicationsTabIcon => SettingsAssetsFolder + "Tick.png";
    public static string AccountTabIcon => SettingsThemeAssetsFolder + "Account.png";
    public static string AboutTabIcon => SettingsThemeAssetsFolder + "About.png";
    public static string SelectorIcon => SettingsAssetsFolder + "Selector.png";
    #endregion

    #region Supported Apps Icons
    public static string IconNotepad => SupportedAppsIconsFolder + "NotePad.png";
    public static string IconWordPad => SupportedAppsIconsFolder + "WordPad.png";
    public static string IconOutlook => SupportedAppsIconsFolder + "Outlook.png";
    public static string IconWord => SupportedAppsIconsFolder + "Word.png";
    public static string IconWhatsApp => SupportedAppsIconsFolder + "Whatsapp.png";
    public static string IconSlack => SupportedAppsIconsFolder + "Slack.png";
    public static string IconPlaceholder => SupportedAppsIconsFolder + "mascot-placeholder.png";
    public static string IconEditor => SupportedAppsIconsFolder + "EditorIcon.png";
    public static string IconTeams => SupportedAppsIconsFolder + "Teams.png";
    #endregion

    #region OnBoarding Images
    public static string OnBoardingBackground => OnboardingAssetsFolder + "OnboardingBackground.png";
    /// <summary>
    /// Same file as ChatLoadingAnimation; both are full paths under the assembly base directory
    /// rather than rooted asset strings.
    /// </summary>
    public static string OnboardingLoadingAnimation => Path.Combine(Constants.AssemblyBaseDir,"Assets/Animations/chat_loading_animation.json");
    public static string OnBoardingTerms1 => OnboardingAssetsFolder + "OnboardingTerms1.png";
    public static string OnBoardingTerms2 => OnboardingAssetsFolder + "OnboardingTerms2.png";
    public static string OnBoardingTerms3 => OnboardingAssetsFolder + "OnboardingTerms3.png";
    public static string ToggleButtonCheckedIcon => OnboardingAssetsFolder + "toggle-button-checked.png";
    public static string ToggleButtonUncheckedIcon => OnboardingAssetsFolder + "toggle-button-unchecked.png";
    public static string OnboardingApplicationsImage => OnboardingAssetsFolder + "ApplicationsPicture.png";
    public static string OnboardingEnableExtensionImage => OnboardingAssetsFolder + "EnableExtensionPicture.png";
    public static string OnboardingGrammarSuggestionImage => OnboardingAssetsFolder + "GrammarSuggestionPicture.png";
    public static string AuthWallImage => OnboardingAssetsFolder + "AuthWallPicture.png";
    public static string OnboardingParaphraseTranslateImage => OnboardingAssetsFolder + "ParaphraseTranslatePicture.png";
    public static string ChromeIcon => OnboardingAssetsFolder + "ChromeIcon.png";
    public static string EdgeIcon => OnboardingAssetsFolder + "EdgeIcon.png";
    public static string SpinnerIcon => OnboardingAssetsFolder + "SpinnerIcon.png";
    public static string BrandAndEdgeIcon => OnboardingAssetsFolder + "BrandAndEdgeIcon.png";
    public static string BrandAndChromeIcon => OnboardingAssetsFolder + "BrandAndChromeIcon.png";
    /// <summary>
    /// The pagination images switch between the dark and light folders each time the property is
    /// read.
    /// </summary>
    public static string OnboardingPaginationStep1 => OnboardingThemeIconsFolder + "PaginationStep1.png";
    public static string OnboardingPaginationStep2 => OnboardingThemeIconsFolder + "PaginationStep2.png";
    public static string OnboardingPaginationStep3 => OnboardingThemeIconsFolder + "PaginationStep3.png";

    /// <summary>
    /// Picks the logo by the current UI culture's two-letter language: "fr-CA" gives "fr" and
    /// logo_fr.png, and any language other than de, es or fr falls back to logo_en.png, including
    /// the invariant culture's "iv".
    /// </summary>
    public static string GetOnBoardingLocalizedLogo()
    {
        return System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "de" => OnboardingAssetsFolder + "logo_de.png",
            "es" => OnboardingAssetsFolder + "logo_es.png",
            "fr" => OnboardingAssetsFolder + "logo_fr.png",
            _ => OnboardingAssetsFolder + "logo_en.png"
        };
    }
    #endregion

    #region Widget Images
    /// <summary>
    /// Each of these widget paths is fixed to a single theme folder and does not follow
    /// IsDarkTheme.
    /// </summary>
    public static string WidgetBrandIcon => $"/Assets/DarkThemeWidgetIcons/IconBrand.png";
    public static string ToolboxIcon => $"/Assets/LightThemeWidgetIcons/IconToolbox.png";
    public static string WidgetSettingsIcon => $"/Assets/LightThemeWidgetIcons/GearIcon.png";
    public static string SpinnerDone => $"/Assets/NeutralWidgetIcons/spinner_done.png";
    public static string SpinnerError => $"/Assets/NeutralWidgetIcons/spinner_error.png";
    public static string TickIcon => $"/Assets/DarkThemeWidgetIcons/IconCheck.png";
    public static string OverflowImage => $"/Assets/NeutralWidgetIcons/IconOverflow.png";
    /// <summary>
    /// Full path under the base directory, like the other Lottie JSON files.
    /// </summary>
    public static string WidgetAnimation => Path.Combine(Constants.AssemblyBaseDir,"Assets/Animations/widget_animation.json");

    public static string ErrorFreeImage => "/Assets/NeutralWidgetIcons/error_free.png";
    #endregion

    #region Toolbox Icons
    /// <summary>
    /// The paraphrase, translate and summarize icons follow the theme; the other toolbox icons sit
    /// in the shared toolbox folder.
    /// </summary>
    public static string ParaphraseIcon => ToolboxThemeAssetsFolder + "Paraphrase.png";
    public static string TranslateIcon => ToolboxThemeAssetsFolder + "Translate.png";
    public static string SummarizeIcon => ToolboxThemeAssetsFolder + "Summarize.png";
    public static string ErrorIcon => ToolboxAssetsFolder + "Error.png";
    public static string ErrorQuillyIcon => ToolboxAssetsFolder + "ErrorQuilly.png";
    public static string ChevronIcon => ToolboxAssetsFolder + "right_chevron.png";
    public static string LoadingIcon => ToolboxAssetsFolder + "Loading.png";
    public static string ReportIcon => ToolboxAssetsFolder + "report.png";
    #endregion

    #region Recommendations
    public static string LockedSuggestionBackground420Image => "/Assets/Recommendations/LockedSuggestionBackground420.png";
    public static string LockedSuggestionBackground250Image => "/Assets/Recommendations/LockedSuggestionBackground250.png";
    #endregion

    #region LaunchWindow
    public static string KebabMenuIcon => "/Assets/LaunchWindow/KebabMenuIcon.png";
    public static string FeatherIcon => "/Assets/LaunchWindow/FeatherIcon.png";
    #endregion

    #region Lottie Animations
    public static string SuccessLottieAnimation => Path.Combine(Constants.AssemblyBaseDir,"Assets/Animations/windows_welcome.json");
    #endregion

    #region AI Cursor Assets
    public static string AiIcon => AiCursorFolder + "aiicon.png";
    #endregion

    #region Host Application
    public static string IconHome => MaskIconFolder + "Home.png";
    public static string IconChat => MaskIconFolder + "Chat.png";
    public static string IconWritingStudio => MaskIconFolder + "Write.png";
    public static string PersonalDictionary1 => MaskIconFolder + "Dictionary1.png";
    public static string Account => MaskIconFolder + "Account.png";
    public static string IconSetting1 => MaskIconFolder + "Settings1.png";
    public static string FeatherBW => HostAppFolder + "Feather_bw.png";
    public static string LockBW => HostAppFolder + "Lock_bw.png";
    public static string UpgradeBW => HostAppFolder + "Upgrade_bw.png";
    public static string ChatArrowIcon => HostAppFolder + "chat_arrow.png";
    public static string AiChatIcon => HostAppFolder + "icon_aichat.png";
    public static string ImageGenIcon => HostAppFolder + "icon_imageGen.png";
    public static string AiChatParaphraseIcon => HostAppFolder + "icon_paraphrase.png";
    public static string WebIcon => HostAppFolder + "icon_web.png";
    public static string DocBotIcon => MaskIconFolder + "Docbot.png";
    public static string ChatLoadingAnimation => Path.Combine(Constants.AssemblyBaseDir,"Assets/Animations/chat_loading_animation.json");
    public static string IconGrammarChecker => MaskIconFolder + "GrammarCard.png";
    public static string IconAIChat => MaskIconFolder + "AIChat.png";
    public static string IconParaphraser => MaskIconFolder + "Paraphraser.png";
    public static string QuillyBigIcon => MaskIconFolder + "QuillyBig.png";
    public static string ChatBotIcon => MaskIconFolder + "Chatbot.png";
    public static string ShieldBotIcon => MaskIconFolder + "Shieldbot.png";
    public static string SearchBotIcon => MaskIconFolder + "Searchbot.png";
    public static string StartBotIcon => MaskIconFolder + "Starbot.png";
    public static string SpinnerLarge => MaskIconFolder + "SpinnerLarge.png";
    public static string IconRefresh => MaskIconFolder + "Refresh.png";
    public static string IconCopy => MaskIconFolder + "Copy.png";
    public static string LoadingStripAnimation => Path.Combine(Constants.AssemblyBaseDir, "Assets/Animations/loading_strip.json");
    public static string PromotionImage => MaskIconFolder + "BackToSchoolPromotionImage.png";
    #endregion

    #endregion

    #region Flags
    /// <summary>
    /// Maps a language or locale code to a flag image path and returns the not_found image for
    /// anything unmatched; a null code throws at ToLower.
    /// </summary>
    public static string GetFlag(string code)
    {
        // Lower-casing makes the match case-insensitive, so "EN-GB" and "en-gb" give the same
        // flag.
        code = code.ToLower();

        if (code.EndsWith("-us"))
        {
            code = code[..^3];
        }

        // Some arms accept both hyphen and underscore spellings, and the file names mix the two
        // (de_at, pt_br, en_ca), so each arm's file name must match the file on disk exactly.
        var flagFilePath = code switch
        {
            "br-fr" => FlagAssetsFolder + "br-fr@2x.png",
            "da-dk" => FlagAssetsFolder + "da-dk@2x.png",
            "de-at" => FlagAssetsFolder + "de_at@2x.png",
            "de-ch" => FlagAssetsFolder + "de-ch@2x.png",
            "de-de" or "de" => FlagAssetsFolder + "de-de@2x.png",
            "en" => FlagAssetsFolder + "en-us@2x.png",
            "en-ca" or "en_ca" => FlagAssetsFolder + "en_ca@2x.png",
            "en-au" or "en_au" => FlagAssetsFolder + "en_au@2x.png",
            "en-gb" => FlagAssetsFolder + "en-gb@2x.png",
            "es" => FlagAssetsFolder + "es@2x.png",
            "fr" => FlagAssetsFolder + "fr@2x.png",
            "it" => FlagAssetsFolder + "it@2x.png",
            "ja-jp" or "ja" => FlagAssetsFolder + "ja-jp@2x.png",
            "nl" => FlagAssetsFolder + "nl@2x.png",
            "pl-pl" or "pl" => FlagAssetsFolder + "pl-pl@2x.png",
            "pt-br" => FlagAssetsFolder + "pt_br@2x.png",
            "pt-pt" => FlagAssetsFolder + "pt-pt@2x.png",
            "ru-ru" or "ru" => FlagAssetsFolder + "ru-ru@2x.png",
            "uk-ua" or "uk" => FlagAssetsFolder + "uk-ua@2x.png",
            _ => FlagAssetsFolder + "not_found@2x.png"
        };

        return Path.Combine(Constants.AssemblyBaseDir,flagFilePath);
    }
    #endregion
    #region paraphraisngModes icons
    /// <summary>
    /// The match is exact and case-sensitive, so "formal" or null falls to the default and returns
    /// Standard.png.
    /// </summary>
    public static string GetParaphrasingModeIcon(string mode)
    {
        return mode switch
        {
            "Standard" => ParaphrasingModesAssetsFolder + "Standard.png",
            "Fluency" => ParaphrasingModesAssetsFolder + "Fluency.png",
            "Formal" => ParaphrasingModesAssetsFolder + "Formal.png",
            "Academic" =>ParaphrasingModesAssetsFolder + "Academic.png",
            _ => ParaphrasingModesAssetsFolder + "Standard.png"
        };
    }
    /// <summary>
    /// A public static field rather than a property, so the path is computed once during type
    /// initialization.
    /// </summary>
    public static string OnBoardingVideo = Path.Combine(Constants.AssemblyBaseDir, "Assets/Onboarding/OnboardingVideo.wmv");
    #endregion
    /// <summary>
    /// Evaluated once when the class is initialized, so it keeps the theme folder in effect at that
    /// time and does not change if the theme switches later.
    /// </summary>
    public static string LaunchWindowMotivationLock =
        $"/Assets/LaunchWindow/{(SysThemeHelper.IsDarkTheme ? "DarkThemeIcons" : "LightThemeIcons")}/Lock.png";
    public static string LaunchWindowMotivationUpgrade =
       "/Assets/LaunchWindow/UpgradeToPremium.png";
    /// <summary>
    /// Relies on MaskIconFolder being initialized earlier in text order; if it were still null
    /// here, the concatenation would give just "UpgradeToPremium.png".
    /// </summary>
    public static string UpgradeToPremiumIcon = MaskIconFolder + "UpgradeToPremium.png";
    public static string ItemLockedIcon = MaskIconFolder + "LockedIcon.png";
}
