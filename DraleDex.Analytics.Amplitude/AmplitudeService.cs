/*
 * Sends analytics events to Amplitude as JSON batches holding one event each. SetUserProperties
 * stores identity and profile values in instance fields, and each Track call reads those fields
 * when its queued work runs on a dedicated STA worker thread, not at the moment Track is called.
 * Every event carries a session id fixed at construction, a fresh insert id and merged event
 * properties, and send failures are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DraleDex.Common.BrandSpecific;
using DraleDex.Threading;

namespace DraleDex.Analytics.Amplitude;

/// <summary>
/// Service for Amplitude analytics.
/// </summary>
public class AmplitudeService
{
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Track hands its work to this thread so building and posting events stays off the caller's
    /// thread.
    /// </summary>
    private readonly IWorkerThread _amplitudeThread = WorkerThreadFactory.GetThread("AmplitudeThread", ApartmentState.STA);
    
    private readonly string _apiKey;
    private string _userId;
    private string _deviceId;
    /// <summary>
    /// Nullable so that an unset state can be told apart; Track reports null as false.
    /// </summary>
    private bool? _authenticated;
    private bool? _premium;
    private string _country = "N/A";
    /// <summary>
    /// Captured once, so every event from this instance reports the same session_id.
    /// </summary>
    private readonly long _sessionStartTime;

    /// <summary>
    /// Stores user properties that can be set via <see cref="SetUserProperties"/> and are used for all events.
    /// </summary>
    private Dictionary<string, object> _userProperties;
    private readonly string _versionNumber;
    
    public AmplitudeService(IBrandSpecificConstants brandSpecificConstants, IHttpClientFactory httpClientFactory)
    {
        _apiKey = brandSpecificConstants.AmplitudeApiKey;
        // PostAsync below uses an empty URI, so the endpoint must come from this named client's
        // base address.
        _httpClient = httpClientFactory.CreateClient("Amplitude");
        _sessionStartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        // Falls back when there is no entry assembly or it has no version.
        _versionNumber = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0.0.0";
    }
    
    /// <summary>
    /// Replaces all stored values, so omitting additionalUserProperties clears earlier ones; queued
    /// events that have not run yet may pick up the new values.
    /// </summary>
    public void SetUserProperties(string userId, string deviceId, bool userIsAuthenticated, bool userIsPremium, Dictionary<string, object> additionalUserProperties = null, string country = "N/A")
    {
        _userId = userId;
        _deviceId = deviceId;
        _userProperties = additionalUserProperties;
        _country = country;
        _authenticated = userIsAuthenticated;
        _premium = userIsPremium;
    }
    
    public void Track(string eventName, Dictionary<string, object> eventSpecificProperties = null)
    {
        // Without an API key, tracking is silently disabled.
        if (string.IsNullOrWhiteSpace(_apiKey))
        {
            return;
        }

        // One identifier is enough, since device_id is always sent and user_id is only added for
        // authenticated users.
        if (string.IsNullOrWhiteSpace(_userId) && string.IsNullOrWhiteSpace(_deviceId))
        {
            return;
        }
        
        //Run in a separate thread to avoid blocking the calling thread.
        _amplitudeThread.Run(async () =>
        {
            var amplitudeEvent = new Dictionary<string, object>
            {
                ["device_id"] = _deviceId, // device ID needs to be set!
                ["event_type"] = eventName, // required
                ["time"] = DateTimeOffset.Now.ToUnixTimeMilliseconds(), // in milliseconds!
                ["language"] =  CultureInfo.InstalledUICulture.TwoLetterISOLanguageName,
                ["platform"] = "Windows",
                ["os_name"] = Environment.OSVersion.Version.Build >= 22000 ? "Windows 11" : "Windows 10",
                ["app_version"] = _versionNumber,
                ["insert_id"] = Guid.NewGuid(), // needed to remove duplicates
                ["session_id"] = _sessionStartTime, // session ID needs to be set!
                ["country"] = _country
            };
            // Unauthenticated or blank user ids leave device_id as the only identifier.
            if (_authenticated == true && !string.IsNullOrWhiteSpace(_userId))
            {
                amplitudeEvent.Add("user_id", _userId); // user ID needs to be set!
            }
                
            var eventProperties = new Dictionary<string, object>
            {
                ["os_architecture"] = RuntimeInformation.OSArchitecture.ToString(),
                // This is a custom event property that is used to filter events in Amplitude.
                ["appMode"] = "Desktop App",
                ["platform_type"] = "windows-app",
                ["authenticated"] = _authenticated ?? false,
                ["premium"] = _premium ?? false,
            };
            if (eventSpecificProperties != null)
            {
                foreach (var kvp in eventSpecificProperties)
                {
                    // The indexer lets caller values override the defaults, so passing "premium" =
                    // true replaces the computed flag.
                    eventProperties[kvp.Key] = kvp.Value;
                }
            }
            
            amplitudeEvent.Add("event_properties", eventProperties);

            if (_userProperties != null)
            {
                amplitudeEvent.Add("user_properties", _userProperties);
            }
            
            var data = new Dictionary<string, object>
            {
                ["api_key"] = _apiKey,
                ["events"] = new List<Dictionary<string, object>> { amplitudeEvent }
            };
            var json = JsonSerializer.Serialize(data);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            try
            {
                // Awaiting the continuation instead of the post means a failed request does not
                // throw here, and the response status is never examined.
                await _httpClient.PostAsync(string.Empty, content)
                           .ContinueWith(t =>
                           {
                               var ex = t.Exception?.InnerException;
                           }, TaskContinuationOptions.RunContinuationsAsynchronously);
            }
            catch (Exception)
            {
                // Ignore all exceptions because the error should never affect the application.
            }
        });
    }
}
