/*
 * Settable record of a sentence span's start and end indexes, its sentence counts and whether
 * paragraphs are used.
 */
using DraleDex.Common.Models.CoreChecker;

namespace DraleDex.Common.Models.Controller;

public class MainSentenceProperties
{
    public int SentenceStartIndex { get; set; }

    public int SentenceEndIndex { get; set; }

    public int SelectedSentenceCount { get; set; }

    public int TotalSentences { get; set; }

    public bool UseParagraphs { get; set; }
}
