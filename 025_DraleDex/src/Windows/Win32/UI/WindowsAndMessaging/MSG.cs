namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>
/// Contains message information from a thread's message queue.
/// </summary>
/// <remarks>
/// <para>An application uses the <c>MSG</c> structure to pass message information between the <c><see cref="Windows.Win32.PInvoke.GetMessage">GetMessage</see></c> function and the <c><see cref="Windows.Win32.PInvoke.TranslateMessage">TranslateMessage</see></c> and <c><see cref="Windows.Win32.PInvoke.DispatchMessage">DispatchMessage</see></c> functions. It can also use it with the <c><see cref="Windows.Win32.PInvoke.PeekMessage">PeekMessage</see></c> and <c><see cref="Windows.Win32.PInvoke.WaitMessage">WaitMessage</see></c> functions to check for or wait for messages.</para>
/// <para>You use the <c>MSG</c> structure only for messages associated with the calling thread. The thread identifier in the <b>MSG</b> structure must be either <c>NULL</c> or identify the calling thread.</para>
/// <para>To get extended information about some messages, use <c><see cref="Windows.Win32.PInvoke.GetMessageExtraInfo">GetMessageExtraInfo</see></c>.</para>
/// </remarks>
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
internal struct MSG
{
    /// <summary>
    /// <para>Type: <b><see cref="Windows.Win32.Foundation.HWND">HWND</see></b></para>
    /// <para>A handle to the window whose window procedure receives the message. This member is <c>NULL</c> when the message is a thread message.</para>
    /// </summary>
    internal Windows.Win32.Foundation.HWND hwnd;

    /// <summary>
    /// <para>Type: <b>UINT</b></para>
    /// <para>The message identifier. Applications can only use the low word; the high word is reserved by the system.</para>
    /// </summary>
    internal uint message;

    /// <summary>Type: <b><see cref="Windows.Win32.Foundation.WPARAM">WPARAM</see></b></summary>
    internal Windows.Win32.Foundation.WPARAM wParam;

    /// <summary>Type: <b><see cref="Windows.Win32.Foundation.LPARAM">LPARAM</see></b></summary>
    internal Windows.Win32.Foundation.LPARAM lParam;

    /// <summary>
    /// <para>Type: <b>DWORD</b></para>
    /// <para>The time at which the message was posted.</para>
    /// </summary>
    internal uint time;

    /// <summary>
    /// <para>Type: <b><see cref="System.Drawing.Point">POINT</see></b></para>
    /// <para>The cursor position, in screen coordinates, when the message was posted.</para>
    /// </summary>
    internal global::System.Drawing.Point pt;
}
