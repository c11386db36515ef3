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
        /// <param name="category">Context</param>
        /// <param name="action">Event Type</param>
        /// <param name="app">Active App</param>
        /// <param name="value">Event Value</param>
        /// <param name="properties">Additional event properties to merge with the default event properties</param>
        /// <param name="lazyProperties">Optional deferred evaluator for additional event properties. Resolved inside the queued tracking callback.</param>
        void TrackEvent(string eventName, string category, string action = "user", string app = "", string value = "", Dictionary<string, object> properties = null, Func<Dictionary<string, object>> lazyProperties = null);

        /// <summary>
        /// Track action in the analytics backend.
        /// </summary>
        /// <param name="category">Event</param>
        /// <param name="action">Action</param>
        /// <param name="source">Action Source</param>
        /// <param name="appState">Event Type</param>
        /// <param name="product">Active App</param>
        /// <param name="data">Additional event properties</param>
        void TrackAction(string category, string action, string source, string appState = "user", string product = "", Dictionary<string, object> data = null);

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
