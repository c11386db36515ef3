namespace DraleDex.Common.Models;

public enum GrammarCheckerState
{
    NoErrors,
    NothingToCheck,
    IsProcessing,
    ErrorsFound
}
