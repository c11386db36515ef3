using DraleDex.UIAccess.Common;
using DraleDex.UIAccess.Helpers;
using Interop.UIAutomationClient;

namespace DraleDex.Tests.UIAccess;

public class TextPatternHelperTests
{
    private const int Document = AutomationConstants.DocumentRangeIndex;
    private const string Text = "the cat saw the dog";

    private static (int Start, int End) Span(IUIAutomationTextRange range) =>
        (((FakeTextRange)(object)range).Start, ((FakeTextRange)(object)range).End);

    [Fact]
    public void GetRangeElement_FindsTheOccurrenceAtTheOffsets_AndItsRectangle()
    {
        var range = TextPatternHelper.GetRangeElement(12, 15, Document, "the", FakeTextPattern.Create(Text));

        Assert.Equal((12, 15), Span(range!));
        Assert.Equal([120d, 0, 30, 20], TextPatternHelper.GetTextRanges(range!));
    }

    [Fact]
    public void GetRangeElementWithAdjustments_ShiftsOffsetsThatMissThePhrase()
    {
        // Offsets two characters short, as after two line breaks counted differently.
        var range = TextPatternHelper.GetRangeElementWithAdjustments(10, 13, Document, "the", FakeTextPattern.Create(Text));

        Assert.Equal((12, 15), Span(range!));
        Assert.Null(TextPatternHelper.GetRangeElementWithoutFindText(5, 3, Document, "", FakeTextPattern.Create(Text)));
    }
}
