using DraleDex.Common;
using DraleDex.Common.Models.TextSelection;
using DraleDex.Common.Services;
using DraleDex.UIAccess;
using DraleDex.UIAccess.Common.Model;
using NLog;
using System.Runtime.ExceptionServices;

namespace DraleDex.Controller.TextSelection
{
    /// <summary>
    /// Tracks the user's current text selection for the focused application and
    /// publishes it as <see cref="Current"/> with a <see cref="SelectionChanged"/>
    /// event.
    /// </summary>
    /// <remarks>
    /// <para>
    /// It listens to the automation's <c>FocusChanged</c> event to learn which
    /// process and field have focus, and to its <c>TextSelectionChanged</c>
    /// event. The first selection change of a burst is resolved immediately;
    /// further changes arm a debounce window and are resolved once the burst
    /// has been quiet for that window. A degenerate selection publishes
    /// <see cref="TrackedTextSelection.Empty"/>.
    /// </para>
    /// <para>
    /// Every resolve claims a single owner slot (<c>_resolveOwnerThread</c>)
    /// with a compare-and-swap before it reads the exact selection from
    /// automation. A resolve that loses the claim to another thread backs off
    /// and re-arms a trailing debounce window, so the final selection of a
    /// burst is still resolved (<see cref="MarkTrailingResolveDue"/>).
    /// </para>
    /// <para>
    /// Publication is ordered: every resolved value passes through
    /// <see cref="PublishIfCurrent"/>, which drops values from a stale focus
    /// generation or selection revision, assigns <see cref="Current"/> and
    /// captures the handler list under the same gate. Subscribers are invoked
    /// from a single dispatch loop; updates that arrive while a handler runs
    /// are queued in order, and a subscriber exception is rethrown only after
    /// the remaining queued updates have been dispatched.
    /// </para>
    /// </remarks>
    public class TextSelectionTracker : ITextSelectionTracker, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// How quiet the selection stream must go before a resolve is attempted.
        /// </summary>
        private static readonly TimeSpan ResolveDebounce = TimeSpan.FromMilliseconds(200);
        private const int NoResolveOwner = 0;

        private readonly IAutomation _automation;
        private readonly ITextSelectionResolver _resolver;
        private readonly TimeSpan _resolveDebounce;
        private readonly object _gate = new();
        /// <summary>
        /// Notifications waiting for the dispatch loop, in publication order.
        /// The loop claims the dispatch flag and releases it only when the queue
        /// is empty, all under <see cref="_gate"/>.
        /// </summary>
        private readonly Queue<(Action<TrackedTextSelection> Handler, TrackedTextSelection Value)> _pendingNotifications = new();

        private TrackedTextSelection _current = TrackedTextSelection.Empty;
        private bool _disposed;
        private bool _isDispatchingNotifications;
        private int _focusGeneration;
        private string _processName = string.Empty;
        private string _textId = string.Empty;
        private CancellationTokenSource? _debounceCts;
        private bool _trailingResolveDue;
        private int _resolveOwnerThread;

        /// <summary>
        /// Pairs a notification burst's debounce cancellation source with the
        /// token its resolve waits on.
        /// </summary>
        private readonly record struct DebounceWindow(
            CancellationTokenSource Source, CancellationToken Token);

        /// <summary>
        /// Revision of the latest selection-change, degenerate-selection or
        /// focus notification. A resolve publishes only while its captured
        /// revision is still the current one. Updated under <see cref="_gate"/>.
        /// </summary>
        private int _selectionRevision;

        public TrackedTextSelection Current
        {
            get { lock (_gate) { return _current; } }
        }

        /// <summary>
        /// Raised when the tracked selection changes. Handlers run outside the
        /// tracker's gate, so they may read <see cref="Current"/> (which reflects
        /// the new selection) and may call back into the tracker freely.
        /// </summary>
        public event Action<TrackedTextSelection>? SelectionChanged;

        public TextSelectionTracker(IAutomation automation, ITextSelectionResolver resolver)
            : this(automation, resolver, ResolveDebounce)
        {
        }

        /// <summary>
        /// Test seam: lets tests drive the debounce window shut without sleeping
        /// through the production <see cref="ResolveDebounce"/>.
        /// </summary>
        internal TextSelectionTracker(
            IAutomation automation, ITextSelectionResolver resolver, TimeSpan resolveDebounce)
        {
            _automation = automation;
            _resolver = resolver;
            _resolveDebounce = resolveDebounce;

            // Selection tracking feeds the Galvavio variant only: every other
            // build tracks no selection.
            if (!Flags.IsGalvavio)
            {
                Logger.Debug("TextSelectionTracker disabled: not a Galvavio build");
                return;
            }

            _automation.TextSelectionChanged += OnTextSelectionChanged;
            _automation.FocusChanged += OnFocusChanged;
        }

