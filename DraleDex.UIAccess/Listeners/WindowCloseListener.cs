/*
 * Subscribes one automation-event handler to the window-closed event of a single element. Register
 * stores the components, element and handler in static fields and adds the subscription through
 * the worker thread. UnRegister removes it through the same thread and clears the fields.
 * IsRegistered reports whether an element is currently stored, and a new Register overwrites any
 * stored pair.
 */
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Model;
using DraleDex.Threading;

namespace DraleDex.UIAccess.Listeners;

/// <summary>
///     Register events to listener on window close
/// </summary>
internal class WindowCloseListener
{
    private static readonly object LockObject = new();
    private static AutomationComponents _automationComponents;
    private static IUIAutomationElement _element = null;
    private static IUIAutomationEventHandler _handler = null;

    /// <summary>
    /// True from Register until ExecuteUnRegister clears the element.
    /// </summary>
    public static bool IsRegistered => _element != null;

    internal static void Register(
        AutomationComponents automationComponents,
        IUIAutomationElement element,
        IUIAutomationEventHandler handler)
    {
        lock (LockObject)
        {
            _automationComponents = automationComponents;
            _element = element;
            _handler = handler;

            _automationComponents.WorkerThread.ExecuteSync(() =>
            {
                // TreeScope_Element limits the event to the given element rather than to windows
                // beneath it.
                _automationComponents.Automation.AddAutomationEventHandler(
                    UIA_EventIds.UIA_Window_WindowClosedEventId,
                    _element,
                    TreeScope.TreeScope_Element,
                    null,
                    handler);
            });
        }
    }

    internal static void UnRegister()
    {
        if (_element == null || _handler == null)
        {
            return;
        }
        
        lock (LockObject)
        {
            _automationComponents.WorkerThread.ExecuteSync(ExecuteUnRegister);
        }
    }

    private static void ExecuteUnRegister()
    {
        _automationComponents.Automation.RemoveAutomationEventHandler(
            UIA_EventIds.UIA_Window_WindowClosedEventId,
            _element,
            _handler);

        _element = null;
        _handler = null;
    }
}
