/*
 * Maps a sentence's start, end and length with its detected languages; DetectedLanguage pairs a
 * language code with an integer confidence.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DraleDex.Common.Models.CoreChecker;

public class SentenceRange
{
    [JsonProperty("start")]
    public int Start { get; set; }

    [JsonProperty("end")]
    public int End { get; set; }

    [JsonProperty("length")]
    public int Length { get; set; }

    /// <summary>
    /// There is no initializer, so this list is null when the JSON lacks the key.
    /// </summary>
    [JsonProperty("detectedLanguages")]
    public List<DetectedLanguage> DetectedLanguages { get;set; }
}

public class DetectedLanguage
{
    [JsonProperty("language")]
    public string? LanguageCode { get; set; }

    [JsonProperty("confidence")]
    public int Confidence { get; set; }
}
