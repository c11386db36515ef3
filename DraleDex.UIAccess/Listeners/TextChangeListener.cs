/*
 * Subscribes one automation-event handler to text-changed events on a single element, so the
 * handler hears when the edited text changes. Register stores the components, element and handler
 * in static fields, then adds the subscription through the worker thread. UnRegister removes it
 * through the same thread and clears the fields. A new Register overwrites the stored pair, so
 * only the latest registration is tracked.
 */
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Model;
using DraleDex.Threading;

namespace DraleDex.UIAccess.Listeners;

/// <summary>
///     Register events to listener on text changes
/// </summary>
internal class TextChangeListener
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
                _automationComponents.Automation.AddAutomationEventHandler(
                    UIA_EventIds.UIA_Text_TextChangedEventId, 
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
        // Removal must name the same event id, element and handler used when adding.
        _automationComponents.Automation.RemoveAutomationEventHandler(
            UIA_EventIds.UIA_Text_TextChangedEventId, 
            _element, 
            _handler);

        _element = null;
        _handler = null;
    }
}
