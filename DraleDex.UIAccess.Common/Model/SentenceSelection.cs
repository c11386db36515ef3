/*
 * Immutable phrase span with a derived Length, e.g. Start 4 and End 10 give 6. The constructor
 * accepts any values, so Length is negative when End is less than Start.
 */
namespace DraleDex.UIAccess.Common.Model;

public sealed class SentenceSelection
{
    public SentenceSelection(Int32 start, Int32 end, String phrase)
    {
        Start = start;
        End = end;
        Phrase = phrase;
    }

    public Int32 Start { get; }

    public Int32 End { get; }

    public String Phrase { get; }

    public Int32 Length => End - Start;

    public override String ToString() =>
        $"SentenceSelection - Start: {Start} - End: {End} - Length: {Length} - Phrase: {Phrase}";
}
