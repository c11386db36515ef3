using System.Collections.Generic;

namespace DraleDex.Common.Models.CoreServices.Paraphrasing;

/// <summary>
/// Represents a paraphrased sentence with its alternatives.
/// </summary>
public class ParaphrasedSentence
{
    /// <summary>
    /// The original sentence.
    /// </summary>
    public string OriginalSentence { get; set; }

    /// <summary>
    /// The paraphrased text.
    /// </summary>
    public string ParaphrasedText { get; set; }

    /// <summary>
    /// The alternative paraphrasing options.
    /// </summary>
    public IReadOnlyList<string> Alternatives { get; set; } =  Array.Empty<string>();

    /// <summary>
    /// The model ID used for paraphrasing.
    /// </summary>
    public string ModelId { get; set; }
}
