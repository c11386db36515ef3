using Microsoft.ClearScript.V8;

namespace DraleDex.Tests.CoreChecker;

/// <summary>A fact that needs V8: skipped, with the reason, where ClearScript's native V8 library doesn't load.</summary>
public sealed class V8FactAttribute : FactAttribute
{
    private static readonly Lazy<bool> Loads = new(() =>
    {
        try
        {
            using var engine = new V8ScriptEngine();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    });

    public V8FactAttribute()
    {
        if (!Loads.Value)
        {
            Skip = "ClearScript's native V8 library is referenced for linux-x64 only and doesn't load on this machine";
        }
    }
}
