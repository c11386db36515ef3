using DraleDex.Common.Models;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.Common.Models.CoreChecker.Exception;
using DraleDex.CoreChecker.Helpers.Model;

namespace DraleDex.Tests.CoreChecker;

public class AsyncCoreCheckerTests(CoreCheckerFixture fixture) : IClassFixture<CoreCheckerFixture>
{
    private static TextFieldInfo Field(string textId) => new() { TextId = textId, PreferredLanguages = ["en"] };

    [V8Fact]
    public async Task CheckReturnsBothPlantedMistakesWithOffsetsAndFixes()
    {
        const string text = "We recieve the letter. It is is late.";

        var result = await fixture.Checker.CheckTextAsync(Field("check"), text);

        Assert.True(result.IsSuccessful);
        Assert.Equal("en", result.DetectedLanguage.Code);
        Assert.Equal([(0, 22), (23, 37)], result.SentenceRanges.Select(r => (r.Start, r.End)));
        Assert.Collection(result.AllTextFieldErrors.Select(e => e.CoreError),
            e => Assert.Equal(("SPELLING_RULE", 3, 7, "receive"), (e.Rule.Id, e.Start, e.Length, e.Fixes.Single().Value)),
            e => Assert.Equal(("REPEATED_WORD", text.IndexOf("is is"), 5, "is"), (e.Rule.Id, e.Start, e.Length, e.Fixes.Single().Value)));
    }

    [V8Fact]
    public async Task RecheckAfterIgnoreRuleAndAddToDictionaryNoLongerReportsThem()
    {
        const string text = "Take teh bus. Go go now.";
        var checker = fixture.Checker;
        Assert.Equal(2, (await checker.CheckTextAsync(Field("ignore"), text)).TotalCount);

        checker.IgnoreRule("ignore", "REPEATED_WORD", "Go go");
        var afterIgnore = await checker.CheckTextAsync(Field("ignore"), text);
        Assert.Equal("SPELLING_RULE", afterIgnore.AllTextFieldErrors.Single().CoreError.Rule.Id);

        checker.AddToDictionary("ignore", "teh");
        Assert.Empty((await checker.CheckTextAsync(Field("ignore"), text)).AllTextFieldErrors);
    }

    [V8Fact]
    public async Task SubscriptionAnswersUnpaidAndARejectionSurfacesAsRejectedException()
    {
        fixture.LoginUser = new LoginUser { UserName = "user@example.org", IdToken = "token" };
        Assert.False(await fixture.Checker.CheckForPaidSubscriptionAsync());

        fixture.LoginUser = new LoginUser { UserName = "user@example.org" };
        var rejected = await Assert.ThrowsAsync<RejectedException>(() => fixture.Checker.CheckForPaidSubscriptionAsync());
        Assert.Contains("403", rejected.Content);
    }

    [V8Fact]
    public async Task ParaphraseReturnsTheCoresSuggestions()
    {
        const string text = "I need help, it is big.";

        var result = await fixture.Checker.ParaphraseAsync(text, "en", ParaphrasingCommand.Formal);

        Assert.NotEmpty(result.TraceId);
        Assert.Contains(result.Suggestions, s => s.Text != text && s.ModelId == "standin-paraphraser");
    }
}
