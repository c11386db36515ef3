using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using DraleDex.Hooks;

namespace DraleDex.UIAccess.Helpers;

internal static class ProcessHelper
{
    private const string ApplicationFrameHost = "ApplicationFrameHost";

    private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

    /// <summary>
    /// The process that owns the focused content. A UWP app's frame window belongs to ApplicationFrameHost, which
    /// only hosts it: then the app's own process is the one owning a child window of the foreground frame.
    /// </summary>
    internal static int GetRequiredProcessId(int processId)
    {
        using var process = Process.GetProcessById(processId);
        if (!string.Equals(process.ProcessName, ApplicationFrameHost, StringComparison.OrdinalIgnoreCase))
        {
            return processId;
        }

        var hostedProcessId = processId;
        EnumChildWindows(GetForegroundWindow(), (child, _) =>
        {
            var childProcessId = (int)WinHook.GetWindowThreadProcessId(child);
            if (childProcessId == processId || childProcessId == 0)
            {
                return true;
            }

            hostedProcessId = childProcessId;
            return false;
        }, IntPtr.Zero);

        return hostedProcessId;
    }
}
