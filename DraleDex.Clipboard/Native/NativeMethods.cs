/*
 * Wraps the user32 calls that add a window handle to, or remove it from, the clipboard format
 * listeners, which receive WM_CLIPBOARDUPDATE; each wrapper returns the native success flag.
 */
using System;
using System.Runtime.InteropServices;
namespace DraleDex.Clipboard.Native;

internal class NativeMethods
{
    internal const int WM_CLIPBOARDUPDATE = 0x031D;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool AddClipboardFormatListener(IntPtr handle);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RemoveClipboardFormatListener(IntPtr handle);

    internal static bool RegisterClipboardFormatListener(IntPtr handle)
    {
        return AddClipboardFormatListener(handle);
    }

    internal static bool UnregisterClipboardFormatListener(IntPtr handle)
    {
        return RemoveClipboardFormatListener(handle);
    }

}
