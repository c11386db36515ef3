/*
 * Simulates keyboard input with SendInput: deleting the selected text, typing a replacement as Unicode
 * keystrokes, and a typed-then-deleted character that makes an edit field take the keyboard focus.
 * Input goes to whatever window has the foreground.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NLog;

namespace DraleDex.UIAccess.NativeHelper;

internal static class NativeInputSimulator
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private const uint INPUT_KEYBOARD = 1;
    private const uint KEYEVENTF_KEYUP = 0x0002;
    private const uint KEYEVENTF_UNICODE = 0x0004;
    private const ushort VK_BACK = 0x08;
    private const ushort VK_RETURN = 0x0D;
    private const ushort VK_DELETE = 0x2E;

    [StructLayout(LayoutKind.Sequential)]
    private struct INPUT
    {
        public uint Type;
        public InputUnion Data;
    }

    [StructLayout(LayoutKind.Explicit)]
    private struct InputUnion
    {
        [FieldOffset(0)] public MOUSEINPUT Mouse;
        [FieldOffset(0)] public KEYBDINPUT Keyboard;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MOUSEINPUT
    {
        public int Dx;
        public int Dy;
        public uint MouseData;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct KEYBDINPUT
    {
        public ushort VirtualKey;
        public ushort ScanCode;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

    /// <summary>
    /// One Delete key press: removes exactly the selected text.
    /// </summary>
    internal static void SimulateSingleDelete()
    {
        Send([KeyDown(VK_DELETE), KeyUp(VK_DELETE)]);
    }

    /// <summary>
    /// Removes the selected text with Backspace.
    /// </summary>
    internal static void SimulateDelete()
    {
        Send([KeyDown(VK_BACK), KeyUp(VK_BACK)]);
    }

    /// <summary>
    /// Types the text as Unicode keystrokes (line breaks as Enter); true if every keystroke was sent.
    /// </summary>
    internal static bool SimulateKeyStrokes(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        var inputs = new List<INPUT>(text.Length * 2);
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (c == '\r' || c == '\n')
            {
                // "\r\n" is one line break.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }

                inputs.Add(KeyDown(VK_RETURN));
                inputs.Add(KeyUp(VK_RETURN));
                continue;
            }

            inputs.Add(Unicode(c, KEYEVENTF_UNICODE));
            inputs.Add(Unicode(c, KEYEVENTF_UNICODE | KEYEVENTF_KEYUP));
        }

        return Send(inputs.ToArray());
    }

    /// <summary>
    /// Types a space and deletes it again, which makes the focused edit take the keyboard focus.
    /// </summary>
    internal static void SimulateAndDeleteInput()
    {
        Send([Unicode(' ', KEYEVENTF_UNICODE), Unicode(' ', KEYEVENTF_UNICODE | KEYEVENTF_KEYUP), KeyDown(VK_BACK), KeyUp(VK_BACK)]);
    }

    private static INPUT KeyDown(ushort virtualKey) =>
        new() { Type = INPUT_KEYBOARD, Data = new InputUnion { Keyboard = new KEYBDINPUT { VirtualKey = virtualKey } } };

    private static INPUT KeyUp(ushort virtualKey) =>
        new() { Type = INPUT_KEYBOARD, Data = new InputUnion { Keyboard = new KEYBDINPUT { VirtualKey = virtualKey, Flags = KEYEVENTF_KEYUP } } };

    private static INPUT Unicode(char c, uint flags) =>
        new() { Type = INPUT_KEYBOARD, Data = new InputUnion { Keyboard = new KEYBDINPUT { ScanCode = c, Flags = flags } } };

    private static bool Send(INPUT[] inputs)
    {
        var sent = SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<INPUT>());
        if (sent != inputs.Length)
        {
            Logger.Warn($"SendInput sent {sent} of {inputs.Length} inputs (error {Marshal.GetLastWin32Error()})");
            return false;
        }

        return true;
    }
}
