/*
 * Subscribes one automation-event handler to text-selection-changed events on a single element,
 * which is how caret moves and selections in the watched field are reported. Register keeps the
 * components, element and handler in static fields and adds the subscription through the worker
 * thread. UnRegister removes it the same way and clears the fields. A new Register overwrites the
 * stored pair.
 */
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Model;
using DraleDex.Threading;

namespace DraleDex.UIAccess.Listeners;

/// <summary>
///     Register events to listener on text selection changes
/// </summary>
internal class TextSelectionChangedListener
{
    private static readonly object LockObject = new();
    private static AutomationComponents _automationComponents;
    private static IUIAutomationElement _element = null;
    private static IUIAutomationEventHandler _handler = null;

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
                _automationComponents.Automation.AddAutomationEventHandler(
                    UIA_EventIds.UIA_Text_TextSelectionChangedEventId, 
                    _element, 
                    TreeScope.TreeScope_Element, 
                    null,
                    handler);
            });
        }
    }

    internal static void UnRegister()
    {
        lock (LockObject)
        {
            // This listener checks for a missing registration inside the lock, so the check and
            // the removal happen under the same lock.
            if (_element == null || _handler == null)
            {
                return;
            }
            _automationComponents.WorkerThread.ExecuteSync(ExecuteUnRegister);
        }
    }

    private static void ExecuteUnRegister()
    {
        _automationComponents.Automation.RemoveAutomationEventHandler(
            UIA_EventIds.UIA_Text_TextSelectionChangedEventId, 
            _element, 
            _handler);

        // Clearing the fields makes a repeated UnRegister return early.
        _element = null;
        _handler = null;
    }
}
