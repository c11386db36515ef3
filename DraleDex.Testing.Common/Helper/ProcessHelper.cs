/*
 * Ends every running process named DraleDex.Desktop, disposing each handle afterwards.
 */
using System;
using System.Diagnostics;

namespace DraleDex.Testing.Common.Helper;

public static class ProcessHelper
{
    public static void KillAll()
    {
        var processes = Process.GetProcessesByName("DraleDex.Desktop");
        foreach (var process in processes)
        {
            TryKill(process);
            process.Dispose();
        }
    }

    private static void TryKill(Process process)
    {
        // Any exception from Kill is swallowed, so one failed kill never stops KillAll from
        // reaching the remaining processes.
        try
        {
            process.Kill();
        }
        catch (Exception)
        {
            // ignored
        }
    }
}
