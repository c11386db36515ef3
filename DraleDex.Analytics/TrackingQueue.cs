using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;

namespace DraleDex.Analytics
{
    /// <summary>
    /// FIFO queue that buffers tracking actions until a gate condition is met,
    /// then drains them sequentially. This prevents a race condition where
    /// tracking calls fire before the device ID is available, causing events
    /// to be sent without a proper device_id.
    /// </summary>
    public class TrackingQueue
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly Queue<Func<Task>> _pendingActions = new Queue<Func<Task>>();
        private readonly object _queueLock = new object();
        private readonly int _maxQueuedEvents;
        private readonly Func<bool> _canProcess;
        private bool _isProcessing;

        public TrackingQueue(Func<bool> canProcess, int maxQueuedEvents = 100)
        {
            _canProcess = canProcess ?? (() => true);
            _maxQueuedEvents = maxQueuedEvents;
        }

        public int Count
        {
            get { lock (_queueLock) return _pendingActions.Count; }
        }

        public bool IsProcessing
        {
            get { lock (_queueLock) return _isProcessing; }
        }

        public void Enqueue(Func<Task> action, string actionName)
        {
            if (action == null)
            {
                Logger.Warn($"Attempted to enqueue a null action for '{actionName}'. Ignoring.");
                return;
            }

            lock (_queueLock)
            {
                if (_pendingActions.Count >= _maxQueuedEvents)
                {
                    Logger.Warn($"Tracking queue full ({_maxQueuedEvents} events). Dropping oldest event to queue: {actionName}");
                    _pendingActions.Dequeue();
                }

                _pendingActions.Enqueue(action);
                Logger.Debug($"Queued tracking event: {actionName} (queue size: {_pendingActions.Count})");
            }

            TryStartProcessing();
        }

        /// <summary>
        /// Starts queue processing if the gate condition is met and there are pending actions.
        /// Safe to call multiple times; only one processing loop runs at a time.
        /// </summary>
        public void TryStartProcessing()
        {
            bool shouldStart = false;

            lock (_queueLock)
            {
                if (!_isProcessing && _pendingActions.Count > 0 && _canProcess())
                {
                    _isProcessing = true;
                    shouldStart = true;
                }
            }

            if (shouldStart)
            {
                // Fire-and-forget sequential processing loop that drains the queue
                _ = ProcessQueueAsync();
            }
        }

        /// <summary>
        /// Processes queued actions sequentially until the queue is empty.
        /// If new items are enqueued while processing, they will be picked up
        /// by this same loop before exiting.
        /// </summary>
        private async Task ProcessQueueAsync()
        {
            Logger.Debug("Starting sequential queue processing");

            try
            {
                while (true)
                {
                    Func<Task> action = null;

                    lock (_queueLock)
                    {
                        if (_pendingActions.Count == 0)
                        {
                            Logger.Debug("Queue processing complete");
                            return;
                        }

                        action = _pendingActions.Dequeue();
                    }

                    if (action != null)
                    {
                        try
                        {
                            await action();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Error processing queued tracking action");
                        }

                        // Small delay between queued actions
                        await Task.Delay(10);
                    }
                }
            }
            finally
            {
                lock (_queueLock)
                {
                    _isProcessing = false;
                }

                // Pick up anything enqueued while the flag was still set
                TryStartProcessing();
            }
        }
    }
}
