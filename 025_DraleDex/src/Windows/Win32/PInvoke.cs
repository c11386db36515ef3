using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32;

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.298+e4a7320acd.RR")]
internal static class PInvoke
{
    /// <inheritdoc href="https://learn.microsoft.com/windows/win32/winmsg/wm-null"/>
    internal const uint WM_NULL = 0x0000;

    /// <inheritdoc href="https://learn.microsoft.com/windows/win32/winmsg/wm-quit"/>
    internal const uint WM_QUIT = 0x0012;

    /// <inheritdoc href="https://learn.microsoft.com/windows/win32/api/handleapi/nf-handleapi-closehandle"/>
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [SupportedOSPlatform("windows5.0")]
    [DllImport("KERNEL32.dll", EntryPoint = "CloseHandle", ExactSpelling = true, PreserveSig = true, SetLastError = true)]
    internal static extern BOOL CloseHandle(HANDLE hObject);

    /// <inheritdoc href="https://learn.microsoft.com/windows/win32/api/processthreadsapi/nf-processthreadsapi-getcurrentthreadid"/>
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [SupportedOSPlatform("windows5.1.2600")]
    [DllImport("KERNEL32.dll", EntryPoint = "GetCurrentThreadId", ExactSpelling = true, PreserveSig = true)]
    internal static extern uint GetCurrentThreadId();

    /// <inheritdoc href="https://learn.microsoft.com/windows/win32/api/winuser/nf-winuser-registerwindowmessagew"/>
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [SupportedOSPlatform("windows5.0")]
    [DllImport("USER32.dll", EntryPoint = "RegisterWindowMessageW", ExactSpelling = true, SetLastError = true)]
    internal static extern unsafe uint RegisterWindowMessage(PCWSTR lpString);

    /// <summary>
    /// Used by <see cref="RegisterWindowMessage(PCWSTR)"/>.
    /// </summary>
    /// <inheritdoc cref="RegisterWindowMessage(PCWSTR)"/>
    [SupportedOSPlatform("windows5.0")]
    [OverloadResolutionPriority(1)]
    internal static unsafe uint RegisterWindowMessage(string lpString)
    {
        fixed (char* lpStringLocal = lpString)
        {
            return RegisterWindowMessage((PCWSTR)lpStringLocal);
        }
    }

    /// <inheritdoc href="https://learn.microsoft.com/windows/win32/api/winuser/nf-winuser-postthreadmessagew"/>
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [SupportedOSPlatform("windows5.0")]
    [DllImport("USER32.dll", EntryPoint = "PostThreadMessageW", ExactSpelling = true, SetLastError = true)]
    internal static extern BOOL PostThreadMessage(uint idThread, uint Msg, WPARAM wParam, LPARAM lParam);

    /// <inheritdoc href="https://learn.microsoft.com/windows/win32/api/winuser/nf-winuser-getmessagew"/>
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [SupportedOSPlatform("windows5.0")]
    [DllImport("USER32.dll", EntryPoint = "GetMessageW", ExactSpelling = true, SetLastError = true)]
    internal static extern unsafe BOOL GetMessage(MSG* lpMsg, [Optional] HWND hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

    /// <summary>
    /// Used by <see cref="GetMessage(MSG*, HWND, uint, uint)"/>.
    /// </summary>
    /// <inheritdoc cref="GetMessage(MSG*, HWND, uint, uint)"/>
    [SupportedOSPlatform("windows5.0")]
    [OverloadResolutionPriority(1)]
    internal static unsafe BOOL GetMessage(out MSG lpMsg, [Optional] HWND hWnd, uint wMsgFilterMin, uint wMsgFilterMax)
    {
        fixed (MSG* lpMsgLocal = &lpMsg)
        {
            return GetMessage(lpMsgLocal, hWnd, wMsgFilterMin, wMsgFilterMax);
        }
    }

    /// <inheritdoc href="https://learn.microsoft.com/windows/win32/api/winuser/nf-winuser-peekmessagew"/>
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [SupportedOSPlatform("windows5.0")]
    [DllImport("USER32.dll", EntryPoint = "PeekMessageW", ExactSpelling = true, PreserveSig = true)]
    internal static extern unsafe BOOL PeekMessage(MSG* lpMsg, [Optional] HWND hWnd, uint wMsgFilterMin, uint wMsgFilterMax, PEEK_MESSAGE_REMOVE_TYPE wRemoveMsg);

    /// <summary>
    /// Used by <see cref="PeekMessage(MSG*, HWND, uint, uint, PEEK_MESSAGE_REMOVE_TYPE)"/>.
    /// </summary>
    /// <inheritdoc cref="PeekMessage(MSG*, HWND, uint, uint, PEEK_MESSAGE_REMOVE_TYPE)"/>
    [SupportedOSPlatform("windows5.0")]
    [OverloadResolutionPriority(1)]
    internal static unsafe BOOL PeekMessage(out MSG lpMsg, [Optional] HWND hWnd, uint wMsgFilterMin, uint wMsgFilterMax, PEEK_MESSAGE_REMOVE_TYPE wRemoveMsg)
    {
        fixed (MSG* lpMsgLocal = &lpMsg)
        {
            return PeekMessage(lpMsgLocal, hWnd, wMsgFilterMin, wMsgFilterMax, wRemoveMsg);
        }
    }

    /// <inheritdoc href="https://learn.microsoft.com/windows/win32/api/winuser/nf-winuser-translatemessage"/>
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [SupportedOSPlatform("windows5.0")]
    [DllImport("USER32.dll", EntryPoint = "TranslateMessage", ExactSpelling = true)]
    internal static extern unsafe BOOL TranslateMessage(MSG* lpMsg);

    /// <summary>
    /// Used by <see cref="TranslateMessage(MSG*)"/>.
    /// </summary>
    /// <inheritdoc cref="TranslateMessage(MSG*)"/>
    [SupportedOSPlatform("windows5.0")]
    [OverloadResolutionPriority(1)]
    internal static unsafe BOOL TranslateMessage(in MSG lpMsg)
    {
        fixed (MSG* lpMsgLocal = &lpMsg)
        {
            return TranslateMessage(lpMsgLocal);
        }
    }

    /// <inheritdoc href="https://learn.microsoft.com/windows/win32/api/winuser/nf-winuser-dispatchmessagew"/>
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [SupportedOSPlatform("windows5.0")]
    [DllImport("USER32.dll", EntryPoint = "DispatchMessageW", ExactSpelling = true)]
    internal static extern unsafe LRESULT DispatchMessage(MSG* lpMsg);

    /// <summary>
    /// Used by <see cref="DispatchMessage(MSG*)"/>.
    /// </summary>
    /// <inheritdoc cref="DispatchMessage(MSG*)"/>
    [SupportedOSPlatform("windows5.0")]
    [OverloadResolutionPriority(1)]
    internal static unsafe LRESULT DispatchMessage(in MSG lpMsg)
    {
        fixed (MSG* lpMsgLocal = &lpMsg)
        {
            return DispatchMessage(lpMsgLocal);
        }
    }

    /// <inheritdoc href="https://learn.microsoft.com/windows/win32/api/winuser/nf-winuser-unhookwindowshookex"/>
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [SupportedOSPlatform("windows5.0")]
    [DllImport("USER32.dll", EntryPoint = "UnhookWindowsHookEx", ExactSpelling = true, SetLastError = true)]
    internal static extern BOOL UnhookWindowsHookEx(HHOOK hhk);
}
