namespace Windows.Win32.UI.WindowsAndMessaging;

[System.Diagnostics.DebuggerDisplay("{Value}")]
[System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
internal readonly struct HHOOK : System.IEquatable<HHOOK>
{
    internal readonly unsafe void* Value;

    internal unsafe HHOOK(void* value)
    {
        this.Value = value;
    }

    internal unsafe HHOOK(nint value) : this((void*)value)
    {
    }

    internal static HHOOK Null => default;

    internal unsafe bool IsNull => Value == default;

    public static unsafe implicit operator void*(HHOOK value) => value.Value;

    public static unsafe explicit operator HHOOK(void* value) => new HHOOK(value);

    public static unsafe bool operator ==(HHOOK left, HHOOK right) => left.Value == right.Value;

    public static bool operator !=(HHOOK left, HHOOK right) => !(left == right);

    public unsafe bool Equals(HHOOK other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is HHOOK other && Equals(other);

    public override unsafe int GetHashCode() => unchecked((int)Value);

    public override unsafe string ToString() => $"0x{(nuint)Value:x}";

    public static unsafe implicit operator nint(HHOOK value) => new System.IntPtr(value.Value);

    public static unsafe explicit operator HHOOK(nint value) => new HHOOK(value.ToPointer());

    public static unsafe explicit operator HHOOK(nuint value) => new HHOOK(value.ToPointer());
}
