/*
 * Implements IAnalytics by turning each public Track call into a queued callback and leaving
 * backend work to the abstract DoTrack methods. Each Track call records the UTC time when called,
 * then enqueues a closure that adds that timestamp to the properties and invokes the subclass. The
 * queue drains only once app settings report a device ID; the DeviceIdPresentEvent subscription
 * refreshes user properties and restarts draining when that happens.
 */
using DraleDex.AppSettings;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace DraleDex.Analytics
{
    /// <summary>
    /// Abstract base class implementing the IAnalytics interface.
    /// Wrap tracking requests from the app.
    /// </summary>
    public abstract class AnalyticsBase: IAnalytics
    {
        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// App settings.
        /// </summary>
        protected readonly IAppSettings _appSettings;

        /// <summary>
        /// Event aggregator for subscribing to events.
        /// </summary>
        protected readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Tracking queue to process events in order after device ID is set.
        /// </summary>
        protected readonly TrackingQueue _trackingQueue;

        /// <summary>
        /// Refresh user properties including user and device ids.
        /// </summary>
        public abstract void RefreshUserProperties();

        /// <summary>
        /// Track event in the analytics backend.
        /// </summary>
        protected abstract void DoTrackEvent(string eventName, string context, string type, string app, string value, Dictionary<string, object> additionalProperties);

        /// <summary>
        /// Track action in the analytics backend.
        /// </summary>
        protected abstract void DoTrackAction(string eventName, string action, string actionSource, string type, string app, Dictionary<string, object> customEventProperties);

        /// <summary>
        /// Track custom event in the analytics backend with custom event properties.
        /// </summary>
        protected abstract void DoTrackCustom(string eventName, Dictionary<string, object> eventProperties);

        protected AnalyticsBase(IAppSettings appSettings, IEventAggregator eventAggregator)
        {
            _appSettings = appSettings;
            _eventAggregator = eventAggregator;
            // The gate is checked on every enqueue and restart attempt, so events accumulate until
            // HasDeviceId turns true; the queue keeps at most 100, dropping the oldest.
            _trackingQueue = new TrackingQueue(() => _appSettings.HasDeviceId());
            _eventAggregator.Subscribe<DeviceIdPresentEvent>(OnDeviceIdPresent);
        }

        /// <summary>
        /// Refreshes user properties before draining so queued events go out with the device ID
        /// that just became available.
        /// </summary>
        private void OnDeviceIdPresent(DeviceIdPresentEvent evt)
        {
            RefreshUserProperties();
            _trackingQueue.TryStartProcessing();
        }

        public void TrackEvent(string eventName, string context, string type, string app = "", string value = "", Dictionary<string, object> additionalProperties = null, Func<Dictionary<string, object>> lazyProperties = null)
        {
            // Captured before queuing, so an event held until the device ID arrives still carries
            // the time it was tracked, not the time it was sent.
            var enqueueTimestamp = GetTimestamp();

            _trackingQueue.Enqueue(() =>
            {
                // Lazy properties are evaluated here on the processing loop, not at the call, so
                // they reflect state at sending time.
                var properties = MergeProperties(additionalProperties, lazyProperties);
                properties ??= new Dictionary<string, object>();
                // Overwrites any caller-supplied timestamp key. When only one source dictionary
                // was given, MergeProperties returns it as-is, so this writes into the caller's
                // own dictionary.
                properties["timestamp"] = enqueueTimestamp;

                DoTrackEvent(eventName, context, type, app, value, properties);
                return Task.CompletedTask;
            }, eventName);
        }

        /// <summary>
        /// Returns null when both are null, the one that exists when only one does, else a new copy
        /// of additionalProperties with lazy values winning on key clashes: {a:1} plus {a:2,b:3}
        /// gives {a:2,b:3}.
        /// </summary>
        private static Dictionary<string, object> MergeProperties(
            Dictionary<string, object> additionalProperties,
            Func<Dictionary<string, object>> lazyProperties)
        {
            var resolvedLazy = lazyProperties?.Invoke();
            if (additionalProperties == null && resolvedLazy == null) return null;
            if (additionalProperties == null) return resolvedLazy;
            if (resolvedLazy == null) return additionalProperties;

            var merged = new Dictionary<string, object>(additionalProperties);
            foreach (var kvp in resolvedLazy)
                merged[kvp.Key] = kvp.Value;
            return merged;
        }

        /// <summary>
        /// ISO 8601 UTC with millisecond precision and a trailing Z, formatted with the invariant
        /// culture so local culture settings cannot alter it.
        /// </summary>
        internal static string GetTimestamp() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);

        public void TrackAction(string eventName, string action, string actionSource, string type, string app = "", Dictionary<string, object> customEventProperties = null)
        {
            var enqueueTimestamp = GetTimestamp();

            _trackingQueue.Enqueue(() =>
            {
                // A null dictionary is replaced inside the closure; a non-null one is the caller's
                // instance and gains the timestamp key, as in TrackCustom below.
                customEventProperties ??= new Dictionary<string, object>();
                customEventProperties["timestamp"] = enqueueTimestamp;

                DoTrackAction(eventName, action, actionSource, type, app, customEventProperties);
                return Task.CompletedTask;
            }, eventName);
        }

        public void TrackCustom(string eventName, Dictionary<string, object> eventProperties = null)
        {
            var enqueueTimestamp = GetTimestamp();

            _trackingQueue.Enqueue(() =>
            {
                eventProperties ??= new Dictionary<string, object>();
                eventProperties["timestamp"] = enqueueTimestamp;

                DoTrackCustom(eventName, eventProperties);
                return Task.CompletedTask;
            }, eventName);
        }
    }
}
