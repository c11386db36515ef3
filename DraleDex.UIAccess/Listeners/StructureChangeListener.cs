/*
 * Subscribes one structure-changed handler to everything below a given element, so the handler
 * learns when children are added, removed or reordered. Register keeps the components, element and
 * handler in static fields and adds the subscription through the worker thread. UnRegister removes
 * it through the same thread and clears the fields. A second Register replaces the stored pair, so
 * only the latest one is tracked.
 */
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Model;
using DraleDex.Threading;

namespace DraleDex.UIAccess.Listeners;

/// <summary>
///     Register events to listener on structure changes
/// </summary>
internal class StructureChangeListener
{
    private static readonly object LockObject = new();
    private static AutomationComponents _automationComponents;
    private static IUIAutomationElement _element = null;
    private static IUIAutomationStructureChangedEventHandler _handler = null;

    internal static void Register(AutomationComponents automationComponents,
        IUIAutomationElement element,
        IUIAutomationStructureChangedEventHandler handler)
    {
        lock (LockObject)
        {
            _automationComponents = automationComponents;
            _element = element;
            _handler = handler;

            _automationComponents.WorkerThread.ExecuteSync(() =>
            {
                // TreeScope_Descendants reports structure changes anywhere beneath the element,
                // not only on the element itself.
                _automationComponents.Automation.AddStructureChangedEventHandler(
                    _element, 
                    TreeScope.TreeScope_Descendants, 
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
        _automationComponents.Automation.RemoveStructureChangedEventHandler(_element, _handler);

        // Clearing the fields makes a later UnRegister return without calling UI Automation.
        _element = null;
        _handler = null;
    }
}
