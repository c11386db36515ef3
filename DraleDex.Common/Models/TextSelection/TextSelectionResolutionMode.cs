/*
 * Three ways a text selection can be resolved; Exact is default.
 */
namespace DraleDex.Common.Models.TextSelection;

public enum TextSelectionResolutionMode
{
    Exact,
    Sentence,
    ExactFocusedField
}
