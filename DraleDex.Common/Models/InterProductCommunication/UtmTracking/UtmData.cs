/*
 * Carries campaign tracking values that pass to and from JSON through a custom converter. The
 * converter always writes the short property names and reads either those or the utm_-prefixed
 * names, so data saved in either shape loads into the same object. Null properties are left out of
 * both the JSON and the ToString text. A fresh instance starts with the installed UI language and
 * the term "direct", and reading keeps those defaults when the JSON lacks the field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraleDex.Common.Models.InterProductCommunication.UtmTracking;

/// <summary>
/// The UTM data
/// </summary>
[JsonConverter(typeof(UtmDataConverter))]
public class UtmData
{
    /// <summary>
    /// Defaults to the two-letter code of the operating system's installed UI language, for example
    /// "de", not the language chosen inside the app.
    /// </summary>
    [JsonProperty("hl", NullValueHandling = NullValueHandling.Ignore)]
    public string? Hl { get; set; } = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;

    [JsonProperty("source", NullValueHandling = NullValueHandling.Ignore)]
    public string? Source { get; set; }

    [JsonProperty("medium", NullValueHandling = NullValueHandling.Ignore)]
    public string? Medium { get; set; }

    [JsonProperty("campaign", NullValueHandling = NullValueHandling.Ignore)]
    public string? Campaign { get; set; }

    [JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]
    public string? Content { get; set; }

    /// <summary>
    /// Defaults to "direct", and reading JSON keeps this value when no term is present.
    /// </summary>
    [JsonProperty("term", NullValueHandling = NullValueHandling.Ignore)]
    public string? Term { get; set; } = "direct";

    /// <summary>
    /// Lists only non-null fields in a fixed order, for example UtmData { Hl="en", Term="direct" }
    /// for a fresh instance.
    /// </summary>
    public override string ToString()
    {
        var parts = new List<string>();

        if (Hl != null)
        {
            parts.Add($"Hl=\"{Hl}\"");
        }

        if (Source != null)
        {
            parts.Add($"Source=\"{Source}\"");
        }

        if (Medium != null)
        {
            parts.Add($"Medium=\"{Medium}\"");
        }

        if (Campaign != null)
        {
            parts.Add($"Campaign=\"{Campaign}\"");
        }

        if (Content != null)
        {
            parts.Add($"Content=\"{Content}\"");
        }

        if (Term != null)
        {
            parts.Add($"Term=\"{Term}\"");
        }

        return $"UtmData {{ {string.Join(", ", parts)} }}";
    }
}

/// <summary>
/// Custom converter for <see cref="UtmData"/> that can handle both the old format
/// (utm_hl, utm_source, utm_medium, utm_term) and the new format (hl, source, medium, term)
/// </summary>
public class UtmDataConverter : JsonConverter<UtmData>
{
    public override UtmData? ReadJson(JsonReader reader, Type objectType, UtmData? existingValue,
        bool hasExistingValue, JsonSerializer serializer)
    {
        // A JSON null yields a null UtmData, not an instance with defaults.
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        // Loading the whole object consumes it from the reader, so both name forms can then be
        // looked up in any order.
        var jsonObject = Newtonsoft.Json.Linq.JObject.Load(reader);
        var result = new UtmData();

        // Try to read from new format first, then old format
        result.Hl = GetStringValue(jsonObject, "hl", "utm_hl") ?? result.Hl;
        // Hl, Source, Medium and Term keep the constructor defaults when absent. Source and Medium
        // have no default, so they stay null.
        result.Source = GetStringValue(jsonObject, "source", "utm_source") ?? result.Source;
        result.Medium = GetStringValue(jsonObject, "medium", "utm_medium") ?? result.Medium;
        result.Term = GetStringValue(jsonObject, "term", "utm_term") ?? result.Term;
        // Campaign and Content have no fallback, and assigning null here matches their initial
        // value.
        result.Campaign = GetStringValue(jsonObject, "campaign", "utm_campaign");
        result.Content = GetStringValue(jsonObject, "content", "utm_content");

        return result;
    }

    /// <summary>
    /// Writes names in the same order as ToString and omits null fields instead of writing JSON
    /// nulls. As a result, a null Hl or Term does not survive a round trip, because reading the
    /// output back fills in the defaults.
    /// </summary>
    public override void WriteJson(JsonWriter writer, UtmData? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        writer.WriteStartObject();

        if (value.Hl != null)
        {
            writer.WritePropertyName("hl");
            writer.WriteValue(value.Hl);
        }

        if (value.Source != null)
        {
            writer.WritePropertyName("source");
            writer.WriteValue(value.Source);
        }

        if (value.Medium != null)
        {
            writer.WritePropertyName("medium");
            writer.WriteValue(value.Medium);
        }

        if (value.Campaign != null)
        {
            writer.WritePropertyName("campaign");
            writer.WriteValue(value.Campaign);
        }

        if (value.Content != null)
        {
            writer.WritePropertyName("content");
            writer.WriteValue(value.Content);
        }

        if (value.Term != null)
        {
            writer.WritePropertyName("term");
            writer.WriteValue(value.Term);
        }

        writer.WriteEndObject();
    }

    private static string? GetStringValue(Newtonsoft.Json.Linq.JObject jObject, string primaryName, string alternateName)
    {
        // The short name wins when both names are present, for example {"term":"a","utm_term":"b"}
        // gives "a". The alternate name is tried only when the short name is missing entirely, not
        // when it holds JSON null.
        var token = jObject[primaryName] ?? jObject[alternateName];
        // Non-string values such as numbers, booleans or JSON null give null, so the caller keeps
        // its default. For example, "term": 5 leaves Term as "direct".
        return token?.Type == Newtonsoft.Json.Linq.JTokenType.String ? token.Value<string>() : null;
    }
}