        private void OnFocusChanged(
            string processName, bool checkingEnabled,
            PositionRectangle? windowPosition, string fullText, string[] texts, string textId)
        {
            int generation;
            int revision;
            string newProcessName;
            string newTextId;
            bool hadPendingResolve;

            lock (_gate)
            {
                if (_disposed)
                    return;

                // A focus change cancels any pending debounce window; whether
                // one was pending decides whether the new field is resolved
                // after the debounce below.
                hadPendingResolve = CancelPendingResolve();

                _focusGeneration++;
                _selectionRevision++;
                generation = _focusGeneration;
                revision = _selectionRevision;
                _processName = newProcessName = processName ?? string.Empty;
                _textId = newTextId = textId ?? string.Empty;
            }

            PublishIfCurrent(generation, revision, TrackedTextSelection.Empty);

            if (hadPendingResolve)
            {
                ResolveAfterFocusChangeAsync(generation, revision, newProcessName, newTextId);
            }
        }

        private void OnTextSelectionChanged(
            PositionRectangle positionRectangle, bool isDegenerate, bool isAtStart)
        {
            if (isDegenerate)
            {
                PublishDegenerateSelection();
                return;
            }

            int generation;
            int revision;
            string processName;
            string textId;
            bool startResolve;
            DebounceWindow window;
            lock (_gate)
            {
                if (_disposed)
                    return;

                _selectionRevision++;
                generation = _focusGeneration;
                revision = _selectionRevision;
                processName = _processName;
                textId = _textId;
                startResolve = _debounceCts is null;
                _trailingResolveDue = !startResolve;
                window = ArmDebounceWindowLocked();
            }

            ResolveAfterDebounceAsync(window);

            // The first update of a burst resolves immediately; later updates
            // within the window are left to the trailing resolve.
            if (!startResolve)
                return;

            try
            {
                TryResolveSelection(generation, revision, processName, textId);
            }
            catch (Exception ex)
            {
                // A leading-edge failure must not cancel the already-armed
                // trailing attempt.
                Logger.Trace(ex, "Leading selection resolve failed.");
            }
        }

        /// <summary>
        /// Publishes <see cref="TrackedTextSelection.Empty"/> for a degenerate
        /// notification and cancels any pending trailing resolve.
        /// </summary>
        private void PublishDegenerateSelection()
        {
            int generation;
            int revision;
            lock (_gate)
            {
                if (_disposed)
                    return;

                _selectionRevision++;
                generation = _focusGeneration;
                revision = _selectionRevision;
                CancelPendingResolve();
            }

            PublishIfCurrent(generation, revision, TrackedTextSelection.Empty);
        }

        /// <summary>
        /// Replaces the previous debounce window under the gate, cancelling the
        /// prior source so its resolve closure wakes up already cancelled instead
        /// of waiting out its remaining delay.
        /// </summary>
        private DebounceWindow ArmDebounceWindowLocked()
        {
            var replacement = new CancellationTokenSource();
            var window = new DebounceWindow(replacement, replacement.Token);

            var previous = _debounceCts;
            _debounceCts = replacement;
            previous?.Cancel();
            previous?.Dispose();

            return window;
        }

