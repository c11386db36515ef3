/*
 * Reports when scrolling starts and ends in the process that owns a given automation element, as a
 * true or false flag. HookUpStatic unhooks any previous instance and creates a new one targeted at
 * that element's process and main-window thread. TryUnHookStatic removes the current hooks. If the
 * element gives no process main window, the new instance installs no hooks.
 */
using System;
using Interop.UIAutomationClient;
using DraleDex.Hooks;

namespace DraleDex.UIAccess.Hooks;

internal class ScrollHook : BaseHook
{
    internal delegate void ScrollEventDelegate(bool started);

    internal ScrollEventDelegate ScrollHookEvent;

    private static ScrollHook _instance;

    private ScrollHook(ScrollEventDelegate scrollHookEvent, IUIAutomationElement element) : base("ScrollHookThread")
    {
        ScrollHookEvent = scrollHookEvent;

        // The first entry is built from object scrolling start and end, the second from system
        // scrolling end.
        WinHookEvent[] winHookEvents =
        [
            new WinHookEvent(NativeMethods.SWEH_Events.EVENT_OBJECT_SCROLLINGSTART,
                             NativeMethods.SWEH_Events.EVENT_OBJECT_SCROLLINGEND),
            new WinHookEvent(NativeMethods.SWEH_Events.EVENT_SYSTEM_SCROLLINGEND)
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
        // A start raises true, either kind of end raises false, and other event types are ignored.
        switch (eventtype)
        {
            case NativeMethods.SWEH_Events.EVENT_OBJECT_SCROLLINGSTART:
                ScrollHookEvent(true);
                break;
            case NativeMethods.SWEH_Events.EVENT_OBJECT_SCROLLINGEND:
            case NativeMethods.SWEH_Events.EVENT_SYSTEM_SCROLLINGEND:
                ScrollHookEvent(false);
                break;
        }
    }

    /// <summary>
    /// The old hooks are removed before replacing the instance, so at most the newest instance
    /// stays hooked.
    /// </summary>
    internal static void HookUpStatic(ScrollEventDelegate scrollHookEvent, IUIAutomationElement element)
    {
        _instance?.UnHook();

        _instance = new ScrollHook(scrollHookEvent, element);
    }

    internal static void TryUnHookStatic()
    {
        _instance?.UnHook();
    }
}
