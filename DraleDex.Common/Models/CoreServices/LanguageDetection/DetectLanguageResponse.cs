/*
 * Maps the language detection reply: an envelope with message, trace id, code, status and flags
 * around data holding the detected language, its score, an inner status and the languages
 * preferred by country.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DraleDex.Common.Models.CoreServices.LanguageDetection;

public class DetectLanguageResponse
{
    [JsonProperty("message")]
    public string? Message { get; set; }

    [JsonProperty("traceID")]
    public string? TraceID { get; set; }

    [JsonProperty("code")]
    public string? Code { get; set; }

    [JsonProperty("data")]
    public DetectLanguageData? Data { get; set; }

    [JsonProperty("status")]
    public int Status { get; set; }

    [JsonProperty("flags")]
    public Flags? Flags { get; set; }
}

public class DetectLanguageData
{
    [JsonProperty("language")]
    public string? Language { get; set; }

    [JsonProperty("score")]
    public float Score { get; set; }

    /// <summary>
    /// Read separately from the envelope's Status, so the two can differ.
    /// </summary>
    [JsonProperty("status")]
    public int Status { get; set; }

    [JsonProperty("languagePreferenceByCountry")]
    public List<string>? LanguagePreferenceByCountry { get; set; }
}

public class Flags
{
    /// <summary>
    /// Parsed as a DateTime, so a value Newtonsoft cannot read as a date makes deserialization
    /// throw.
    /// </summary>
    [JsonProperty("sessExT")]
    public DateTime SessExT { get; set; }
}
