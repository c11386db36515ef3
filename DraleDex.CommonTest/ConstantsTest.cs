/*
 * Tests for brand-specific and shared constants and for CommonMethods.ParseTokenExpiration. Two
 * brand constant classes are checked for their URI protocol names. The editor URL and every public
 * static Constants field whose name contains "UserExperienceArticle" or "ReadMore" get real HTTP
 * GET requests and must answer 200. Those tests therefore depend on network access despite their
 * Unit trait. SupportedApplications must contain several exact names. ParseTokenExpiration is
 * expected to read a tick count string and return default(DateTime) for empty, null or non-numeric
 * input.
 */
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using System.Collections.Generic;
using System.Net;
using System.Reflection;

namespace DraleDex.CommonTest;

/// <summary>
/// Tests sharing a named xUnit collection do not run in parallel with each other.
/// </summary>
[Collection("Test project constants")]
public class ConstantsTest
{
    [Fact(DisplayName = "Ensure the LT protocol is correctly declared")]
    [Trait("Category", "Unit")]
    public void TestLtProtocolName()
    {
        LtSpecificConstants constants = new ();
        Assert.Equal("draledex", constants.UriProtocolName);
    }

    [Fact(DisplayName = "Ensure the QB protocol is correctly declared")]
    [Trait("Category", "Unit")]
    public void TestQbProtocolName()
    {
        QbSpecificConstants constants = new();
        Assert.Equal("galvavio", constants.UriProtocolName);
    }

    [Fact(DisplayName = "Check that the Editor URL can be reached")]
    [Trait("Category", "Unit")]
    public async Task TestEditorUrl()
    {
        LtSpecificConstants constants = new();
        using HttpClient httpClient = new();

        // Any status other than 200 fails the test, so the result depends on the remote server
        // being up.
        var response = await httpClient.GetAsync(constants.EditorUrl);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact(DisplayName = "Ensure that all User Experience or Read more links are reachable")]
    [Trait("Category", "Unit")]
    public void TestUserExperienceArticlesAsync()
    {
        // ReSharper disable once StringLiteralTypo
        List<FieldInfo> userExperienceFields = typeof(Constants).GetFields(BindingFlags.Static | BindingFlags.Public).Where(f => f.Name.Contains("UserExperienceArticle") || f.Name.Contains("ReadMore")).ToList();
        // Counts the links that answered 200.
        int counter = 0;
        using (HttpClient httpClient = new())
        {
            // Each request is blocked on with .Result, so the links are fetched one after another
            // and the method itself is synchronous.
            userExperienceFields.ForEach(fieldInfo =>
            {
                // GetRawConstantValue only works on const fields and throws
                // InvalidOperationException for a static readonly field, so every matching field
                // must be a const.
                var response = httpClient.GetAsync(fieldInfo.GetRawConstantValue()?.ToString()).Result;
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // Assert.Fail throws, so the first unreachable link ends the loop and counter
                    // is not incremented for it.
                    Assert.Fail(null);
                }
                counter++;
            });

            // Because any failure throws earlier, counter equals the field count whenever this
            // line runs. With no matching fields both are 0 and the test still passes.
            Assert.Equal(userExperienceFields.Count, counter);
        }
    }

    [Fact(DisplayName = "Test that Outlook is marked as supported")]
    [Trait("Category", "Unit")]
    public void TestOutlookSupported()
    {
        // string.Equals is an exact, case-sensitive comparison, so "MS outlook" would not match.
        Assert.Contains(Constants.SupportedApplications, e => e.Name.Equals("MS Outlook"));
    }

    [Fact(DisplayName = "Test that Word is marked as supported")]
    [Trait("Category", "Unit")]
    public void TestWordSupported()
    {
        Assert.Contains(Constants.SupportedApplications, e => e.Name.Equals("MS Word"));
    }

    [Fact(DisplayName = "Test that Notepad is marked as supported")]
    [Trait("Category", "Unit")]
    public void TestNotepadSupported()
    {
        Assert.Contains(Constants.SupportedApplications, e => e.Name.Equals("Notepad"));
    }

    [Fact(DisplayName = "Test that Wordpad is marked as supported")]
    [Trait("Category", "Unit")]
    public void TestWordpadpadSupported()
    {
        Assert.Contains(Constants.SupportedApplications, e => e.Name.Equals("Wordpad"));
    }

    [Fact(DisplayName = "Test that WhatsApp is marked as supported")]
    [Trait("Category", "Unit")]
    public void TestWhatsAppSupported()
    {
        Assert.Contains(Constants.SupportedApplications, e => e.Name.Equals("WhatsApp"));
    }

    [Fact(DisplayName = "Test that Slack is marked as supported")]
    [Trait("Category", "Unit")]
    public void TestSlackSupported()
    {
        Assert.Contains(Constants.SupportedApplications, e => e.Name.Equals("Slack"));
    }

    /// <summary>
    /// default(DateTime) is 0 ticks, which is midnight on 1 January of year 1.
    /// </summary>
    [Fact(DisplayName = "ParseTokenExpiration should return default DateTime for empty string")]
    public void ParseTokenExpiration_EmptyString_ReturnsDefaultDateTime()
    {
        // Arrange
        var emptyTokenData = string.Empty;

        // Act
        var result = CommonMethods.ParseTokenExpiration(emptyTokenData);

        // Assert
        Assert.Equal(default(DateTime), result);
    }

    [Fact(DisplayName = "ParseTokenExpiration should return default DateTime for null input")]
    public void ParseTokenExpiration_Null_ReturnsDefaultDateTime()
    {
        // Arrange
        string? nullTokenData = null;

        // Act
        var result = CommonMethods.ParseTokenExpiration(nullTokenData);

        // Assert
        Assert.Equal(default, result);
    }

    [Fact(DisplayName = "Test Parse Token Expiration returns the correct DateTime, when inserting a valid date")]
    public void TestParseDateValid()
    {
        // Arrange
        var validTokenData = new DateTime(2022, 12, 31).Ticks.ToString();
        
        // Act
        var result = CommonMethods.ParseTokenExpiration(validTokenData);
        // The input was this date's tick count as decimal text, so a correct parse rebuilds the
        // same value. DateTime equality compares only ticks, so the Kind does not matter.
        var expected = new DateTime(2022, 12, 31);
        
        // Assert
        Assert.Equal(expected, result);
    }

    /// <summary>
    /// Non-numeric text must not throw; it falls back to default.
    /// </summary>
    [Fact(DisplayName = "ParseTokenExpiration should handle invalid tick format")]
    public void ParseTokenExpiration_InvalidFormat_ReturnsDefaultDateTime()
    {
        // Arrange
        var invalidTicks = "invalid";

        // Act
        var result = CommonMethods.ParseTokenExpiration(invalidTicks);

        // Assert
        Assert.Equal(default, result);
    }
}
