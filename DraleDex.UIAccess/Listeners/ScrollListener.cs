/*
 * Subscribes one property-changed handler to the vertical and horizontal scroll percentages of an
 * element, or optionally of all its descendants. Register stores the components, element, handler
 * and scope choice in static fields, then adds the subscription through the worker thread.
 * UnRegister removes it the same way and clears the element and handler. A new Register overwrites
 * the stored values, so only the latest registration is tracked.
 */
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Model;
using DraleDex.Threading;

namespace DraleDex.UIAccess.Listeners;

/// <summary>
///     Register events to listener on scroll changes
/// </summary>
internal class ScrollListener
{
    private static readonly object LockObject = new();
    private static AutomationComponents _automationComponents;
    private static IUIAutomationElement _element;
    private static IUIAutomationPropertyChangedEventHandler _handler;
    /// <summary>
    /// When true, the subscription covers the element's descendants instead of the element itself.
    /// </summary>
    private static bool _descendantsTreeScope;

    internal static void Register(
        AutomationComponents automationComponents, 
        IUIAutomationElement element,
        IUIAutomationPropertyChangedEventHandler handler,
        bool descendantsTreeScope = false)
    {

        lock (LockObject)
        {
            _automationComponents = automationComponents;
            _element = element;
            _handler = handler;  
            _descendantsTreeScope = descendantsTreeScope;

            _automationComponents.WorkerThread.ExecuteSync(ExecuteRegister);
        }
    }

    private static void ExecuteRegister()
    {
        // Both percentages are listed so that horizontal and vertical scrolling each raise the
        // event.
        var properties = new[] { UIA_PropertyIds.UIA_ScrollVerticalScrollPercentPropertyId,
            UIA_PropertyIds.UIA_ScrollHorizontalScrollPercentPropertyId};
        _automationComponents.Automation.AddPropertyChangedEventHandler(
            _element, 
            _descendantsTreeScope ? TreeScope.TreeScope_Descendants : TreeScope.TreeScope_Element, 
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

        // Nulling the fields turns a repeated UnRegister into a no-op.
        _element = null;
        _handler = null;
    }
}
