/*
 * Reads the window that has the foreground (the one receiving keyboard input) from Win32.
 */
using System;
using System.Runtime.InteropServices;

namespace DraleDex.UIAccess.NativeHelper;

internal static class NativeForegroundHelper
{
    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();

    internal static IntPtr GetNativeForegroundWindowHandle()
    {
        return GetForegroundWindow();
    }
}
