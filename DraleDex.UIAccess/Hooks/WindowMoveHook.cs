/*
 * Reports when a window in the process owning a given automation element begins and ends a move or
 * resize, as a true or false flag. HookUpStatic unhooks any previous instance and hooks the new
 * element's process and main-window thread. TryUnHookStatic removes the current hooks. If no main
 * window is found for the process, no hooks are installed.
 */
using System;
using Interop.UIAutomationClient;
using DraleDex.Hooks;

namespace DraleDex.UIAccess.Hooks;

internal class WindowMoveHook : BaseHook
{
    internal delegate void WindowMoveEventDelegate(bool started);

    internal WindowMoveEventDelegate WindowMoveHookEvent;

    private static WindowMoveHook _instance;

    private WindowMoveHook(WindowMoveEventDelegate windowMoveHookEvent, IUIAutomationElement element) : base("WindowMoveHookThread")
    {
        WindowMoveHookEvent = windowMoveHookEvent;

        // A single entry built from the move-size start and end events.
        WinHookEvent[] winHookEvents =
        [
            new WinHookEvent(NativeMethods.SWEH_Events.EVENT_SYSTEM_MOVESIZESTART,
                             NativeMethods.SWEH_Events.EVENT_SYSTEM_MOVESIZEEND)
        ];

        InitializeHooks(winHookEvents, WinEventDelegate, element);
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
        // Start maps to true and end to false; any other event type is ignored.
        switch (eventtype)
        {
            case NativeMethods.SWEH_Events.EVENT_SYSTEM_MOVESIZESTART:
                WindowMoveHookEvent(true);
                break;
            case NativeMethods.SWEH_Events.EVENT_SYSTEM_MOVESIZEEND:
                WindowMoveHookEvent(false);
                break;
        }
    }

    /// <summary>
    /// Unhooking first leaves only the newest instance's hooks active.
    /// </summary>
    internal static void HookUpStatic(WindowMoveEventDelegate windowMoveHookEvent, IUIAutomationElement element)
    {
        _instance?.UnHook();

        _instance = new WindowMoveHook(windowMoveHookEvent, element);
    }

    internal static void TryUnHookStatic()
    {
        _instance?.UnHook();
    }
}
