/*
 * Builds the image, icon and video paths the UI loads, choosing dark or light variants from the
 * SysThemeHelper flags. The flags are read on every property access, so a path changes as soon as
 * those flags change. Paths of the form "/Assets/..." are returned without a base directory. Tray
 * icons, videos and flags are made absolute by combining with Constants.AssemblyBaseDir. Image
 * icons follow IsDarkTheme, while the tray .ico files follow IsDarkWindowMode.
 */
using DesktopErrorFinder.Common;
using System.IO;

namespace DesktopErrorFinder.UIOverlay.Helpers;

public static class IconHelper
{
    /// <summary>
    /// Recomputed on each access: a dark theme selects BlackIcons, so Settings resolves to
    /// "/Assets/BlackIcons/Settings.png", and a light theme selects WhiteIcons.
    /// </summary>
    private static string ThemeAssetFolder =>
        "/Assets/" + (SysThemeHelper.IsDarkTheme ? "BlackIcons" : "WhiteIcons") + "/";

    public static string MainTitleIcon => ThemeAssetFolder + "MainTitleIcon.PNG";
    public static string IconDocument => ThemeAssetFolder + "Document.png";
    public static string IconSetting => ThemeAssetFolder + "Settings.png";
    public static string IconCheckText => ThemeAssetFolder + "TextChecking.png";
    public static string IconInfo => ThemeAssetFolder + "Info.png";
    public static string IconOpen => ThemeAssetFolder + "Open.png";
    public static string IconOnOff => ThemeAssetFolder + "Standby.png";
    public static string IconPicky => ThemeAssetFolder + "Glasses.png";
    /// <summary>
    /// Theme independent: always the same file directly under /Assets.
    /// </summary>
    public static string IconOnboarding => "/Assets/OnboardingIllustration.png";

    /// <summary>
    /// Does not use ThemeAssetFolder; it switches between two files that sit directly in /Assets.
    /// </summary>
    public static string IconMiddle => SysThemeHelper.IsDarkTheme ? "/Assets/MiddleBlack.png" : "/Assets/Middle.png";
    public static string IconFeedback => ThemeAssetFolder + "Feedback.png";
    public static string IconReload => ThemeAssetFolder + "Reload.png";
    /// <summary>
    /// Spells out the same BlackIcons/WhiteIcons choice that ThemeAssetFolder makes.
    /// </summary>
    public static string IconMute => SysThemeHelper.IsDarkTheme ? "/Assets/BlackIcons/Mute.png" : "/Assets/WhiteIcons/Mute.png";
    public static string IconDictionary => SysThemeHelper.IsDarkTheme ? "/Assets/BlackIcons/Dictionary.png" : "/Assets/WhiteIcons/Dictionary.png";
    /// <summary>
    /// Fixed paths with no theme variant, including the application logos below.
    /// </summary>
    public static string IconBlueChecked => "/Assets/Checked.png";

    public static string IconNotepad => "/Assets/NotePad.png";
    public static string IconWordPad => "/Assets/WordPad.png";
    public static string IconPages => "/Assets/Pages.png";
    public static string IconOutlook => "/Assets/Outlook.png";
    public static string IconWord => "/Assets/word.png";

    /// <summary>
    /// Absolute file paths under the assembly directory, with backslash separators; only the third
    /// step video is shared by all editors.
    /// </summary>
    public static string StepsVideoOneOutlook => Path.Combine(Constants.AssemblyBaseDir, @"Assets\Videos\OnboardingStepOneVideo.mp4");
    public static string StepsVideoTwoOutlook => Path.Combine(Constants.AssemblyBaseDir, @"Assets\Videos\OnboardingStepSecondVideo.mp4");

    public static string StepsVideoOneWordpad => Path.Combine(Constants.AssemblyBaseDir, @"Assets\Videos\WindowsOnboardingStep1-wordpad.mp4");
    public static string StepsVideoTwoWordpad => Path.Combine(Constants.AssemblyBaseDir, @"Assets\Videos\WindowsOnboardingStep2-wordpad.mp4");

    public static string StepsVideoOneNotepad => Path.Combine(Constants.AssemblyBaseDir, @"Assets\Videos\WindowsOnboardingStep1-notepad.mp4");
    public static string StepsVideoTwoNotepad => Path.Combine(Constants.AssemblyBaseDir, @"Assets\Videos\WindowsOnboardingStep2-notepad.mp4");

