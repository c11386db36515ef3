using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.Common.Models.ErrorCard;
using DraleDex.ViewModels.Overlay.Helpers;

namespace DraleDex.Tests.ViewModels;

public class SuggestionDiffTests
{
    private static MainError ErrorOf(string original, string fix, bool isRecommendation = false) =>
        new(new Error
        {
            OriginalPhrase = original,
            Fixes = [new Fix { Value = fix }],
            IsRecommendation = isRecommendation,
            Rule = new Rule { IssueType = isRecommendation ? "RECOMMENDATION" : "GRAMMAR" }
        });

    [Fact]
    public void ErrorCard_ShowsOnlyTheChangedPartAndItsKind()
    {
        var replacement = SuggestionDiffHelper.DiffAndClassifySuggestions(ErrorOf("their car", "there car"));
        Assert.Equal((SuggestionType.Replacement, "", "there", " car"),
            (replacement.Type, replacement.CommonPrefix, replacement.Change, replacement.CommonSuffix));

        var comma = SuggestionDiffHelper.DiffAndClassifySuggestions(ErrorOf("Hello world", "Hello, world"));
        Assert.Equal((SuggestionType.PunctuationAddition, "Hello", ",", " world"),
            (comma.Type, comma.CommonPrefix, comma.Change, comma.CommonSuffix));

        var noFix = SuggestionDiffHelper.DiffAndClassifySuggestions(ErrorOf("very", ""));
        Assert.Equal((SuggestionType.WordRemoval, "very"), (noFix.Type, noFix.Change));
    }

    [Fact]
    public void Recommendation_IsGatedByLoginThenPremium()
    {
        var recommendation = ErrorOf("good", "excellent", isRecommendation: true);

        Assert.Equal(SuggestionType.Login,
            SuggestionDiffHelper.DiffAndClassifySuggestions(recommendation, isUserLoggedIn: false, isPremium: false).Type);
        Assert.Equal(SuggestionType.GetPremium,
            SuggestionDiffHelper.DiffAndClassifySuggestions(recommendation, isUserLoggedIn: true, isPremium: false).Type);
    }
}
