/*
 * Runs an action after a delay unless the token is cancelled first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DraleDex.UIAccess.Helpers;

/// <summary>
///     Utility class for delayed execution.
/// </summary>
internal class DelayHelper
{
    internal static void ExecuteDelayed(int millis, CancellationToken cancellationToken, Action action)
    {
        // Nothing awaits the returned task. The continuation runs even if the delay was cancelled,
        // so the token check inside it is what skips the action. ExecuteSynchronously runs the
        // action on the thread that completes the delay.
        Task.Delay(TimeSpan.FromMilliseconds(millis), cancellationToken)
            .ContinueWith(_ =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                action();
            }, TaskContinuationOptions.ExecuteSynchronously);
    }
}
