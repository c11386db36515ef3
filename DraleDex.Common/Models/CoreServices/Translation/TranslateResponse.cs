/*
 * Maps the translation service's JSON reply. An envelope with message, trace id, code, status and
 * flags wraps the data. The data lists each source sentence with its translation, plus the model,
 * the source and target languages and a timed-out flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DraleDex.Common.Models.CoreServices.Translation;

/// <summary>
/// Represents a translation response model.
/// </summary>
public class TranslateResponse
{
    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("traceID")]
    public string TraceId { get; set; }

    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("data")]
    public TranslateData Data { get; set; }

    [JsonProperty("status")]
    public int Status { get; set; }

    [JsonProperty("flags")]
    public TranslateFlags Flags { get; set; }
}

/// <summary>
/// Represents the data model for translation.
/// </summary>
public class TranslateData
{
    /// <summary>
    /// Stays null when the reply has no translatedSentences field, since no default list is set.
    /// </summary>
    [JsonProperty("translatedSentences")] 
    public List<TranslatedSentence> TranslatedSentences { get; set; }

    [JsonProperty("modelID")]
    public string ModelId { get; set; }

    [JsonProperty("sourceLang")]
    public string SourceLang { get; set; }

    [JsonProperty("targetLang")]
    public string TargetLang { get; set; }

    [JsonProperty("timedOut")]
    public bool TimedOut { get; set; }
}

/// <summary>
/// Represents a translated sentence.
/// </summary>
public class TranslatedSentence
{
    [JsonProperty("text")]
    public string Text { get; set; }

    [JsonProperty("translation")]
    public string Translation { get; set; }
}

/// <summary>
/// Represents the model of Flags for translation.
/// </summary>
public class TranslateFlags
{
    /// <summary>
    /// Kept as a raw string here, while the language detection reply reads the same field as a
    /// DateTime.
    /// </summary>
    [JsonProperty("sessExT")]
    public string SessExT { get; set; }
}
