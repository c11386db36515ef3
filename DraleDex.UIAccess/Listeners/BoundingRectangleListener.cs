/*
 * Subscribes one property-changed handler to a single element's bounding rectangle, so the handler
 * hears when that element moves or is resized, for example by scrolling. Register stores the
 * components, element and handler in static fields, then adds the subscription through the worker
 * thread. UnRegister removes it through the same thread and clears the fields. Only one
 * registration is held at a time, because a new Register overwrites the stored element and
 * handler.
 */
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Model;
using DraleDex.Threading;

namespace DraleDex.UIAccess.Listeners;

/// <summary>
///     Register events to listener on BoundingRectangle changes (scroll events)
/// </summary>
internal class BoundingRectangleListener
{
    private static readonly object LockObject = new();
    private static AutomationComponents _automationComponents;
    private static IUIAutomationElement _element;
    private static IUIAutomationPropertyChangedEventHandler _handler;

    internal static void Register(
        AutomationComponents automationComponents, 
        IUIAutomationElement element,
        IUIAutomationPropertyChangedEventHandler handler)
    {

        lock (LockObject)
        {
            _automationComponents = automationComponents;
            _element = element;
            _handler = handler;

            _automationComponents.WorkerThread.ExecuteSync(ExecuteRegister);
        }
    }

    private static void ExecuteRegister()
    {
        // TreeScope_Element with no cache request limits events to the element itself, not its
        // children.
        var properties = new[] { UIA_PropertyIds.UIA_BoundingRectanglePropertyId};
        _automationComponents.Automation.AddPropertyChangedEventHandler(
            _element, 
            TreeScope.TreeScope_Element, 
            null, 
            _handler, 
            properties);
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
        _automationComponents.Automation.RemovePropertyChangedEventHandler(_element, _handler);

        // Clearing both fields makes any later UnRegister return early until Register runs again.
        _element = null;
        _handler = null;
    }
}
