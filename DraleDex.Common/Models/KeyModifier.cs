/*
 * Bit-flag modifiers combined with OR; CtrlShift equals 6, and NoRepeat sits at 0x4000.
 */
namespace DraleDex.Common.Models;

[System.Flags]
public enum KeyModifier
{
    None = 0,
    Alt = 1,
    Ctrl = 2,
    Shift = 4,
    Win = 8,
    CtrlShift = Ctrl | Shift,
    NoRepeat = 0x4000
}
