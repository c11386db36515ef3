/*
 * Holds a core check outcome as every error in the text field, the visible subset, a count and a
 * success flag.
 */
using DraleDex.Common.Models.CoreChecker;
using System.Collections.Generic;

namespace DraleDex.Common.Models.Controller;

public class MainErrorCoreCheckResult
{
    public List<MainError> AllTextFieldErrors { get; init; } = new();
    public List<MainError> VisibleErrors { get; init; } = new();
    public int TotalCount { get; init; }
    public bool IsSuccessful { get; init; }
}