        private async Task ResolveAfterDebounceAsync(DebounceWindow window)
        {
            try
            {
                await Task.Delay(_resolveDebounce, window.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            bool isDue;
            lock (_gate)
            {
                // A newer burst may have replaced this window after it wrote
                // _trailingResolveDue, then cancelled this token before the
                // Delay could observe cancellation. Never consume another
                // window's due state.
                if (!ReferenceEquals(_debounceCts, window.Source))
                    return;

                _debounceCts = null;
                isDue = _trailingResolveDue;
                _trailingResolveDue = false;
            }
            window.Source.Dispose();

            if (isDue)
            {
                try
                {
                    TryResolveCurrentSelection();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Trailing selection resolve failed.");
                }
            }
        }

        private async Task ResolveAfterFocusChangeAsync(
            int generation, int revision, string processName, string textId)
        {
            await Task.Delay(_resolveDebounce).ConfigureAwait(false);

            lock (_gate)
            {
                if (!IsCurrent(generation, revision))
                    return;
            }

            try
            {
                TryResolveSelection(generation, revision, processName, textId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Focus-change selection resolve failed.");
            }
        }

        /// <summary>
        /// Resolves the current tracked text for an already-observed quiet
        /// period without constructing a second wait for the same input.
        /// </summary>
        private void TryResolveCurrentSelection()
        {
            int generation;
            int revision;
            string processName;
            string textId;
            lock (_gate)
            {
                if (_disposed)
                    return;

                generation = _focusGeneration;
                revision = _selectionRevision;
                processName = _processName;
                textId = _textId;
            }

            TryResolveSelection(generation, revision, processName, textId);
        }

        /// <summary>
        /// Tries to claim the single owner slot and, on success (or when the
        /// calling thread already owns it), resolves the selection once. A
        /// resolve that loses the claim to another thread backs off rather than
        /// publishing, but re-arms a trailing debounce window so the selection
        /// is resolved once the burst goes quiet.
        /// </summary>
        private void TryResolveSelection(int generation, int revision, string processName, string textId)
        {
            int currentThread = Environment.CurrentManagedThreadId;
            int previousOwnerThread = Interlocked.CompareExchange(
                ref _resolveOwnerThread, currentThread, NoResolveOwner);
            bool claimed = previousOwnerThread == NoResolveOwner;
            if (!claimed && previousOwnerThread != currentThread)
            {
                Logger.Trace("Selection resolve deferred: the automation worker is busy.");
                MarkTrailingResolveDue();
                return;
            }

            int released = 0;
            void ReleaseAutomation()
            {
                if (claimed && Interlocked.Exchange(ref released, 1) == 0)
                {
                    Volatile.Write(ref _resolveOwnerThread, NoResolveOwner);
                }
            }

            try
            {
                ResolveSelection(generation, revision, processName, textId, ReleaseAutomation);
            }
            finally
            {
                ReleaseAutomation();
            }
        }

        /// <summary>
        /// Marks that a trailing resolve is still needed and arms a debounce
        /// window unless one is already pending.
        /// </summary>
        private void MarkTrailingResolveDue()
        {
            DebounceWindow window;
            lock (_gate)
            {
                if (_disposed)
                    return;

                _trailingResolveDue = true;

                // A pending window will consume the due flag when it elapses.
                if (_debounceCts is not null)
                    return;

                window = ArmDebounceWindowLocked();
            }

            ResolveAfterDebounceAsync(window);
        }

        private void ResolveSelection(
            int generation, int revision, string processName, string textId, Action releaseAutomation)
        {
            lock (_gate)
            {
                if (!IsCurrent(generation, revision))
                    return;
            }

            // Without an exact selection from automation there is nothing to
            // resolve: publish Empty.
            if (!_automation.TryGetExactSelection(out var selection) || selection is null)
            {
                Logger.Trace("Failed to get text selection from automation.");
                releaseAutomation();
                PublishIfCurrent(generation, revision, TrackedTextSelection.Empty);
                return;
            }

            lock (_gate)
            {
                if (!IsCurrent(generation, revision))
                    return;
            }

            releaseAutomation();
            PublishIfCurrent(generation, revision, _resolver.Resolve(new ExactSelectionResolveRequest
            {
                IsDegenerate = false,
                Selection = selection,
                TextId = textId,
                ProcessName = processName,
                ScreenPositions = [],
            }));
        }

        /// <summary>
        /// Writes the new tracked selection and captures the handler list under
        /// the same gate that guards focus and selection changes. A caller
        /// holding a stale generation or revision must not publish its value.
        /// </summary>
        private void PublishIfCurrent(
            int generation, int revision, TrackedTextSelection next)
        {
            Action<TrackedTextSelection>? handlers;
            bool shouldDispatch;
            lock (_gate)
            {
                if (!IsCurrent(generation, revision)
                    || !TrySetCurrent(next, out handlers))
                {
                    return;
                }

                if (handlers is null)
                    return;

                _pendingNotifications.Enqueue((handlers, next));
                shouldDispatch = !_isDispatchingNotifications;
                _isDispatchingNotifications = true;
            }

            if (shouldDispatch)
            {
                DispatchNotifications();
            }
        }

        private void DispatchNotifications()
        {
            ExceptionDispatchInfo? firstFailure = null;
            while (true)
            {
                (Action<TrackedTextSelection> Handler, TrackedTextSelection Value) notification;
                lock (_gate)
                {
                    if (_pendingNotifications.Count == 0)
                    {
                        _isDispatchingNotifications = false;
                        break;
                    }

                    notification = _pendingNotifications.Dequeue();
                }

                try
                {
                    notification.Handler(notification.Value);
                }
                catch (Exception ex)
                {
                    // A subscriber exception is deferred until every
                    // already-queued update has been dispatched.
                    firstFailure ??= ExceptionDispatchInfo.Capture(ex);
                }
            }

            firstFailure?.Throw();
        }

        private bool TrySetCurrent(
            TrackedTextSelection next, out Action<TrackedTextSelection>? handlers)
        {
            handlers = null;
            if (_disposed || _current.Equals(next))
                return false;

            _current = next;
            handlers = SelectionChanged;
            return true;
        }

        private bool CancelPendingResolve()
        {
            _trailingResolveDue = false;

            var cts = _debounceCts;
            _debounceCts = null;
            cts?.Cancel();
            cts?.Dispose();

            return cts is not null;
        }

        private bool IsCurrent(int generation, int revision) =>
            !_disposed && generation == _focusGeneration && revision == _selectionRevision;

        public void Dispose()
        {
            lock (_gate)
            {
                if (_disposed)
                    return;

                _disposed = true;
                _selectionRevision++;
                CancelPendingResolve();
            }

            _automation.FocusChanged -= OnFocusChanged;
            _automation.TextSelectionChanged -= OnTextSelectionChanged;
        }
    }
}
