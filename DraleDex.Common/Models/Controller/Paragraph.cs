/*
 * Holds one paragraph's original and processed text with empty and list flags; the strings default
 * to empty.
 */
namespace DraleDex.Common.Models.Controller;

public class Paragraph
{
    public string OriginalText { get; set; } = "";
    public string ProcessedText { get; set; } = "";
    public bool IsEmpty { get; set; }
    public bool IsList { get; set; }
    public string ListCharacter { get; set; } = "";
}
