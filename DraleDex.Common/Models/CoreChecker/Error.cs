/*
 * Maps one error from the core checker's JSON through Newtonsoft.Json: rule, language, description
 * texts, fixes, type flags and the Start, End and Length span. Reference members initialized with
 * null! stay null whenever their key is missing. MainError equality compares the Id,
 * OriginalPhrase, Start and End taken from this type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DraleDex.Common.Models.CoreChecker;

public class Error 
{
    [JsonProperty("id")]
    public string Id { get; set; } = null!;

    [JsonProperty("isParagraphLevelCheck")]
    public bool IsParagraphLevelCheck { get; set; }

    [JsonProperty("rule")]
    public Rule Rule { get; set; }

    [JsonProperty("language")]
    public Language Language { get; set; } = null!;

    [JsonProperty("description")]
    public string Description { get; set; } = null!;

    [JsonProperty("shortDescription")]
    public string ShortDescription { get; set; } = null!;

    [JsonProperty("originalPhrase")]
    public string OriginalPhrase { get; set; } = null!;

    [JsonProperty("contextPhrase")]
    public string ContextPhrase { get; set; } = null!;

    [JsonProperty("longContextPhrase")]
    public string LongContextPhrase { get; set; } = null!;

    [JsonProperty("fixes")]
    public List<Fix> Fixes { get; set; } = null!;

    [JsonProperty("isCustomError")]
    public bool IsCustomError { get; set; }

    [JsonProperty("isSpellingError")]
    public bool IsSpellingError { get; set; }

    /// <summary>
    /// The isGrammarError key is read into IsStyleError.
    /// </summary>
    [JsonProperty("isGrammarError")]
    public bool IsStyleError { get; set; }

    [JsonProperty("isPunctuationError")]
    public bool IsPunctuationError { get; set; }

    /// <summary>
    /// The isTypographicalError key is read into IsPicky.
    /// </summary>
    [JsonProperty("isTypographicalError")]
    public bool IsPicky { get; set; }

    [JsonProperty("isRecommendation")]
    public bool IsRecommendation { get; set; }

    [JsonProperty("contextForSureMatch")]
    public int ContextForSureMatch { get; set; }

    [JsonProperty("start")]
    public int Start { get; set; }

    [JsonProperty("end")]
    public int End { get; set; }

    [JsonProperty("length")]
    public int Length { get; set; }

    /// <summary>
    /// Rule and its Category are structs, so Rule.Category.Name needs no null guard; Language can
    /// be null, hence Language?.Name.
    /// </summary>
    public override string ToString()
    {
        return $"Error: {OriginalPhrase} - rule: {Rule.Category.Name} - description: {Description} ({Language?.Name})";
    }
}
