/*
 * Writes each tracking call to the NLog trace log with a [DEBUG Analytics] prefix instead of
 * sending it anywhere. It inherits the base class's queue, so its log lines also wait until a
 * device ID exists and appear in call order.
 */
using JetBrains.Annotations;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.Models;
using DraleDex.EventAggregator;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraleDex.Analytics
{
    /// <summary>
    /// Debug implementation of IAnalytics that logs all tracking events to NLog instead of sending to a backend.
    /// </summary>
    [UsedImplicitly]
    public class DebuggerImpl : AnalyticsBase
    {
        public DebuggerImpl(IAppSettings appSettings, IEventAggregator eventAggregator) 
            : base(appSettings, eventAggregator)
        {
        }

        /// <summary>
        /// Has no user state to push; it only logs that a refresh was requested, which also happens
        /// on DeviceIdPresentEvent.
        /// </summary>
        public override void RefreshUserProperties()
        {
            Logger.Trace($"[DEBUG Analytics] - Refresh User Properties");
        }

        protected override void DoTrackEvent(string eventName, string context, string type, string app, string value, Dictionary<string, object> additionalProperties)
        {
            var propertiesInfo = FormatProperties(additionalProperties);
            Logger.Trace($"[DEBUG Analytics]: => [{type}] {eventName} in {context} (App:{app?.ToLower() ?? ""} / Value:{value}){propertiesInfo}");
        }

        protected override void DoTrackAction(string eventName, string action, string actionSource, string type, string app, Dictionary<string, object> customEventProperties)
        {
            var propertiesInfo = FormatProperties(customEventProperties);
            Logger.Trace($"[DEBUG Analytics]: Event={eventName}, Action={action}, ActionSource={actionSource}, Type={type}, App={app?.ToLower() ?? ""}{propertiesInfo}");
        }

        protected override void DoTrackCustom(string eventName, Dictionary<string, object> eventProperties)
        {
            var propertiesInfo = FormatProperties(eventProperties);
            Logger.Trace($"[DEBUG Analytics]: Custom Event: {eventName}{propertiesInfo}");
        }

        /// <summary>
        /// Returns an empty string for null or empty input; otherwise joins key=value pairs with
        /// commas, so {a:1, timestamp:t} becomes " | Properties: [a=1, timestamp=t]". Calls through
        /// the base Track methods always include a timestamp, so their output always has this
        /// suffix.
        /// </summary>
        private static string FormatProperties(Dictionary<string, object> properties)
        {
            if (properties == null || properties.Count == 0)
            {
                return "";
            }

            var formattedProperties = string.Join(", ", properties.Select(kvp => $"{kvp.Key}={kvp.Value}"));
            return $" | Properties: [{formattedProperties}]";
        }
    }
}
