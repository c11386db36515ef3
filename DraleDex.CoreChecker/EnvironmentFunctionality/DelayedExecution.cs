/*
 * Gives scripts a setTimeout and supplies script snippets for global error logging and for the
 * string form of Error objects. SetTimeout sets up a one-shot timer that calls the script function
 * after the delay. The TimeoutScript shim binds any extra arguments to the function and uses a
 * delay of 0 when none is given.
 */
using Microsoft.ClearScript;

namespace DraleDex.CoreChecker.EnvironmentFunctionality;

internal class DelayedExecution
{
    /// <summary>
    /// Holds a reference to each pending timer so it is not garbage collected before it fires.
    /// Access is locked because the callbacks run on thread-pool threads.
    /// </summary>
    private static readonly HashSet<Timer> PendingTimers = new();
    internal static void SetTimeout(ScriptObject func, int delay)
    {
        Timer t = null!;
        // The timer starts disarmed, so t is already assigned when the callback runs. The Change
        // call below is what arms it for a single firing.
        t = new Timer(_ =>
        {
            lock (PendingTimers)
            {
                PendingTimers.Remove(t);
            }
            t.Dispose();
            func.Invoke(false);
        });

        lock (PendingTimers)
        {
            PendingTimers.Add(t);
        }

        t.Change(delay, Timeout.Infinite);
    }

    internal static string TimeoutScript => "function setTimeout(func, delay) { let args = Array.prototype.slice.call(arguments, 2); _setTimeout(func.bind(undefined, ...args), delay || 0); }";

    internal static string OnError()
    {
        return "globalThis.onerror = function () { console.error('Global script error'); }; globalThis.onunhandledrejection = function () { console.error('Global unhandled promise rejection'); };";
    }

    internal static string ErrorToStringOverride()
    {
        return "Error.prototype.toString = function () { return JSON.stringify({ name: this.name, message: this.message, stack: this.stack }); };";
    }
}
