namespace Windows.Win32.UI.WindowsAndMessaging;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
[global::System.Flags]
internal enum PEEK_MESSAGE_REMOVE_TYPE : uint
{
    PM_NOREMOVE = 0x00000000,
    PM_REMOVE = 0x00000001,
}
