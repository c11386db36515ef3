/*
 * Reads two per-user Windows personalization registry values and caches them as the apps theme and
 * the taskbar theme. The cached values change only when Init runs again or a property is set.
 * IconHelper reads them on every path lookup. A value of 0 means dark. A missing key or value
 * means light.
 */
using Microsoft.Win32;

namespace DesktopErrorFinder.UIOverlay.Helpers;

public static class SysThemeHelper
{
    private const string RegistryKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
    private const string RegistryValueName = "AppsUseLightTheme";
    /// <summary>
    /// Value that governs the taskbar and system surfaces; it feeds IsDarkWindowMode.
    /// </summary>
    private const string RegiSystemUsesLightTheme = "SystemUsesLightTheme";

    //black is true, white false
    public static bool IsDarkTheme { get;  set; }
    /// <summary>
    /// Taskbar mode, used by IconHelper to pick the tray icon files.
    /// </summary>
    public static bool IsDarkWindowMode { get; set; }

    public static void Init()
    {
        IsDarkTheme = CheckDarkTheme();
        IsDarkWindowMode = CheckDarkTaskbar();
    }

    private static bool CheckDarkTheme()
    {
        using RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath);
        var value = key?.GetValue(RegistryValueName);

        if (value == null)
            return false;

        // The value is cast to int, so 0 yields dark (true) and 1 yields light (false); a value
        // not stored as an integer throws here.
        return (int)value <= 0;
    }

    private static bool CheckDarkTaskbar()
    {
        using RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath);
        var value = key?.GetValue(RegiSystemUsesLightTheme);

        if (value == null)
            return false;

        return (int)value <= 0;
    }


}
