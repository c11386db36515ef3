using System;
using System.Collections.Generic;
using System.Linq;
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.UIAccess.Common;

namespace DraleDex.Controller.Helpers;

/// <summary>
/// How the core checker's errors become what the user sees: one MainError per error (addressed
/// within the whole text), its colour, which of them lie in the visible part of the field (addressed
/// within their visible range) and the counts.
/// </summary>
internal static class CheckResultRules
{
    private static readonly string[] SpellingRules =
    {
        "SPELLER_RULE",
        "MORFOLOGIK_RULE",
        "HUNSPELL",
        "SPELLING_RULE",
        "ORTHOGRAPHY"
    };

    private static readonly string[] StyleIssueTypes =
    {
        "style",
        "locale-violation",
        "register"
    };

    internal static MainError ToMainError(Error error)
    {
        return new MainError(error)
        {
            ContainingRange = AutomationConstants.DocumentRangeIndex,
            StartInRange = error.Start,
            EndInRange = error.End,
            ErrorColor = GetErrorColor(error),
            ShortDescription = string.IsNullOrEmpty(error.ShortDescription) ? error.Rule.Category.Name : error.ShortDescription
        };
    }

    /// <summary>
    /// Spelling is red, style and recommendations are violet, everything else is yellow.
    /// </summary>
    internal static string GetErrorColor(Error error)
    {
        if (error.Rule.Id != null && SpellingRules.Any(e => error.Rule.Id.Contains(e)))
        {
            return "#D01941";
        }

        if (error.IsRecommendation || StyleIssueTypes.Any(e => e.Equals(error.Rule.IssueType)))
        {
            return "#5C4CFF";
        }

        return "#CE9604";
    }

    /// <summary>
    /// Keeps the errors that lie inside one of the visible texts (found in order in the full text)
    /// and addresses each within its visible text; the others are addressed within the whole text.
    /// </summary>
    internal static List<MainError> FilterVisible(IEnumerable<MainError> errors, string fullText, string[] visibleTexts)
    {
        var all = errors.ToList();
        foreach (var error in all)
        {
            error.ContainingRange = AutomationConstants.DocumentRangeIndex;
            error.StartInRange = error.CoreError.Start;
            error.EndInRange = error.CoreError.End;
        }

        var result = new List<MainError>();
        var counter = 0;
        for (var index = 0; index < visibleTexts.Length; index++)
        {
            var rangeText = visibleTexts[index];

            if (string.IsNullOrEmpty(rangeText)) continue;

            if (counter >= fullText.Length) continue;

            var startCounter = fullText.IndexOf(rangeText, counter, StringComparison.Ordinal);
            if (startCounter == -1) continue;

            counter = startCounter + rangeText.Length;

            foreach (var error in all.Where(e => e.CoreError.Start >= startCounter &&
                                                 e.CoreError.End <= startCounter + rangeText.Length &&
                                                 rangeText.Contains(e.CoreError.OriginalPhrase ?? string.Empty) &&
                                                 !result.Contains(e)))
            {
                error.ContainingRange = index;
                error.StartInRange = error.CoreError.Start - startCounter;
                error.EndInRange = error.CoreError.End - startCounter;
                result.Add(error);
            }
        }

        return result;
    }

    /// <summary>
    /// Visible errors and recommendations of a text field and their counts, for its current visible texts.
    /// </summary>
    internal static ErrorPositionRefreshResult Refresh(List<MainError> allErrors, List<MainError> allRecommendations,
        string fullText, string[] visibleTexts, List<SentenceRange> sentenceRanges)
    {
        return new ErrorPositionRefreshResult
        {
            AllTextFieldErrors = allErrors,
            VisibleErrors = FilterVisible(allErrors, fullText, visibleTexts),
            TotalGrammarErrorCount = allErrors.Count,
            AllTextFieldRecommendations = allRecommendations,
            VisibleRecommendations = FilterVisible(allRecommendations, fullText, visibleTexts),
            TotalRecommendationsCount = allRecommendations.Count,
            SentenceRanges = sentenceRanges,
            IsSuccessful = true
        };
    }
}
