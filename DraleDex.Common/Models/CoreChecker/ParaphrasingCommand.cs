namespace DraleDex.Common.Models.CoreChecker;

/// <summary>
/// Defines available commands for text paraphrasing operations.
/// This is const string class similar to Channel that can be used as a switch statement.
/// Values must match the API's paraphrasing command format.
/// </summary>
public class ParaphrasingCommand
{
    /// <summary>
    /// Gets the underlying command string used in API requests.
    /// </summary>
    private string CommandValue { get; }

    private ParaphrasingCommand(string commandValue)
    {
        CommandValue = commandValue;
    }

    /// <summary>
    /// Returns the string representation of the command value.
    /// </summary>
    /// <returns>The command value string used in API requests.</returns>
    public override string ToString() => CommandValue;

    /// <summary>
    /// Standard paraphrasing - balanced improvement.
    /// </summary>
    public static readonly ParaphrasingCommand Standard = new ParaphrasingCommand("PPHR_STANDARD");
    
    /// <summary>
    /// Improve fluency and flow.
    /// </summary>
    public static readonly ParaphrasingCommand Fluency = new ParaphrasingCommand("PPHR_FLUENCY");
    
    /// <summary>
    /// Convert to formal language.
    /// </summary>
    public static readonly ParaphrasingCommand Formal = new ParaphrasingCommand("PPHR_FORMAL");
    
    /// <summary>
    /// Simplify language and structure.
    /// </summary>
    public static readonly ParaphrasingCommand Simple = new ParaphrasingCommand("PPHR_SIMPLIFY");
    
    /// <summary>
    /// Creative paraphrasing with more variation.
    /// </summary>
    public static readonly ParaphrasingCommand Creative = new ParaphrasingCommand("PPHR_CREATIVE");
    
    /// <summary>
    /// Expand text with additional detail.
    /// </summary>
    public static readonly ParaphrasingCommand Expand = new ParaphrasingCommand("PPHR_EXPAND");
    
    /// <summary>
    /// Shorten text while keeping key points.
    /// </summary>
    public static readonly ParaphrasingCommand Shorten = new ParaphrasingCommand("PPHR_SHORTEN");
    
    /// <summary>
    /// Convert to academic writing style.
    /// </summary>
    public static readonly ParaphrasingCommand Academic = new ParaphrasingCommand("PPHR_ACADEMIC");
    
    /// <summary>
    /// More natural, conversational tone.
    /// </summary>
    public static readonly ParaphrasingCommand Natural = new ParaphrasingCommand("PPHR_NATURAL");
}
