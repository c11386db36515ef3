using System;
using System.Collections.Generic;

namespace DraleDex.Analytics
{
    /// <summary>
    /// Analytics backend interface that defines the contract to use cross-platform analytics on Windows,
    /// based on AmplitudeImpl class. Tracking methods allow for context, type and app in all methods,
    /// and actionSource and customEventProperties in action and custom event type methods.
    /// </summary>
    public interface IAnalytics
    {
        /// <summary>
        /// Track event in the analytics backend.
        /// </summary>
        /// <param name="eventName">Event</param>
        /// <param name="context">Context</param>
        /// <param name="type">Event Type</param>
        /// <param name="app">Active App</param>
        /// <param name="value">Event Value</param>
        /// <param name="additionalProperties">Additional event properties to merge with the default event properties</param>
        /// <param name="lazyProperties">Optional deferred evaluator for additional event properties. Resolved inside the queued tracking callback.</param>
        void TrackEvent(string eventName, string context, string type, string app = "", string value = "", Dictionary<string, object> additionalProperties = null, Func<Dictionary<string, object>> lazyProperties = null);

        /// <summary>
        /// Track action in the analytics backend.
        /// </summary>
        /// <param name="eventName">Event</param>
        /// <param name="action">Action</param>
        /// <param name="actionSource">Action Source</param>
        /// <param name="type">Event Type</param>
        /// <param name="app">Active App</param>
        /// <param name="customEventProperties">Additional event properties</param>
        void TrackAction(string eventName, string action, string actionSource, string type, string app = "", Dictionary<string, object> customEventProperties = null);

        /// <summary>
        /// Track custom event in the analytics backend with custom event properties.
        /// </summary>
        /// <param name="eventName">Event Name</param>
        /// <param name="eventProperties">Additional event properties</param>
        void TrackCustom(string eventName, Dictionary<string, object> eventProperties = null);

        /// <summary>
        /// Refresh user properties including user and device ids.
        /// </summary>
        void RefreshUserProperties();
    }
}
