/*
 * Input for a paraphrasing call: text, mode id, source language and dialect. All four are
 * required, so none can be left out of the object initializer.
 */
namespace DraleDex.Common.Models.CoreServices.Paraphrasing;

/// <summary>
/// Represents a request to the DraleDex API, containing the text, mode identifier, and source language of the text.
/// </summary>
public sealed class ParaphraseRequest
{
    public required string Text { get; init; }
    public required int ModeId { get; init; }
    public required string SourceLanguage { get; init; }
    public required string Dialect { get; init; }
}
