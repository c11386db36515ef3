/*
 * Base for the window-event hooks. Each subclass passes a thread name and gets its own STA worker
 * thread, then installs Win32 event hooks on that thread. The hooks either watch all processes or
 * only the process and main-window thread of a given automation element. _hooks holds the
 * installed handles, and UnHook removes them on the same thread.
 */
using System;
using System.Diagnostics;
using Interop.UIAutomationClient;
using DraleDex.Hooks;
using DraleDex.Threading;

namespace DraleDex.UIAccess.Hooks;

internal abstract class BaseHook
{
    /// <summary>
    /// Hooks are installed and removed only through this thread.
    /// </summary>
    protected readonly IWorkerThread _hookThread;
    /// <summary>
    /// Keeps the callback referenced by this object while the native hooks may still call it.
    /// </summary>
    protected WinHook.WinEventDelegate _eventDelegate;
    /// <summary>
    /// A single zero handle is the "not hooked" marker that UnHook checks.
    /// </summary>
    protected IntPtr[] _hooks = [IntPtr.Zero];

    protected BaseHook(string threadName)
    {
        // STA apartment state is requested for the hook thread.
        _hookThread = WorkerThreadFactory.GetThread(threadName, System.Threading.ApartmentState.STA);
    }

    protected void InitializeHooks(
        WinHookEvent[] winHookEvents,
        WinHook.WinEventDelegate eventDelegate,
        IUIAutomationElement element)
    {
        _eventDelegate = eventDelegate;

        // Without an element the delegate is stored but no hook is installed, and _hooks keeps its
        // previous value.
        if (element == null)
        {
            return;
        }

        var targetProc = Process.GetProcessById(element.CurrentProcessId);
        if (targetProc == null)
        {
            return;
        }

        // A process without a main window yields a zero handle, and then no hook is installed.
        var processHandle = targetProc.MainWindowHandle;
        if (processHandle == IntPtr.Zero)
        {
            return;
        }

        // The hooks are limited to the thread that owns the target process's main window, as well
        // as to the process id.
        var targetThreadId = WinHook.GetWindowThread(processHandle);

        _hookThread.ExecuteSync(() =>
        {
            _hooks = WinHook.WinEventHook(winHookEvents,
                _eventDelegate,
                (uint)targetProc.Id,
                targetThreadId);
        });
    }

    /// <summary>
    /// Overload without an element: the hooks are installed with no process or thread filter.
    /// </summary>
    protected void InitializeHooks(WinHookEvent[] winHookEvents, WinHook.WinEventDelegate eventDelegate)
    {
        _eventDelegate = eventDelegate;

        _hookThread.ExecuteSync(() =>
        {
            _hooks = WinHook.WinEventHook(winHookEvents, _eventDelegate);
        });
    }

    public void UnHook()
    {
        // Nothing is done when the first handle is zero. This covers the initial state, an early
        // return from InitializeHooks, and an earlier UnHook.
        if (_hooks.Length < 1 || _hooks[0] == IntPtr.Zero)
        {
            return;
        }

        _hookThread.ExecuteSync(() =>
        {
            foreach (var hook in _hooks) 
                WinHook.WinEventUnhook(hook);
            
            // Resetting to the marker makes a second UnHook a no-op.
            _hooks = [IntPtr.Zero];
        });
    }
}
