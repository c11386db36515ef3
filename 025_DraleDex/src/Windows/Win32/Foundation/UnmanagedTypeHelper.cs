/*
 * Thin value wrappers around raw pointers and integers that match the Win32 types passed to the
 * PInvoke calls. The handle types compare and hash by pointer value. PCWSTR reads a NUL-terminated
 * UTF-16 string in place. BOOL, WPARAM, LPARAM and LRESULT carry the native integer and convert to
 * or from C# values at call sites.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Windows.Win32.Foundation;

[DebuggerDisplay("{Value}")]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
internal readonly unsafe struct HANDLE : IEquatable<HANDLE>
{
    internal readonly void* Value;

    internal HANDLE(void* value)
    {
        Value = value;
    }

    internal HANDLE(IntPtr value) : this((void*)value)
    {
    }

    /// <summary>
    /// The default struct holds a null pointer, so IsNull is true for it.
    /// </summary>
    internal static HANDLE Null => new HANDLE();

    internal bool IsNull => Value == default;

    public static implicit operator void*(HANDLE value) => value.Value;

    public static explicit operator HANDLE(void* value) => new HANDLE(value);

    public static bool operator ==(HANDLE left, HANDLE right) => left.Value == right.Value;

    public static bool operator !=(HANDLE left, HANDLE right) => !(left == right);

    public bool Equals(HANDLE other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is HANDLE other && Equals(other);

    /// <summary>
    /// Casts the pointer to int; on 64-bit only the low 32 bits survive, which still gives equal
    /// handles equal hashes.
    /// </summary>
    public override int GetHashCode() => unchecked((int)Value);

    /// <summary>
    /// Prints the address in lowercase hex, e.g. a pointer of 0x1A2B gives "0x1a2b".
    /// </summary>
    public override string ToString() => $"0x{(nuint)Value:x}";

    public static implicit operator IntPtr(HANDLE value) => new IntPtr(value.Value);

    public static explicit operator HANDLE(IntPtr value) => new HANDLE(value.ToPointer());

    public static explicit operator HANDLE(nuint value) => new HANDLE(value.ToPointer());
}

[DebuggerDisplay("{Value}")]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
internal readonly unsafe struct HWND : IEquatable<HWND>
{
    internal readonly void* Value;

    internal HWND(void* value)
    {
        Value = value;
    }

    internal HWND(IntPtr value) : this((void*)value)
    {
    }

    internal static HWND Null => new HWND();

    internal bool IsNull => Value == default;

    public static implicit operator void*(HWND value) => value.Value;

    public static explicit operator HWND(void* value) => new HWND(value);

    public static bool operator ==(HWND left, HWND right) => left.Value == right.Value;

    public static bool operator !=(HWND left, HWND right) => !(left == right);

    public bool Equals(HWND other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is HWND other && Equals(other);

    public override int GetHashCode() => unchecked((int)Value);

    public override string ToString() => $"0x{(nuint)Value:x}";

    public static implicit operator IntPtr(HWND value) => new IntPtr(value.Value);

    public static explicit operator HWND(IntPtr value) => new HWND(value.ToPointer());

    public static explicit operator HWND(nuint value) => new HWND(value.ToPointer());

    /// <summary>
    /// Lets a window handle be passed wherever a general HANDLE is expected, keeping the same
    /// pointer value.
    /// </summary>
    public static implicit operator HANDLE(HWND value) => new HANDLE(value.Value);
}

[DebuggerDisplay("{DebuggerDisplay}")]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
internal readonly unsafe struct PCWSTR : IEquatable<PCWSTR>
{
    internal readonly char* Value;

    internal PCWSTR(char* value)
    {
        Value = value;
    }

    public static explicit operator char*(PCWSTR value) => value.Value;

    public static implicit operator PCWSTR(char* value) => new PCWSTR(value);

    public bool Equals(PCWSTR other) => Value == other.Value;

    public override bool Equals([global::System.Diagnostics.CodeAnalysis.NotNullWhen(true)] object? obj) => obj is PCWSTR other && Equals(other);

    public override int GetHashCode() => unchecked((int)Value);

    /// <summary>
    /// Counts chars up to the first NUL without including it, e.g. "abc\0" gives 3. A null pointer
    /// gives 0.
    /// </summary>
    internal int Length
    {
        get
        {
            char* current = Value;
            if (current is null)
            {
                return 0;
            }

            while (*current != '\0')
            {
                current++;
            }

            // The checked cast throws OverflowException if the string is longer than int.MaxValue
            // chars.
            return checked((int)(current - Value));
        }
    }

    /// <summary>
    /// A null pointer gives null; otherwise the string is copied up to the terminator.
    /// </summary>
    public override string? ToString() => Value is null ? null : new string(Value);

    /// <summary>
    /// Returns a view over the native memory without copying. It is empty for a null pointer and
    /// excludes the terminator.
    /// </summary>
    internal ReadOnlySpan<char> AsSpan()
    {
        if (Value is null)
        {
            return [];
        }

        return new ReadOnlySpan<char>(Value, Length);
    }

    private string DebuggerDisplay => ToString()!;
}

[DebuggerDisplay("{Value}")]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
internal readonly struct BOOL
{
    internal readonly int Value;

    /// <summary>
    /// Any nonzero value, including negative ones, converts to true.
    /// </summary>
    public static implicit operator bool(BOOL value) => value.Value != 0;
}

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
internal readonly struct WPARAM
{
    /// <summary>
    /// Unsigned and pointer-sized, while LPARAM is signed. The implicit conversions let call sites
    /// write (WPARAM)0 and (LPARAM)IntPtr.Zero.
    /// </summary>
    internal readonly nuint Value;

    internal WPARAM(nuint value) => Value = value;

    public static implicit operator WPARAM(nuint value) => new WPARAM(value);
}

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
internal readonly struct LPARAM
{
    internal readonly nint Value;

    internal LPARAM(nint value) => Value = value;

    public static implicit operator LPARAM(nint value) => new LPARAM(value);
}

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
internal readonly struct LRESULT
{
    internal readonly nint Value;
}
