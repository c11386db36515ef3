/*
 * Two result shapes for paraphrasing. ParaphraseResult holds the final outcome with the text,
 * alternatives and ids, and ParaphrasingApiResponse wraps one paraphrased sentence from the
 * service. Both must be given a status, derive success from it, and offer a Failed factory that
 * sets only the status and message, leaving the other fields at their empty defaults.
 */
using System;
using System.Collections.Generic;

namespace DraleDex.Common.Models.CoreServices.Paraphrasing;

/// <summary>
/// Represents the outcome of a paraphrasing attempt.
/// </summary>
public sealed class ParaphraseResult
{
    public required Constants.ApiResults Status { get; init; }
    public string Message { get; init; } = string.Empty;

    public string OriginalText { get; init; } = string.Empty;
    public string ParaphrasedText { get; init; } = string.Empty;

    public IReadOnlyList<string> Alternatives { get; init; } =  Array.Empty<string>();

    public string ModelId { get; init; } = string.Empty;
    public string SubmissionId { get; init; } = string.Empty;

    public string SourceLanguage { get; init; } = string.Empty;

    /// <summary>
    /// True for a Success status even when ParaphrasedText is empty.
    /// </summary>
    public bool IsSuccess => Status == Constants.ApiResults.Success;

    public static ParaphraseResult Failed(Constants.ApiResults status, string message)
    {
        return new ParaphraseResult
        {
            Status = status,
            Message = message
        };
    }
}

public sealed record ParaphrasingApiResponse
{
    public required Constants.ApiResults Status { get; init; }
    public string Message { get; init; } = string.Empty;
    public ParaphrasedSentence? Sentence { get; init; }
    /// <summary>
    /// Also needs a sentence, so a Success status built without one still reports failure.
    /// </summary>
    public bool IsSuccess => Status == Constants.ApiResults.Success && Sentence is not null;
    public static ParaphrasingApiResponse Failed(Constants.ApiResults status, string message)
    {
        return new ParaphrasingApiResponse
        {
            Status = status,
            Message = message
        };
    }

    /// <summary>
    /// Pairs Success with the given sentence, so IsSuccess is true unless the sentence passed in is
    /// null.
    /// </summary>
    public static ParaphrasingApiResponse Succeeded(ParaphrasedSentence sentence)
    {
        return new ParaphrasingApiResponse
        {
            Status = Constants.ApiResults.Success,
            Message = "Success",
            Sentence = sentence
        };
    }
}
