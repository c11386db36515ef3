using System.Threading;

namespace DraleDex.Controller.Helpers
{
    /// <summary>
    /// Owns two controller predicates: the number of text checks currently
    /// open (opened before a check is submitted, on any thread), and the
    /// latest selection-bound position refresh generation together with the
    /// generations already cleared and claimed.
    /// </summary>
    internal sealed class ControllerWorkState
    {
        private long _latestPositionRefreshVersion;
        private long _clearedPositionRefreshVersion;
        private long _claimedPositionRefreshVersion;
        private int _activeTextChecks;

        internal bool IsTextCheckInProgress => Volatile.Read(ref _activeTextChecks) > 0;

        internal bool IsPositionRefreshPending =>
            Volatile.Read(ref _latestPositionRefreshVersion) >
                Volatile.Read(ref _clearedPositionRefreshVersion);

        internal long MarkPositionRefreshPending() =>
            Interlocked.Increment(ref _latestPositionRefreshVersion);

        internal long CapturePositionRefreshVersion() =>
            Volatile.Read(ref _latestPositionRefreshVersion);

        internal bool HasPositionRefreshAfter(long version) =>
            Volatile.Read(ref _latestPositionRefreshVersion) > version;

        internal void ClearPositionRefresh(long ownedVersion)
        {
            if (ownedVersion <= 0
                || Volatile.Read(ref _latestPositionRefreshVersion)
                    != ownedVersion)
            {
                return;
            }

            long observed;
            do
            {
                observed = Volatile.Read(ref _clearedPositionRefreshVersion);
                if (observed >= ownedVersion)
                    return;
            }
            while (Interlocked.CompareExchange(
                    ref _clearedPositionRefreshVersion, ownedVersion, observed) != observed);
        }

        /// <summary>
        /// Marks every refresh generation observed so far as cleared.
        /// </summary>
        internal void ResetPositionRefresh()
        {
            long latest = Volatile.Read(ref _latestPositionRefreshVersion);
            long observed;
            do
            {
                observed = Volatile.Read(ref _clearedPositionRefreshVersion);
                if (observed >= latest)
                    return;
            }
            while (Interlocked.CompareExchange(
                    ref _clearedPositionRefreshVersion, latest, observed) != observed);
        }

        /// <summary>
        /// Claims the latest pending refresh generation unless it has already
        /// been cleared or claimed; exactly one caller wins each generation.
        /// </summary>
        internal bool TryClaimPendingPositionRefresh(out long version)
        {
            version = 0;
            long latest;
            long cleared;
            long claimed;
            do
            {
                latest = Volatile.Read(ref _latestPositionRefreshVersion);
                cleared = Volatile.Read(ref _clearedPositionRefreshVersion);
                claimed = Volatile.Read(ref _claimedPositionRefreshVersion);
                if (latest <= cleared || latest <= claimed)
                    return false;
            }
            while (Interlocked.CompareExchange(
                    ref _claimedPositionRefreshVersion, latest, claimed) != claimed);

            version = latest;
            return true;
        }

        /// <summary>
        /// Opens a hold that applies until the returned lease is disposed,
        /// regardless of which thread disposes it; disposing the returned lease
        /// is idempotent.
        /// </summary>
        internal TextCheckLease BeginTextCheck()
        {
            Interlocked.Increment(ref _activeTextChecks);
            return new TextCheckLease(this);
        }

        private void CompleteTextCheck() => Interlocked.Decrement(ref _activeTextChecks);

        /// <summary>Idempotent; only the first dispose completes the check.</summary>
        internal sealed class TextCheckLease : IDisposable
        {
            private ControllerWorkState? _owner;

            internal TextCheckLease(ControllerWorkState owner) => _owner = owner;

            public void Dispose() =>
                Interlocked.Exchange(ref _owner, null)?.CompleteTextCheck();
        }
    }
}
