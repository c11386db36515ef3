/*
 * Wraps a native hook handle as a pointer-sized value with equality, hashing and conversions to
 * and from void*, IntPtr and nuint. This lets it be passed to UnhookWindowsHookEx.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Windows.Win32.UI.WindowsAndMessaging;

[DebuggerDisplay("{Value}")]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
internal readonly unsafe struct HHOOK : IEquatable<HHOOK>
{
    internal readonly void* Value;

    internal HHOOK(void* value)
    {
        Value = value;
    }

    internal HHOOK(IntPtr value) : this((void*)value)
    {
    }

    internal static HHOOK Null => new HHOOK();

    internal bool IsNull => Value == default;

    public static implicit operator void*(HHOOK value) => value.Value;

    public static explicit operator HHOOK(void* value) => new HHOOK(value);

    public static bool operator ==(HHOOK left, HHOOK right) => left.Value == right.Value;

    public static bool operator !=(HHOOK left, HHOOK right) => !(left == right);

    public bool Equals(HHOOK other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is HHOOK other && Equals(other);

    /// <summary>
    /// Uses the low 32 bits of the pointer on 64-bit. Equal handles still hash equally, though
    /// distinct handles may collide.
    /// </summary>
    public override int GetHashCode() => unchecked((int)Value);

    public override string ToString() => $"0x{(nuint)Value:x}";

    public static implicit operator IntPtr(HHOOK value) => new IntPtr(value.Value);

    public static explicit operator HHOOK(IntPtr value) => new HHOOK(value.ToPointer());

    public static explicit operator HHOOK(nuint value) => new HHOOK(value.ToPointer());
}
