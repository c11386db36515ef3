/*
 * Wraps a Windows hook handle in a SafeHandle so that, when owned, the runtime unhooks it through
 * UnhookWindowsHookEx once the handle is disposed or finalized.
 */
namespace Windows.Win32;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
internal class UnhookWindowsHookExSafeHandle : global::System.Runtime.InteropServices.SafeHandle
{
    internal UnhookWindowsHookExSafeHandle() : base(INVALID_HANDLE_VALUE, true)
    {
    }

    internal UnhookWindowsHookExSafeHandle(nint preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle)
    {
        SetHandle(preexistingHandle);
    }

    public override bool IsInvalid
    {
        get
        {
            // Both -1 and 0 count as invalid, so a null hook handle is never passed to
            // UnhookWindowsHookEx.
            return this.handle.ToInt64() == -1 || this.handle.ToInt64() == 0;
        }
    }

    /// <summary>
    /// The stored pointer is cast to HHOOK, and the unhook call's success becomes the release
    /// result.
    /// </summary>
    protected override bool ReleaseHandle()
    {
        return (bool)PInvoke.UnhookWindowsHookEx((Windows.Win32.UI.WindowsAndMessaging.HHOOK)this.handle);
    }

    private static readonly nint INVALID_HANDLE_VALUE = new global::System.IntPtr(-1);
}
