/*
 * Unit tests for the two TextHelper methods on carriage-return line breaks. RemoveLineEndings must
 * drop the "\r", while ReplaceLineBreakCharacter must turn it into "\n". Both methods must leave
 * text without a line break unchanged. The cases cover the break at the end of the text and in the
 * middle.
 */
using DraleDex.UIAccess.Helpers;

using Xunit;

namespace DraleDex.UIAccessTest;

[Collection("Collection of Tests for the TextHelper")]
public class TextHelperTests
{
    private const string Sentence = "This is a sample sentence.";

    /// <summary>
    /// Ends in a carriage return only; SentenceWitAlternativeLineBreak is the same text ending in a
    /// line feed.
    /// </summary>
    private const string SentenceWithLineBreak = "This is a sample sentence.\r";

    private const string SentenceWitAlternativeLineBreak = "This is a sample sentence.\n";
    /// <summary>
    /// The $ prefix has no placeholders, so both middle-break constants are plain string literals.
    /// </summary>
    private const string SentenceWithLineBreakInMiddle = $"This is a sample sentence.\rThis is a sample sentence.";
    private const string SentenceWithAlternativeLineBreakInMiddle = $"This is a sample sentence.\nThis is a sample sentence.";


    [Fact(DisplayName = "line break in the end should be removed")]
    [Trait("Category", "Unit")]
    public void TestRemoveLineBreakCharacterEnd()
    {
        // The trailing "\r" disappears and leaves exactly Sentence.
        Assert.Equal(Sentence, TextHelper.RemoveLineEndings(SentenceWithLineBreak));
    }

    [Fact(DisplayName = "without line break character should stay unchanged for replacement")]
    [Trait("Category", "Unit")]
    public void TestWithoutLineBreakUnchangedReplacement()
    {
        Assert.Equal(Sentence, TextHelper.ReplaceLineBreakCharacter(Sentence));
    }

    [Fact(DisplayName = "without line break character should stay unchanged for removal")]
    [Trait("Category", "Unit")]
    public void TestWithoutLineBreakUnchangedRemoval()
    {
        Assert.Equal(Sentence, TextHelper.RemoveLineEndings(Sentence));
    }

    [Fact(DisplayName = "line break character in the end should be replaced")]
    [Trait("Category", "Unit")]
    public void TestReplaceLineBreakCharacterInTheEnd()
    {
        // A trailing "\r" becomes "\n", and the rest of the sentence is kept.
        Assert.Equal(SentenceWitAlternativeLineBreak, TextHelper.ReplaceLineBreakCharacter(SentenceWithLineBreak));
    }


    [Fact(DisplayName = "line break character in the middle should be replaced")]
    [Trait("Category", "Unit")]
    public void TestReplaceLineBreakCharacterMiddle()
    {
        // The "\r" between the two sentences becomes "\n".
        Assert.Equal(SentenceWithAlternativeLineBreakInMiddle, TextHelper.ReplaceLineBreakCharacter(SentenceWithLineBreakInMiddle));
    }



    [Fact(DisplayName = "line break character in the middle should be removed")]
    [Trait("Category", "Unit")]
    public void TestRemoveLineBreakCharacterInTheMiddle()
    {
        // A break in the middle is removed too, so the two sentences are joined with no space
        // between them.
        Assert.Equal("This is a sample sentence.This is a sample sentence.", TextHelper.RemoveLineEndings(SentenceWithLineBreakInMiddle));
    }

}
