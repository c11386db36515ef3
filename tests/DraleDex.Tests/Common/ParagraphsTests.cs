using DraleDex.Common;

namespace DraleDex.Tests.Common;

public class ParagraphsTests
{
    [Fact]
    public void ParagraphsSplitIntoTextEmptyAndListLinesAndStitchBack()
    {
        var paragraphs = CommonMethods.ProcessParagraphs(["First line.", "   ", "• second", "- third"]);

        Assert.Equal([false, true, false, false], paragraphs.Select(p => p.IsEmpty));
        Assert.Equal(["", "", "•", "-"], paragraphs.Select(p => p.ListCharacter));
        Assert.Equal(" second", paragraphs[2].OriginalText);

        foreach (var paragraph in paragraphs.Where(p => !p.IsEmpty))
            paragraph.ProcessedText = paragraph.OriginalText.Trim().ToUpperInvariant();

        var nl = Environment.NewLine;
        Assert.Equal($"FIRST LINE.{nl}{nl}• SECOND{nl}- THIRD", CommonMethods.StitchParagraphs(paragraphs));
        Assert.Empty(CommonMethods.ProcessParagraphs([]));
    }
}
