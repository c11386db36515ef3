/*
 * Bundles the UI Automation client, a tree walker and the worker thread so listeners and helpers
 * share one set.
 */
using Interop.UIAutomationClient;
using DraleDex.Threading;

namespace DraleDex.UIAccess.Model;

public struct AutomationComponents
{
    public IUIAutomation Automation { get; init; }
    public IUIAutomationTreeWalker TreeWalker { get; init; }
    public IWorkerThread WorkerThread { get; init; }
}
