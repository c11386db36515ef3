/*
 * Holds a position refresh outcome: grammar errors and recommendations, each as the whole field's
 * list plus a visible subset, with totals and sentence ranges.
 */
using DraleDex.Common.Models.CoreChecker;
using System.Collections.Generic;

namespace DraleDex.Common.Models.Controller;

public class ErrorPositionRefreshResult
{
    public List<MainError> AllTextFieldErrors { get; init; } = new();
    public List<MainError> VisibleErrors { get; init; } = new();

    public int TotalGrammarErrorCount { get; init; }

    public List<MainError> AllTextFieldRecommendations { get; init; } = new();
    public List<MainError> VisibleRecommendations { get; init; } = new();

    public int TotalRecommendationsCount { get; init; }

    public List<SentenceRange> SentenceRanges { get; init; } = new();

    /// <summary>
    /// Left unset, this stays false, so a default instance reads as failed.
    /// </summary>
    public bool IsSuccessful { get; init; }
}
