/*
 * Singleton hook that reports foreground-window and focus changes from any process as a window
 * handle. It drops repeats for the same window that arrive within a short interval. HookUpStatic
 * creates the single instance once, and the hooks run on a dedicated thread set up by the base
 * class. TryUnHookStatic removes the hooks but keeps the instance.
 */
using System;
using DraleDex.Hooks;

namespace DraleDex.UIAccess.Hooks;

internal class FocusHook : BaseHook
{
    /// <summary>
    /// Repeats for the same window closer together than this many milliseconds are dropped.
    /// </summary>
    private const uint CoalesceWindowMilliseconds = 50;

    internal delegate void FocusEventDelegate(IntPtr hwnd);

    internal FocusEventDelegate FocusEvent;

    private static FocusHook _instance;

    private uint _lastEventTime;
    /// <summary>
    /// The window and timestamp of the last event that was passed on, used for coalescing.
    /// </summary>
    private IntPtr _lastHwnd = IntPtr.Zero;

    private FocusHook(FocusEventDelegate focusEvent) : base("FocusHookThread")
    {
        FocusEvent = focusEvent;

        WinHookEvent[] winHookEvents =
        [
            new WinHookEvent(NativeMethods.SWEH_Events.EVENT_SYSTEM_FOREGROUND),
            new WinHookEvent(NativeMethods.SWEH_Events.EVENT_OBJECT_FOCUS)
        ];

        InitializeHooks(winHookEvents, WinEventDelegate);
    }

    protected virtual void WinEventDelegate(
        IntPtr hwineventhook,
        NativeMethods.SWEH_Events eventtype,
        IntPtr hwnd,
        NativeMethods.SWEH_ObjectId idobject,
        long idchild,
        uint dweventthread,
        uint dwmseventtime)
    {
        if (eventtype != NativeMethods.SWEH_Events.EVENT_OBJECT_FOCUS 
            && eventtype != NativeMethods.SWEH_Events.EVENT_SYSTEM_FOREGROUND)
        {
            return;
        }

        // Example: a kept event at 1000 ms; the same window at 1030 is dropped (30 < 50), at 1060
        // it passes. Dropped events leave the timestamp alone. Unsigned subtraction wraps when the
        // new time is smaller, giving a large value, so such an event is passed on.
        if (hwnd == _lastHwnd && dwmseventtime - _lastEventTime < CoalesceWindowMilliseconds)
        {
            return;
        }

        _lastHwnd = hwnd;
        _lastEventTime = dwmseventtime;

        FocusEvent(hwnd);
    }

    /// <summary>
    /// Only the first call creates the instance. Later calls ignore their delegate, and after
    /// TryUnHookStatic they do not install the hooks again.
    /// </summary>
    internal static void HookUpStatic(FocusEventDelegate focusEvent)
    {

        if (_instance == null)
        {
            _instance = new FocusHook(focusEvent);
        }
    }

    internal static void TryUnHookStatic()
    {
        _instance?.UnHook();
    }
}
