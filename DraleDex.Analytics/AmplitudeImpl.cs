/*
 * Sends tracking events and user identity to an Amplitude service once the base class releases
 * them from its device-ID queue. Every DoTrack method first rebuilds user properties from the app
 * settings, then hands the brand-transformed or plain event name and a merged property dictionary
 * to the service. Identity lives in fields shared by SetUserId and RefreshUserProperties, and
 * every event carries a fixed extensionType of windows-app-active.
 */
using JetBrains.Annotations;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Models;
using DraleDex.EventAggregator;
using DraleDex.Analytics.Amplitude;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraleDex.Analytics
{
    /// <summary>
    /// Amplitude Analytics implementation for the Windows host app. Wraps the Amplitude service.
    /// </summary>
    [UsedImplicitly]
    public class AmplitudeImpl : AnalyticsBase
    {
        private readonly AmplitudeService _amplitudeService;
        private string _userId;
        private string _deviceId;
        private bool _authenticated;
        private bool _premium;
        private readonly string _versionNumber;
        private readonly IBrandSpecificMethods _brandSpecificMethods;

        public AmplitudeImpl(
            IAppSettings appSettings, 
            AmplitudeService amplitudeService,
            IBrandSpecificMethods brandSpecificMethods,
            IEventAggregator eventAggregator) 
            : base(appSettings, eventAggregator)
        {
            _amplitudeService = amplitudeService;
            _brandSpecificMethods = brandSpecificMethods;
            _versionNumber = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0.0.0";
            
            SetUserId();
        }

        /// <summary>
        /// With no settings, the user ID is null, the device ID is empty and both flags are false;
        /// a logged-out user gets a null ID and is never premium, since premium is read only from
        /// the logged-in user. It sends these with no extra properties and country "N/A".
        /// </summary>
        private void SetUserId()
        {
            _userId = _appSettings == null || _appSettings.IsUserLoggedIn() == false ? null : _appSettings.GetLoginUser().UserId;
            _deviceId = _appSettings == null ? string.Empty : _appSettings.GetDeviceId();
            _authenticated = _appSettings != null && _appSettings.IsUserLoggedIn();
            _premium = _appSettings != null && (_appSettings.IsUserLoggedIn() && _appSettings.GetLoginUser().IsPremium);

            _amplitudeService.SetUserProperties(
                userId: _userId,
                deviceId: _deviceId,
                userIsAuthenticated: _authenticated,
                userIsPremium: _premium,
                additionalUserProperties: null,
                country: "N/A"
            );
        }

        public override void RefreshUserProperties()
        {
            // Sends the baseline identity first; when settings exist, the second SetUserProperties
            // call below sends the same identity again with the full property set and the real
            // country.
            SetUserId();

            if (_appSettings != null)
            {
                var additionalUserProperties = new Dictionary<string, object>
                {
                    { "is_picky_mode_on", _appSettings.GetPickyMode() },
                    { "mother_tongue", _appSettings.GetMotherTongue() == null ? "NA" : _appSettings.GetMotherTongue().LanguageId },
                    { "preferred_langs", _appSettings.GetAllPreferredLanguages() != null 
                        ? _appSettings.GetAllPreferredLanguages().Where(item => item != null && item.LanguageId != null).Select(item => item.LanguageId).ToList() 
                        : (object)"NA" },
                    { "allowed_apps", _appSettings.GetEnabledApps().Select(item => item.Name).ToList() },
                    { "is_shortcut_enabled", _appSettings.GetEditorShortcutEnabled() },
                    { "open_on_system_start", _appSettings.GetOpenOnSystemStart() },
                    { "installation_target", "Installer" },
                    { "widget_enabled", _appSettings.GetWidgetEnabled() },
                    { "word_extension_deeplink_triggered", _appSettings.GetWordExtensionDeeplinkTriggered() },
                    { "version_windows_app", _versionNumber },
                    { "testing_group", _appSettings.GetTestingGroup() }
                };

                var country = _appSettings.GetUserCountry() ?? "N/A";

                _amplitudeService.SetUserProperties(
                    userId: _userId,
                    deviceId: _deviceId,
                    userIsAuthenticated: _authenticated,
                    userIsPremium: _premium,
                    additionalUserProperties: additionalUserProperties,
                    country: country
                );
            }
        }

        /// <summary>
        /// context and type are always present even when null, active_app is lower-cased, and value
        /// is added only when non-empty. Caller properties, which from the base TrackEvent always
        /// include a timestamp, are merged without replacing these keys.
        /// </summary>
        protected override void DoTrackEvent(string eventName, string context, string type, string app, string value, Dictionary<string, object> additionalProperties)
        {
            // Base properties
            var eventProperties = new Dictionary<string, object>
            {
                { "context", context },
                { "type", type },
                { "extensionType", "windows-app-active" }
            };

            // Add active_app if provided
            if (!string.IsNullOrEmpty(app))
            {
                eventProperties.Add("active_app", app?.ToLower() ?? "");
            }

            // Add value only if provided
            if (!string.IsNullOrEmpty(value))
            {
                eventProperties.Add("value", value);
            }

            if (additionalProperties != null)
            {
                // Merge dictionaries - eventProperties take precedence on collision
                eventProperties = eventProperties
                    .Concat(additionalProperties)
                    .GroupBy(kvp => kvp.Key)
                    .ToDictionary(group => group.Key, group => group.First().Value);
            }

            // Refreshing before every event makes the identity sent alongside it reflect the
            // current login and settings.
            RefreshUserProperties();
            _amplitudeService.Track(_brandSpecificMethods.TransformTrackingEvent(eventName, type), eventProperties);
            Logger.Trace($"[{type}] {eventName} in {context} (App:{app?.ToLower() ?? ""} / Value:{value})");
        }

        /// <summary>
        /// Same flow as DoTrackEvent but keyed on action and actionSource; the app name is added as
        /// given, without lower-casing, and there is no value field.
        /// </summary>
        protected override void DoTrackAction(string eventName, string action, string actionSource, string type, string app, Dictionary<string, object> customEventProperties)
        {
            // Base properties
            var eventProperties = new Dictionary<string, object>
            {
                { "action", action },
                { "actionSource", actionSource },
                { "extensionType", "windows-app-active" }
            };

            // Add active_app if provided
            if (!string.IsNullOrEmpty(app))
            {
                eventProperties.Add("active_app", app);
            }
            
            if (customEventProperties != null)
            {
                // Merge dictionaries - eventProperties take precedence on collision
                eventProperties = eventProperties
                    .Concat(customEventProperties)
                    .GroupBy(kvp => kvp.Key)
                    .ToDictionary(group => group.Key, group => group.First().Value);
            }

            RefreshUserProperties();
            _amplitudeService.Track(_brandSpecificMethods.TransformTrackingEvent(eventName, type), eventProperties);
            // The transformed name is computed again here so the log shows the name actually sent,
            // not the caller's original.
            Logger.Trace($"(event={_brandSpecificMethods.TransformTrackingEvent(eventName, type)}) - (action={action}) - (action source={actionSource})");
        }

        /// <summary>
        /// Only extensionType is added by default, and the event name is sent unchanged, without
        /// the brand-specific transformation used by the other two methods.
        /// </summary>
        protected override void DoTrackCustom(string eventName, Dictionary<string, object> customEventProperties)
        {
            // Base properties
            var eventProperties = new Dictionary<string, object>
            {
                { "extensionType", "windows-app-active" }
            };

            if (customEventProperties != null)
            {
                // Merge dictionaries - base properties take precedence on collision
                eventProperties = eventProperties.Concat(customEventProperties)
                    .GroupBy(kvp => kvp.Key)
                    .ToDictionary(group => group.Key, group => group.First().Value);
            }

            RefreshUserProperties();
            _amplitudeService.Track(eventName, eventProperties);
            Logger.Trace($"Custom event tracked: {eventName}");
        }
    }
}
