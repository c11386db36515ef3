using DraleDex.UIAccess.Common;
using DraleDex.UIAccess.Common.Model;
using DraleDex.UIAccess.Helpers;
using DraleDex.UIAccess.Models.Model;

namespace DraleDex.Tests.UIAccess;

public class TextMappingTests
{
    private const int Document = AutomationConstants.DocumentRangeIndex;

    [Fact]
    public void ResolveDocumentStart_AddsTheVisibleRangeBase_AndRecoversStaleHintsByOccurrence()
    {
        const string full = "intro line\nfoo bar foo\nend";
        string[] visible = ["foo bar foo", "end"];

        // Offsets inside visible range 0 (which starts at 11): the second "foo" is at 8 there.
        Assert.Equal(19, PhraseOccurrenceHelper.ResolveDocumentStart(full, visible, 8, 11, 0, "foo"));
        // Whole-document offsets whose end, not start, lines up with the phrase.
        Assert.Equal(19, PhraseOccurrenceHelper.ResolveDocumentStart(full, visible, 18, 22, Document, "foo"));
        // A hint that no longer lands on the phrase falls back to the occurrence counted before it.
        Assert.Equal(19, PhraseOccurrenceHelper.ResolveDocumentStart(full, visible, 17, 20, Document, "foo"));
        Assert.Equal(-1, PhraseOccurrenceHelper.ResolveDocumentStart(full, visible, 0, 3, Document, ""));
        // Occurrences are counted as FindText finds them, without overlap: in four spaces, the double space at 2 is the second.
        Assert.Equal(1, PhraseOccurrenceHelper.CountOccurrencesBefore("    ", "  ", 2));
    }

    [Fact]
    public void MapRawSpanToLines_SplitsASpanAcrossLines_AndSkipsEmptyOnes()
    {
        LineOffsetSpan[] lines = [new(0, 10), new(10, 0), new(12, 8)];

        Assert.Equal([new IntraLineSpan(0, 6, 10), new IntraLineSpan(2, 0, 3)], LineAnchoredMath.MapRawSpanToLines(lines, 6, 15));
        Assert.Empty(LineAnchoredMath.MapRawSpanToLines(lines, 10, 12));
        Assert.Empty(LineAnchoredMath.MapRawSpanToLines(lines, 5, 5));
    }

    [Fact]
    public void SlackIgnoreRanges_MatchRoleExactly_ClassAndTypeByContains_ControlIdExactly_MapToTheNormalizedText_AndDropOverlappingErrorsOnly()
    {
        var criteria = SlackIgnoreCriteria.All;

        Assert.True(IgnoreRangeResolver.Matches(criteria, "Code", null, null, 0));
        Assert.False(IgnoreRangeResolver.Matches(criteria, "codeblock", null, null, 0));
        Assert.True(IgnoreRangeResolver.Matches(criteria, null, "c-mrkdwn__code-block x", null, 0));
        Assert.True(IgnoreRangeResolver.Matches(criteria, null, null, "Block Quote", 0));
        Assert.True(IgnoreRangeResolver.Matches(criteria, null, null, null, 50005));
        Assert.False(IgnoreRangeResolver.Matches(criteria, "textbox", "editor", "edit", 50004));

        // Raw "\uE506\tItem" is normalized to "• Item": the glyph becomes two characters, the tab goes.
        var normalization = TextHelper.NormalizeWithMap("\uE506\tItem code");

        var mapped = IgnoreRangeResolver.MapSpans([new TextSpan(7, 11)], normalization.NormalizedToRaw);

        Assert.Equal("• Item code", normalization.NormalizedText);
        Assert.Equal("code", normalization.NormalizedText[mapped[0].Start..mapped[0].End]);

        // An error inside the range is dropped; one that starts where the range ends (half-open) is kept.
        Assert.True(TextSpan.OverlapsAny(mapped, 8, 10));
        Assert.False(TextSpan.OverlapsAny(mapped, mapped[0].End, mapped[0].End + 3));
    }
}
