/*
 * Describes one paraphrasing mode as a toolbox option. It adds a numeric id and the command for
 * the mode, and the command is Standard unless set at construction.
 */
using DraleDex.Common.Models.CoreChecker;

namespace DraleDex.Common.Models;

/// <summary>
/// Represents one of the modes that are available for the paraphrasing feature.
/// </summary>
public class ParaphrasingMode : ToolboxOption
{
    /// <summary>
    /// The id of the paraphrasing mode.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The command of the paraphrasing mode.
    /// </summary>
    public ParaphrasingCommand ParaphrasingCommand { get; init; } = ParaphrasingCommand.Standard;

    /// <summary>
    /// Gets a string that represents the current paraphrasing mode.
    /// </summary>
    public override string ToString()
    {
        // Combines the inherited English name, the id and the command, for example "[Formal - 3 |
        // Standard]".
        return $"[{EnglishName} - {Id} | {ParaphrasingCommand}]";
    }
}
