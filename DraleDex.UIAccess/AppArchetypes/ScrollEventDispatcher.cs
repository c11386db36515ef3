/*
 * Moves scroll handling off the calling thread onto thread-pool tasks. Each scroll-start
 * notification runs in its own task. Result events share one pending slot guarded by _sync: a
 * newer event replaces an unprocessed one, and a single processor loop drains the slot, capturing
 * a snapshot and calling the callback. Starts and results draw from one sequence counter, so a
 * result is dropped after capture if any later event, including a start, took a number meanwhile.
 * Returned tasks never fault, because failures are logged and completion is signalled as success.
 */
using DraleDex.UIAccess.Common.Model;
using NLog;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace DraleDex.UIAccess.AppArchetypes
{
    /// <summary>
    /// Queues scroll callbacks away from the UIA event thread and coalesces
    /// intermediate scroll snapshots.
    /// </summary>
    internal sealed class ScrollEventDispatcher
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Guards _pendingRequest and _processorRunning together, so checking for a pending request
        /// and starting or stopping the processor happen as one step.
        /// </summary>
        private readonly object _sync = new();

        /// <summary>
        /// Holds at most one waiting result request. A newer request overwrites it.
        /// </summary>
        private ScrollEventRequest? _pendingRequest;
        /// <summary>
        /// True while a ProcessQueue loop is draining the slot. This ensures only one loop runs at
        /// a time.
        /// </summary>
        private bool _processorRunning;
        /// <summary>
        /// Holds the highest sequence number issued so far. It is incremented atomically by both
        /// start and result events.
        /// </summary>
        private long _nextSequence;

        /// <summary>
        /// Queues a scroll-start notification. This does not coalesce with result
        /// snapshots: app state owns scroll-start progress tracking.
        /// </summary>
        internal Task DispatchStarted(Action<long> callback)
        {
            if (callback == null)
            {
                Logger.Error("Scroll start was not dispatched because the callback is null");
                return Task.CompletedTask;
            }

            // A start notification takes a number even though it is never coalesced, so any result
            // snapshot captured before it is treated as stale.
            long sequence = Interlocked.Increment(ref _nextSequence);

            // Start callbacks run independently of each other and of ProcessQueue, with no
            // ordering between them.
            return Task.Run(() =>
            {
                try
                {
                    Logger.Trace($"Scroll start callback started - Sequence={sequence}");

                    callback(sequence);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Scroll start processing failed - Sequence={sequence}");
                }
            });
        }

        /// <summary>
        /// Waits for the start callback to finish before queuing the result event with started set
        /// to false. This gives the result a higher sequence number than its start.
        /// </summary>
        internal async Task DispatchUpdate(
            Action<long> startCallback,
            Func<(PositionRectangle Position, string[] VisibleText)> captureSnapshot,
            Action<long, bool, PositionRectangle, string[]> endCallback)
        {
            await DispatchStarted(startCallback).ConfigureAwait(false);

            await Dispatch(false, captureSnapshot, endCallback).ConfigureAwait(false);
        }

        /// <summary>
        /// Queues a scroll event. Result-stage events coalesce by replacing the
        /// pending event; scroll-start notifications go through DispatchStarted
        /// and are never replaced.
        /// </summary>
        internal Task Dispatch(
            bool started,
            Func<(PositionRectangle Position, string[] VisibleText)> captureSnapshot,
            Action<long, bool, PositionRectangle, string[]> callback)
        {
            if (captureSnapshot == null)
            {
                Logger.Error("Scroll event was not dispatched because the snapshot callback is null");
                return Task.CompletedTask;
            }

            if (callback == null)
            {
                Logger.Error("Scroll event was not dispatched because the result callback is null");
                return Task.CompletedTask;
            }

            ScrollEventRequest request;
            ScrollEventRequest? replacedRequest;
            bool startProcessor = false;

            lock (_sync)
            {
                request = new(Interlocked.Increment(ref _nextSequence), started, captureSnapshot, callback);
                replacedRequest = _pendingRequest;
                _pendingRequest = request;

                // Only the caller that changes the flag from false to true launches a processor,
                // so concurrent Dispatch calls cannot start two loops.
                if (!_processorRunning)
                {
                    _processorRunning = true;
                    startProcessor = true;
                }
            }

            Logger.Trace($"Scroll event queued - Sequence={request.Sequence} / Started={started} / " +
                         $"ReplacedSequence={replacedRequest?.Sequence.ToString() ?? "none"} / " +
                         $"Thread={Environment.CurrentManagedThreadId}");

            if (replacedRequest != null)
            {
                Logger.Trace($"Scroll event coalesced before capture - Sequence={replacedRequest.Sequence} / " +
                             $"ReplacedBy={request.Sequence}");

                // A replaced request is completed without ever capturing a snapshot or calling its
                // callback. Its awaiter cannot tell this apart from a normal run.
                replacedRequest.Completion.TrySetResult();
            }

            if (startProcessor)
            {
                // Scroll snapshots can block on UIA and TextProvider work. Keep those
                // calls off the WinEvent dispatch path, but capture them one event at
                // a time so coalescing can still skip intermediate snapshots.
                Task.Run(ProcessQueue);
            }

            return request.Completion.Task;
        }

        private void ProcessQueue()
        {
            while (true)
            {
                ScrollEventRequest request;

                lock (_sync)
                {
                    // The flag is cleared under the same lock that Dispatch checks. A request
                    // queued after this sees false and starts a new loop, so no request is left
                    // waiting without a processor.
                    if (_pendingRequest == null)
                    {
                        _processorRunning = false;

                        break;
                    }

                    request = _pendingRequest;
                    _pendingRequest = null;
                }

                // Processing happens outside the lock, so new requests can replace the pending one
                // while a capture is running.
                ProcessRequest(request);
            }
        }

        private void ProcessRequest(ScrollEventRequest request)
        {
            Stopwatch captureStopwatch = Stopwatch.StartNew();

            try
            {
                Logger.Trace($"Scroll snapshot capture started - Sequence={request.Sequence} / Started={request.Started} / " +
                             $"Thread={Environment.CurrentManagedThreadId}");

                (PositionRectangle position, string[] visibleText) = request.CaptureSnapshot();

                Logger.Trace($"Scroll snapshot captured - Sequence={request.Sequence} / Started={request.Started} / " +
                             $"ElapsedMs={captureStopwatch.ElapsedMilliseconds} / Position=({position.X},{position.Y},{position.Width},{position.Height}) / " +
                             $"VisibleTextCount={visibleText.Length} / Thread={Environment.CurrentManagedThreadId}");

                // Example: request 7 is captured while a start notification takes number 8. The
                // values no longer match, so request 7's callback is skipped.
                long currentSequence = Volatile.Read(ref _nextSequence);

                if (currentSequence != request.Sequence)
                {
                    Logger.Trace($"Scroll snapshot skipped after capture - Sequence={request.Sequence} / " +
                                 $"SupersededBy={currentSequence}");

                    return;
                }

                request.Callback(request.Sequence, request.Started, position, visibleText);

                Logger.Trace($"Scroll callback completed - Sequence={request.Sequence} / Started={request.Started} / " +
                             $"ElapsedMs={captureStopwatch.ElapsedMilliseconds} / Thread={Environment.CurrentManagedThreadId}");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Scroll event processing failed - Sequence={request.Sequence} / Started={request.Started}");
            }
            finally
            {
                // Completes the request in every case: after the callback runs, after a skip, or
                // after an exception.
                request.Completion.TrySetResult();
            }
        }

        private sealed record ScrollEventRequest(
            long Sequence,
            bool Started,
            Func<(PositionRectangle Position, string[] VisibleText)> CaptureSnapshot,
            Action<long, bool, PositionRectangle, string[]> Callback)
        {
            /// <summary>
            /// RunContinuationsAsynchronously keeps awaiters' continuations from running inline on
            /// the thread that calls TrySetResult, which is either a Dispatch caller or the
            /// processor loop.
            /// </summary>
            internal TaskCompletionSource Completion { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
