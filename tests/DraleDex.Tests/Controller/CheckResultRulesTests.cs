using DraleDex.Common.Models.CoreChecker;
using DraleDex.Controller.Helpers;
using DraleDex.UIAccess.Common;

namespace DraleDex.Tests.Controller;

public class CheckResultRulesTests
{
    private static Error NewError(string id, int start, string phrase, bool recommendation = false, string ruleId = "GRAMMAR") => new()
    {
        Id = id,
        Start = start,
        End = start + phrase.Length,
        Length = phrase.Length,
        OriginalPhrase = phrase,
        IsRecommendation = recommendation,
        Rule = new Rule { Id = ruleId, Category = new Category { Name = "Grammar" } }
    };

    [Fact]
    public void CheckResult_BecomesVisibleErrorsAddressedInTheirVisibleRange_ExceptStaleOnes_AndCountsEveryError()
    {
        const string fullText = "Ths is one.\nHidden eror.\nLast linne.";
        // "s" lies in the visible range, but its phrase no longer matches the text there.
        var errors = new List<Error> { NewError("a", 0, "Ths"), NewError("s", 4, "iz"), NewError("b", 19, "eror"), NewError("c", 30, "linne") }
            .Select(CheckResultRules.ToMainError).ToList();
        var recommendations = new List<Error> { NewError("r", 25, "Last", recommendation: true) }
            .Select(CheckResultRules.ToMainError).ToList();

        var result = CheckResultRules.Refresh(errors, recommendations, fullText, ["Ths is one.", "Last linne."], []);

        Assert.Equal(["a", "c"], result.VisibleErrors.Select(e => e.CoreError.Id));
        Assert.Equal((0, 0, 3), (result.VisibleErrors[0].ContainingRange, result.VisibleErrors[0].StartInRange, result.VisibleErrors[0].EndInRange));
        Assert.Equal((1, 5, 10), (result.VisibleErrors[1].ContainingRange, result.VisibleErrors[1].StartInRange, result.VisibleErrors[1].EndInRange));
        var hidden = result.AllTextFieldErrors.Single(e => e.CoreError.Id == "b");
        Assert.Equal((AutomationConstants.DocumentRangeIndex, 19, 23), (hidden.ContainingRange, hidden.StartInRange, hidden.EndInRange));
        Assert.Equal(["r"], result.VisibleRecommendations.Select(e => e.CoreError.Id));
        Assert.Equal((4, 1), (result.TotalGrammarErrorCount, result.TotalRecommendationsCount));
    }

    [Fact]
    public void Underline_IsRedForSpelling_VioletForRecommendations_YellowOtherwise()
    {
        Assert.Equal("#D01941", CheckResultRules.ToMainError(NewError("a", 0, "x", ruleId: "MORFOLOGIK_RULE_EN_US")).ErrorColor);
        Assert.Equal("#5C4CFF", CheckResultRules.ToMainError(NewError("b", 0, "x", recommendation: true)).ErrorColor);
        Assert.Equal("#CE9604", CheckResultRules.ToMainError(NewError("c", 0, "x")).ErrorColor);
    }
}
