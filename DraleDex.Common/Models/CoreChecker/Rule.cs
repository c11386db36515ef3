/*
 * JSON-mapped rule behind an error: id, description, issue type, category, premium flag,
 * confidence, model id, and character and phrase diffs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DraleDex.Common.Models.CoreChecker;

public struct Rule
{
    [JsonProperty("id")]
    public string Id;

    [JsonProperty("description")]
    public string Description;

    [JsonProperty("issueType")]
    public string IssueType;

    [JsonProperty("category")]
    public Category Category;

    [JsonProperty("isPremium")]
    public bool IsPremium;

    [JsonProperty("confidence")]
    public float Confidence;

    [JsonProperty("modelId")]
    public string ModelId;

    /// <summary>
    /// TextDiffs and PhraseDiff have no initializer in this struct, so they stay null when the JSON
    /// omits them.
    /// </summary>
    [JsonProperty("textDiffs")]
    public List<TextDiff> TextDiffs;

    [JsonProperty("phraseDiff")]
    public List<PhraseDiff> PhraseDiff;

    /// <summary>
    /// Category is formatted through Category.ToString, which gives only its name.
    /// </summary>
    public override readonly string ToString()
    {
        return $"Rule [{Id}] - {Description} | IssueType: {IssueType} | Category: {Category} | Premium: {IsPremium} | Confidence: {Confidence} | ModelId: {ModelId}%";
    }
}
