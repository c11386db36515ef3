/*
 * Starts, stops and locates running Slack processes, looked up by the process name "slack", for
 * the UI tests. Launch goes through LaunchApplicationHelper with a fresh input simulator.
 */
using System.Diagnostics;
using WindowsInput;

namespace DraleDex.UIAccessTest.Helper;

/// <summary>
///     Utility method for launching / terminating / detecting Slack
/// </summary>
internal static class SlackHelper
{
    internal static void Launch()
    {
        LaunchApplicationHelper.Launch(new InputSimulator(), "slack", 500, 0);
    }

    internal static void Kill()
    {
        var processes = Process.GetProcessesByName("slack");

        foreach (var process in processes)
        {
            process.Kill();
            // Blocks until each process has exited before moving on.
            process.WaitForExit();
        }
    }
    
    internal static IntPtr Find()
    {
        var processes = Process.GetProcessesByName("slack");

        // Uses the first match only; with no slack process running, the array is empty and
        // indexing it throws.
        return processes[0].MainWindowHandle;
    }
}
