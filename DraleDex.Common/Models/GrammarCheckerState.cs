/*
 * Four grammar-checker outcomes; NoMistakesFound is value zero and so the default.
 */
namespace DraleDex.Common.Models;

public enum GrammarCheckerState
{
    NoMistakesFound,
    NoText,
    CheckInProgress,
    HasErrors
}
