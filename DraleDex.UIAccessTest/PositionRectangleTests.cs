/*
 * Unit tests for PositionRectangle: two instances with the same X, Y, Width and Height are equal,
 * instances that differ are not, and ToString uses a fixed text layout.
 */
using DraleDex.UIAccess.Common.Model;

using Xunit;

namespace DraleDex.UIAccessTest;

[Collection("PositionRectangle - Test behaviour of specific object")]
public class PositionRectangleTests
{
    [Fact(DisplayName = "Two instances of the object with the same measurements should be return true for Equals()")]
    [Trait("Category", "Unit")]
    public void TestEquals()
    {
        PositionRectangle first = new PositionRectangle
        {
            X = 25,
            Y = 35,
            Width = 10,
            Height = 15
        };
        PositionRectangle second = new PositionRectangle
        {
            X = 25,
            Y = 35,
            Width = 10,
            Height = 15
        };
        // The two objects are separate instances, so this passes only if Equals compares the four
        // measurements rather than references.
        Assert.True(first.Equals(second));
    }

    [Fact(DisplayName = "Two instances of the object with different measurements should be return false for Equals()")]
    [Trait("Category", "Unit")]
    public void TestNotEquals()
    {
            PositionRectangle first = new PositionRectangle
        {
            X = 25,
            Y = 35,
            Width = 10,
            Height = 15
        };
        // All four values differ from the first rectangle, so this case does not show which single
        // field is enough to make them unequal.
        PositionRectangle second = new PositionRectangle
        {
            X = 15,
            Y = 25,
            Width = 12,
            Height = 17
        };
        Assert.False(first.Equals(second));
    }

    [Fact(DisplayName = "Check that the ToString() output is like expected")]
    [Trait("Category", "Unit")]
    public void TestToString()
    {
        var positionRectangle = new PositionRectangle
        {
            X = 1,
            Y = 2,
            Width = 3,
            Height = 4
        };
        
        // Height appears before Width in the text; with X=1, Y=2, Width=3 and Height=4, every
        // value is different, so any mix-up of the fields would change the string.
        Assert.Equal("PositionRectangle - X: 1 - Y: 2 - Height: 4 - Width: 3", positionRectangle.ToString());
    }
}
