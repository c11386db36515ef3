/*
 * Pairs a piece of phrase text with the sentence range it came from; the constructor replaces both
 * defaults.
 */
using DraleDex.Common.Models.CoreChecker;

namespace DraleDex.Common.Models.Controller;

public class MainPhrase
{
    public SentenceRange Range { get; set; } = new();
    public string Phrase { get; set; } = string.Empty;

    public MainPhrase(SentenceRange range, string phrase)
    {
        Range = range;
        Phrase = phrase;
    }
}
