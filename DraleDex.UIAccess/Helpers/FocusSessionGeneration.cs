/*
 * Begin atomically increments a shared counter and returns that value. IsCurrent stays true only
 * until the next Begin, so older sessions can tell they were superseded.
 */
using System.Threading;

namespace DraleDex.UIAccess.Helpers;

internal sealed class FocusSessionGeneration
{
    private long _currentGeneration;

    internal FocusSessionContext Begin()
    {
        return new FocusSessionContext(Interlocked.Increment(ref _currentGeneration));
    }

    internal bool IsCurrent(FocusSessionContext context) => context.Generation == Volatile.Read(ref _currentGeneration);
}

internal readonly record struct FocusSessionContext(long Generation);
