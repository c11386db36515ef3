/*
 * Keeps IsDarkTheme in line with the Windows app theme. The value is read from the registry at
 * type initialization and again on each UISettings color change, and ThemeChanged is then raised.
 */
using System.Windows;
using Microsoft.Win32;
using Windows.Foundation.Metadata;
using Windows.UI.ViewManagement;

namespace DraleDex.Common.Helpers;

public static class SysThemeHelper
{
    private static readonly UISettings _uiSettings;
    public static event EventHandler? ThemeChanged;
    public static bool IsDarkTheme;


    static SysThemeHelper()
    {
        _uiSettings = new UISettings();
        _uiSettings.ColorValuesChanged += OnColorValuesChanged;
        IsDarkTheme = CheckTheme();
    }

    /// <summary>
    /// Empty: calling it only forces the static constructor to run.
    /// </summary>
    public static void Init() { }

    private static void OnColorValuesChanged(UISettings sender, object args)
    {
        IsDarkTheme = CheckTheme();
        Application.Current.Dispatcher.Invoke(() => ThemeChanged?.Invoke(null, EventArgs.Empty));
    }

    private static bool CheckTheme()
    {
        // The app theme is read from the registry.
        
        try
        {
            var value = Registry.GetValue(
                @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize",
                "AppsUseLightTheme",
                1);
            // An AppsUseLightTheme value of 0 means dark. A missing value yields the default of 1,
            // and a non-int result counts as light.
            return value is int ivalue && ivalue == 0;

        }
        catch
        {
            // Registry not readable - assume the light theme.
            return false;
        }

    }
}
