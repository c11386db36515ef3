using Microsoft.ClearScript;

namespace DraleDex.CoreChecker.EnvironmentFunctionality;

internal class DelayedExecution
{
    internal static void SetTimeout(ScriptObject func, int delay)
    {
        var t = new Timer(_ =>
        {
            func.Invoke(false);
        });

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