    public static string StepsVideoThree => Path.Combine(Constants.AssemblyBaseDir, @"Assets\Videos\OnboardingStepThridVideo.mp4");

    #region icons

    /// <summary>
    /// Tray icons are keyed on IsDarkWindowMode, the taskbar setting, rather than IsDarkTheme, the
    /// apps setting.
    /// </summary>
    public static string DefaultIcn => Path.Combine(Constants.AssemblyBaseDir,
        SysThemeHelper.IsDarkWindowMode
            ? "Assets\\BlackIcons\\DefaultLT.ico"
            : "Assets\\WhiteIcons\\DefaultLT.ico");

    public static string PausedIcn =>
        Path.Combine(Constants.AssemblyBaseDir,
            SysThemeHelper.IsDarkWindowMode
                ? "Assets\\BlackIcons\\LTPaused.ico"
                : "Assets\\WhiteIcons\\LTPaused.ico");

    public static string BlockedIcn =>
        Path.Combine(Constants.AssemblyBaseDir,
            SysThemeHelper.IsDarkWindowMode
                ? "Assets/BlackIcons/LTBlocked.ico"
                : "Assets\\WhiteIcons\\LTBlocked.ico");

    /// <summary>
    /// The zero-error tray icon, used for the finished state in both themes.
    /// </summary>
    public static string DoneIcn => Path.Combine(Constants.AssemblyBaseDir, @"Assets\TrayIcon\errorCount-0_32.ico");

    public static string FailIcn =>
        Path.Combine(Constants.AssemblyBaseDir,
            SysThemeHelper.IsDarkWindowMode
                ? "Assets\\BlackIcons\\LTFail.ico"
                : "Assets\\WhiteIcons\\LTFail.ico");

    #endregion

    public static string GetFlag(string code) 
    {
        var value = string.Empty; 
        switch (code.ToLower())
        {
            case "br-fr" :
            {
                value = @"Assets\Flag\br-fr@2x.png";
                break;
            } 
            case "da-dk" :
            {
                value = @"Assets\Flag\da-dk@2x.png";
                break;
            } 
            case "de-at" :
            {
                value = @"Assets\Flag\de_at@2x.png";
                break;
            } 
            case "de-ch" :
            {
                value = @"Assets\Flag\de-ch@2x.png";
                break;
            } 
            case "de-de" :
            {
                value = @"Assets\Flag\de-de@2x.png";
                break;
            } 
            // A bare "en" shares the US flag file with "en-us".
            case "en" :
            {
                value = @"Assets\Flag\en-us@2x.png";
                break;
            }
            // Both the underscore and the hyphen spelling are accepted for Canada.
            case "en_ca" :
            case "en-ca" :
            {
                value = @"Assets\Flag\en_ca@2x.png";
                break;
            } 
            case "en-gb" :
            {
                value = @"Assets\Flag\en-gb@2x.png";
                break;
            }
            case "en-us" :
            {
                value = @"Assets\Flag\en-us@2x.png";
                break;
            }
            case "es" :
            {
                value = @"Assets\Flag\es@2x.png";
                break;
            }
            case "fr" :
            {
                value = @"Assets\Flag\fr@2x.png";
                break;
            }
            case "it" :
            {
                value = @"Assets\Flag\it@2x.png";
                break;
            }
            case "ja-jp" :
            {
                value = @"Assets\Flag\ja-jp@2x.png";
                break;
            }
            case "nl" :
            {
                value = @"Assets\Flag\nl@2x.png";
                break;
            } 
            case "pl-pl" :
            {
                value = @"Assets\Flag\pl-pl@2x.png";
                break;
            }
            case "pt-br" :
            {
                value = @"Assets\Flag\pt_br@2x.png";
                break;
            }
            case "pt-pt" :
            {
                value = @"Assets\Flag\pt-pt@2x.png";
                break;
            }
            case "ru-ru" :
            {
                value = @"Assets\Flag\ru-ru@2x.png";
                break;
            }
            case "uk-ua" :
            {
                value = @"Assets\Flag\uk-ua@2x.png";
                break;
            } 
            // Any unlisted code, including an empty string, gets the not_found image instead of
            // failing.
            default:
            {
                value = @"Assets\Flag\not_found@2x.png";
                break;
            }
        }

        // The relative asset path becomes absolute only here, after the switch.
        value = Path.Combine(Constants.AssemblyBaseDir, value);
        return value;
    }
}
