/*
 * Extends the core check result with the detected language and the sentence ranges of the checked
 * text.
 */
using DraleDex.Common.Models.CoreChecker;
using System.Collections.Generic;

namespace DraleDex.Common.Models.Controller;

public class TextCoreCheckResult : MainErrorCoreCheckResult
{
    public CoreChecker.Language DetectedLanguage { get; init; }
    public List<SentenceRange> SentenceRanges { get; init; } = new();
}
