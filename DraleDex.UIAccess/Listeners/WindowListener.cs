/*
 * Subscribes one property-changed handler to a window's visual state, so the handler hears when
 * the window is minimized, maximized or restored. Register stores the components, window element
 * and handler in static fields and adds the subscription through the worker thread. UnRegister
 * removes it through the same thread and clears the fields. Only the latest registration is
 * tracked, because Register overwrites the stored values.
 */
using System;
using Interop.UIAutomationClient;
using DraleDex.UIAccess.Model;
using DraleDex.Threading;
using NLog;

namespace DraleDex.UIAccess.Listeners;

/// <summary>
///     Register events to listener on window changes
/// </summary>
internal class WindowListener
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private static readonly object LockObject = new();
    private static AutomationComponents _automationComponents;
    private static IUIAutomationElement _element;
    private static IUIAutomationPropertyChangedEventHandler _handler;

    internal static void Register(
        AutomationComponents automationComponents,
        IUIAutomationElement windowElement,
        IUIAutomationPropertyChangedEventHandler handler)
    {
        lock (LockObject)
        {
            _automationComponents = automationComponents;
            _element = windowElement;
            _handler = handler;

            _automationComponents.WorkerThread.ExecuteSync(() =>
            {
                // Only the window visual state property is watched, on the window element alone.
                var properties = new[] { UIA_PropertyIds.UIA_WindowWindowVisualStatePropertyId };
                // A failed subscription is logged and swallowed so Register returns normally. The
                // fields still hold the element and handler afterwards, so UnRegister will still
                // attempt a removal.
                try
                {
                    _automationComponents.Automation.AddPropertyChangedEventHandler(
                        windowElement,
                        TreeScope.TreeScope_Element,
                        null,
                        _handler,
                        properties);
                }
                catch (Exception)
                {
                    Logger.Error("Exception in register BoundingRectangle listener");
                }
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
        _automationComponents.Automation.RemovePropertyChangedEventHandler(_element, _handler);

        // Clearing both fields makes a repeated UnRegister return early.
        _element = null;
        _handler = null;
    }
}
