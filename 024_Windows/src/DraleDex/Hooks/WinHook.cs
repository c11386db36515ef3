using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using DraleDex.UIAccess.Hooks;
using NLog;

namespace DraleDex.Hooks;

/// <summary>
/// Win32 WinEvent hooks (SetWinEventHook, out of context) and the window/process look-ups the hooks rest on.
/// Hooks must be installed and removed on a thread that pumps messages.
/// </summary>
public static class WinHook
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private const uint WINEVENT_OUTOFCONTEXT = 0x0000;

    public delegate void WinEventDelegate(
        IntPtr hWinEventHook,
        NativeMethods.SWEH_Events eventType,
        IntPtr hwnd,
        NativeMethods.SWEH_ObjectId idObject,
        long idChild,
        uint dwEventThread,
        uint dwmsEventTime);

    // WINEVENTPROC as Windows calls it (idObject and idChild are 32-bit LONGs).
    private delegate void NativeWinEventProc(
        IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

    /// <summary>
    /// The native callbacks of installed hooks, kept referenced until their hook is removed.
    /// </summary>
    private static readonly ConcurrentDictionary<IntPtr, NativeWinEventProc> InstalledCallbacks = new();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc,
        NativeWinEventProc lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool UnhookWinEvent(IntPtr hWinEventHook);

    [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
    private static extern uint NativeGetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

    [DllImport("user32.dll")]
    private static extern IntPtr WindowFromPoint(POINT point);

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// Hooks each event range for all processes and threads; returns one handle per range (zero where it failed).
    /// </summary>
    public static IntPtr[] WinEventHook(WinHookEvent[] winHookEvents, WinEventDelegate eventDelegate)
    {
        return WinEventHook(winHookEvents, eventDelegate, 0, 0);
    }

    /// <summary>
    /// Hooks each event range for the given process and thread (0 = all); returns one handle per range.
    /// </summary>
    public static IntPtr[] WinEventHook(WinHookEvent[] winHookEvents, WinEventDelegate eventDelegate, uint processId, uint threadId)
    {
        var hooks = new IntPtr[winHookEvents.Length];
        for (var i = 0; i < winHookEvents.Length; i++)
        {
            NativeWinEventProc callback = (hook, eventType, hwnd, idObject, idChild, thread, time) =>
                eventDelegate(hook, (NativeMethods.SWEH_Events)eventType, hwnd, (NativeMethods.SWEH_ObjectId)idObject, idChild, thread, time);

            var handle = SetWinEventHook((uint)winHookEvents[i].EventMin, (uint)winHookEvents[i].EventMax, IntPtr.Zero,
                callback, processId, threadId, WINEVENT_OUTOFCONTEXT);
            if (handle == IntPtr.Zero)
            {
                Logger.Warn($"SetWinEventHook failed for {winHookEvents[i].EventMin}-{winHookEvents[i].EventMax} (error {Marshal.GetLastWin32Error()})");
            }
            else
            {
                InstalledCallbacks[handle] = callback;
            }

            hooks[i] = handle;
        }

        return hooks;
    }

    public static bool WinEventUnhook(IntPtr hook)
    {
        if (hook == IntPtr.Zero)
        {
            return false;
        }

        var result = UnhookWinEvent(hook);
        InstalledCallbacks.TryRemove(hook, out _);
        return result;
    }

    /// <summary>
    /// Id of the thread that created the window.
    /// </summary>
    public static uint GetWindowThread(IntPtr hwnd)
    {
        return NativeGetWindowThreadProcessId(hwnd, out _);
    }

    /// <summary>
    /// Id of the process that owns the window.
    /// </summary>
    public static uint GetWindowThreadProcessId(IntPtr hwnd)
    {
        NativeGetWindowThreadProcessId(hwnd, out var processId);
        return processId;
    }

    /// <summary>
    /// Id of the process owning the window under a screen point, 0 if there is none.
    /// </summary>
    public static uint GetProcessIdAtPoint(int x, int y)
    {
        var hwnd = WindowFromPoint(new POINT { X = x, Y = y });
        return hwnd == IntPtr.Zero ? 0 : GetWindowThreadProcessId(hwnd);
    }
}
