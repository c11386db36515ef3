/*
 * Unit tests for the ToInt double extension and CommonMethods.GetCurrentVersion. The ToInt cases
 * expect rounding to the nearest integer with halves going to the even neighbour. NaN, both
 * infinities and values outside the int range all yield 0 rather than clamping. The version tests
 * require text that is non-empty and accepted by Version.TryParse.
 */
using DraleDex.Common;

namespace DraleDex.CommonTest;

[Trait("Category", "Unit")]
[Collection("Common Methods Tests")]
public class CommonMethodsTest
{
    [Theory(DisplayName = "Test a few doubles that should be converted to an int")]
    [InlineData(5.3, 5)]
    [InlineData(5.7, 6)]
    [InlineData(-3d, -3)]
    [InlineData(2.5, 2)]//Round to the nearest even
    [InlineData(double.NaN, 0)]
    [InlineData(double.MaxValue, 0)]
    [InlineData(double.MinValue, 0)]
    [InlineData(double.PositiveInfinity, 0)]
    [InlineData(double.NegativeInfinity, 0)]
    public void TestDoubleToIntConversion(double valueToConvert, int expected)
    {
        Assert.Equal(expected, valueToConvert.ToInt());
    }

    [Fact(DisplayName = "GetCurrentVersion should not return an empty string")]
    public void TestGetVersionNumber()
    {
        string versionNumber = CommonMethods.GetCurrentVersion();
        Assert.NotEmpty(versionNumber);
    }

    [Fact(DisplayName = "CurrentVersion should return a valid version number")]
    public void TestCurrentVersion()
    {
        // Version.TryParse needs at least a major and minor part, so a single number would fail
        // here.
        bool result = Version.TryParse(CommonMethods.GetCurrentVersion(), out _);
        Assert.True(result);
    }
}
