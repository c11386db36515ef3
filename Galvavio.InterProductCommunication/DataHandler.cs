/*
 * Takes a device ID, a custom token and UTM data received from another product and handles each
 * one on its own. HandleReceivedData calls three private handlers in order and packs their
 * booleans into a ReceivedDataResult. UTM data and the device ID are persisted through the
 * injected app settings, while the device ID and token also produce events on the event
 * aggregator. A device ID that is already stored blocks every later one.
 */
using NLog;
using DraleDex.AppSettings;
using DraleDex.Common.Models.InterProductCommunication.UtmTracking;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using Newtonsoft.Json;

namespace Galvavio.InterProductCommunication;

public sealed class DataHandler(IAppSettings appSettings, IEventAggregator eventAggregator) : IDataHandler
{
        /// <summary>
        /// Compared with string.Equals, which is ordinal and case-sensitive, so "Sign-Out" would
        /// still be forwarded.
        /// </summary>
        private const string SignOutToken = "sign-out";
        private readonly IAppSettings _appSettings = appSettings;
        private readonly IEventAggregator _eventAggregator = eventAggregator;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Processes each received parameter independently:
        /// - UTM data is stored if valid; otherwise flagged as "received but invalid"
        /// - Device ID is stored only on first receipt; ignored thereafter
        /// - Token is forwarded only if it is not empty or the sign-out command
        /// </summary>
        public ReceivedDataResult HandleReceivedData(string deviceId, string customToken, UtmData utm)
        {
            var utmReceivedButInvalid = HandleUtm(utm);

            var deviceIdStored = HandleDeviceId(deviceId);

            var tokenForwarded = HandleToken(customToken);

            return new ReceivedDataResult
            {
                DeviceIdStored = deviceIdStored,
                UtmReceivedButInvalid = utmReceivedButInvalid,
                TokenForwarded = tokenForwarded,
            };
        }

        /// <summary>
        /// The return value means "received but invalid", so both a null utm and a stored one give
        /// false; only a non-null utm with no usable field gives true.
        /// </summary>
        private bool HandleUtm(UtmData? utm)
        {
            if (utm is null)
            {
                return false;
            }

            // One non-empty field is enough: Source "x" with empty Campaign and Content is still
            // stored as JSON.
            if (!string.IsNullOrEmpty(utm.Source) ||
                !string.IsNullOrEmpty(utm.Campaign) ||
                !string.IsNullOrEmpty(utm.Content))
            {
                Logger.Debug($"Storing received UTM data");
                _appSettings.SetReceivedUtm(JsonConvert.SerializeObject(utm));
                return false;
            }

            Logger.Debug($"Not storing UTM data, because no required field is present. [{utm}]");
            return true;
        }

        private bool HandleDeviceId(string? deviceId)
        {
            // Whitespace-only IDs are rejected, and the event below fires only when an ID is newly
            // stored.
            if (string.IsNullOrWhiteSpace(deviceId) || _appSettings.HasDeviceId())
            {
                return false;
            }

            Logger.Info($"Received and storing a new Device ID");
            _appSettings.SetDeviceId(deviceId);
            _eventAggregator.Publish(new DeviceIdPresentEvent(true));
            return true;
        }

        private bool HandleToken(string? customToken)
        {
            if (string.IsNullOrWhiteSpace(customToken) || customToken.Equals(SignOutToken))
            {
                return false;
            }

            // Only the token length is logged, never its value.
            Logger.Debug($"Forwarding login credentials (token length: {customToken.Length})");
            _eventAggregator.Publish(new LoginCredentialsReceivedEvent { CustomToken = customToken });
            return true;
        }
}
