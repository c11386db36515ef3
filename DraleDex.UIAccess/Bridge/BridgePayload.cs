/*
 * Turns the bridge element's name into a validated tracking payload and renders it for logs
 * without sensitive values. TryParse decodes the text to JSON, deserializes it with
 * Newtonsoft.Json and rejects objects without a positive version. It then folds the flat utm_*
 * fields into Utm through NormalizeUtm and requires at least one usable field. The Has* UTM checks
 * look only at the merged Utm object, so they reflect flat fields only after NormalizeUtm has run.
 */
using DraleDex.Common.Models.InterProductCommunication.UtmTracking;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace DraleDex.UIAccess.Bridge
{
    /// <summary>
    /// Tracking payload published by the web frontend into the accessible name of the hidden
    /// bridge element. It carries a device id (or tracking id as fallback), the login token state
    /// and UTM attribution, either as a serialized `utm` object or as flat `utm_*` fields.
    /// `custom_token` is preferred; legacy `token` is accepted as a fallback.
    /// </summary>
    public sealed class BridgePayload
    {
        /// <summary>
        /// Whatever a fresh UtmData holds in Term is treated as "no term", so HasUtmTerm ignores
        /// that default value.
        /// </summary>
        private static readonly string DefaultUtmTerm = new UtmData().Term;

        /// <summary>
        /// Unknown members are skipped and nulls leave properties at their defaults, so extra
        /// fields from the frontend do not fail the parse.
        /// </summary>
        private static readonly JsonSerializerSettings DeserializerSettings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore
        };

        [JsonProperty("v")]
        public int Version { get; set; }

        [JsonProperty("ts")]
        public long Timestamp { get; set; }

        [JsonProperty("device_id")]
        public string DeviceIdRaw { get; set; }

        [JsonProperty("tracking_id")]
        public string TrackingId { get; set; }

        /// <summary>
        /// Whitespace-only values count as missing: device_id "  " with tracking_id "abc" gives
        /// "abc", and if both are blank the result is null.
        /// </summary>
        [JsonIgnore]
        public string DeviceId => string.IsNullOrWhiteSpace(DeviceIdRaw)
            ? (string.IsNullOrWhiteSpace(TrackingId) ? null : TrackingId)
            : DeviceIdRaw;

        [JsonProperty("utm")]
        public UtmData Utm { get; set; }

        [JsonProperty("utm_hl")]
        public string UtmHl { get; set; }

        [JsonProperty("utm_source")]
        public string UtmSource { get; set; }

        [JsonProperty("utm_medium")]
        public string UtmMedium { get; set; }

        [JsonProperty("utm_campaign")]
        public string UtmCampaign { get; set; }

        [JsonProperty("utm_content")]
        public string UtmContent { get; set; }

        [JsonProperty("utm_term")]
        public string UtmTerm { get; set; }

        [JsonProperty("custom_token")]
        public string CustomToken { get; set; }

        [JsonProperty("token")]
        public string LegacyToken { get; set; }

        /// <summary>
        /// Same rule as DeviceId: custom_token "" with token "x" gives "x", and if both are blank
        /// the result is null.
        /// </summary>
        [JsonIgnore]
        public string Token => string.IsNullOrWhiteSpace(CustomToken)
            ? (string.IsNullOrWhiteSpace(LegacyToken) ? null : LegacyToken)
            : CustomToken;

        [JsonIgnore]
        public bool HasToken => !string.IsNullOrWhiteSpace(Token);

        [JsonIgnore]
        public bool HasDeviceId => !string.IsNullOrWhiteSpace(DeviceId);

        /// <summary>
        /// These read Utm only; before NormalizeUtm runs, a payload with just utm_source set
        /// reports false.
        /// </summary>
        [JsonIgnore]
        public bool HasUtmSource => !string.IsNullOrWhiteSpace(Utm?.Source);

        [JsonIgnore]
        public bool HasUtmMedium => !string.IsNullOrWhiteSpace(Utm?.Medium);

        [JsonIgnore]
        public bool HasUtmCampaign => !string.IsNullOrWhiteSpace(Utm?.Campaign);

        [JsonIgnore]
        public bool HasUtmContent => !string.IsNullOrWhiteSpace(Utm?.Content);

        /// <summary>
        /// The term counts only if it is non-blank and differs ordinally from the UtmData default.
        /// </summary>
        [JsonIgnore]
        public bool HasUtmTerm => !string.IsNullOrWhiteSpace(Utm?.Term) &&
                                  !string.Equals(Utm.Term, DefaultUtmTerm, StringComparison.Ordinal);

        /// <summary>
        /// Strict parse: the raw value is either base64-of-JSON or plain JSON. Requires a positive
        /// schema version and at least a device/tracking id, one UTM or a token; all else yields false.
        /// </summary>
        public static bool TryParse(string rawName, out BridgePayload payload)
        {
            payload = null;
            if (string.IsNullOrWhiteSpace(rawName))
            {
                return false;
            }

            // Gives null for text that is neither base64 of a JSON object nor a JSON object
            // itself, e.g. a JSON array.
            var json = DecodeToJson(rawName);
            if (json == null)
            {
                return false;
            }

            BridgePayload candidate;
            try
            {
                candidate = JsonConvert.DeserializeObject<BridgePayload>(json, DeserializerSettings);
            }
            catch (Exception)
            {
                // Malformed JSON or type mismatches, such as a non-numeric string in v, are
                // treated as a failed parse instead of propagating.
                return false;
            }

            if (candidate == null)
            {
                return false;
            }

            // an unversioned object is rejected.
            if (candidate.Version <= 0)
            {
                return false;
            }

            // Must run before the UTM checks below, because those checks read only Utm.
            candidate.NormalizeUtm();

            var hasValidUtm = candidate.HasUtmSource || candidate.HasUtmMedium || candidate.HasUtmCampaign ||
                              candidate.HasUtmContent || candidate.HasUtmTerm;
            // Example: {"v":1,"utm_medium":"x"} passes through the merged Utm.Medium, while
            // {"v":1} alone fails.
            if (!candidate.HasDeviceId && !hasValidUtm && !candidate.HasToken)
            {
                return false;
            }

            payload = candidate;
            return true;
        }

        private void NormalizeUtm()
        {
            // With no UTM data at all, Utm stays null, and DescribeUtm later reports "none".
            if (Utm == null && UtmHl == null && UtmSource == null && UtmMedium == null &&
                UtmCampaign == null && UtmContent == null && UtmTerm == null)
            {
                return;
            }

            // The nested utm object wins: flat fields fill only its null members, so utm.source
            // "a" with utm_source "b" keeps "a".
            var normalized = Utm ?? new UtmData();
            normalized.Hl ??= UtmHl;
            normalized.Source ??= UtmSource;
            normalized.Medium ??= UtmMedium;
            normalized.Campaign ??= UtmCampaign;
            normalized.Content ??= UtmContent;
            normalized.Term ??= UtmTerm;
            Utm = normalized;
        }

        /// <summary>PII-free rendering for logs: reports presence of the token, never its value.</summary>
        public string ToRedactedString()
        {
            return $"v={Version}, ts={Timestamp}, device_id={(HasDeviceId ? "present(redacted)" : "none")}, " +
                   $"utm={DescribeUtm()}, token={(HasToken ? "present(redacted)" : "none")}";
        }

        /// <summary>
        /// Lists field names, never values; a Utm whose fields are all blank gives "[]", which is
        /// distinct from "none" for a null Utm.
        /// </summary>
        private string DescribeUtm()
        {
            if (Utm == null)
            {
                return "none";
            }

            var parts = new List<string>();
            if (HasUtmSource) parts.Add("source");
            if (HasUtmMedium) parts.Add("medium");
            if (HasUtmCampaign) parts.Add("campaign");
            if (HasUtmContent) parts.Add("content");
            if (HasUtmTerm) parts.Add("term");
            return parts.Count == 0 ? "[]" : "[" + string.Join(",", parts) + "]";
        }

        /// <summary>
        /// Accepts the carrier when it decodes to a JSON object. The base64 decode is tried first;
        /// otherwise the raw value is accepted when it is already a JSON object.
        /// </summary>
        private static string DecodeToJson(string raw)
        {
            var trimmed = raw.Trim();

            // A base64 decode that succeeds but does not start with '{' falls through to the
            // plain-JSON check.
            if (TryBase64Decode(trimmed, out var decoded) && LooksLikeJson(decoded))
            {
                return decoded;
            }

            if (LooksLikeJson(trimmed))
            {
                return trimmed;
            }

            return null;
        }

        private static bool TryBase64Decode(string value, out string decoded)
        {
            decoded = string.Empty;
            // Only lengths that are multiples of four are tried, so plain JSON such as "{}"
            // (length 2) skips decoding, and unpadded base64 is not decoded.
            if (value.Length == 0 || value.Length % 4 != 0)
            {
                return false;
            }

            try
            {
                // With Encoding.UTF8, invalid bytes become replacement characters instead of
                // throwing, so such text fails LooksLikeJson unless it begins with '{'.
                decoded = Encoding.UTF8.GetString(Convert.FromBase64String(value));
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static bool LooksLikeJson(string value)
        {
            // Leading whitespace is skipped and only the first character is checked, so the
            // deserializer remains the real validator.
            ReadOnlySpan<char> span = value.AsSpan().TrimStart();
            return span.Length > 0 && span[0] == '{';
        }
    }
}
