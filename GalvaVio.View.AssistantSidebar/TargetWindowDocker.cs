using System.Runtime.InteropServices;

namespace GalvaVio.View.AssistantSidebar
{
    /// <summary>
    /// Win32 calls on the window the side panel docks to: find it, read and restore its placement,
    /// and move it into the rectangle left of the panel (all in native pixels).
    /// </summary>
    public static class TargetWindowDocker
    {
        private const int SW_RESTORE = 9;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern nint NativeGetForegroundWindow();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindow(nint hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(nint hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsZoomed(nint hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(nint hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(nint hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPos(nint hWnd, nint hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowPlacement(nint hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPlacement(nint hWnd, ref WINDOWPLACEMENT lpwndpl);

        public static nint GetForegroundWindow() => NativeGetForegroundWindow();

        public static bool IsValidWindow(nint hwnd) => hwnd != nint.Zero && IsWindow(hwnd) && IsWindowVisible(hwnd);

        public static bool IsMaximized(nint hwnd) => IsZoomed(hwnd);

        public static WindowSnapshot Capture(nint hwnd)
        {
            var placement = new WINDOWPLACEMENT { length = (uint)Marshal.SizeOf<WINDOWPLACEMENT>() };
            var isValid = GetWindowPlacement(hwnd, ref placement);
            return new WindowSnapshot { Placement = placement, IsValid = isValid };
        }

        public static bool TryGetBounds(nint hwnd, out int x, out int y, out int width, out int height)
        {
            x = y = width = height = 0;
            if (!GetWindowRect(hwnd, out var rect))
                return false;

            x = rect.Left;
            y = rect.Top;
            width = rect.Right - rect.Left;
            height = rect.Bottom - rect.Top;
            return width > 0 && height > 0;
        }

        /// <summary>
        /// Moves the window into the rectangle; a maximized window is restored first, since a
        /// maximized window ignores moves.
        /// </summary>
        public static bool DockToRect(nint hwnd, int x, int y, int width, int height)
        {
            if (IsZoomed(hwnd))
                ShowWindow(hwnd, SW_RESTORE);

            return SetWindowPos(hwnd, nint.Zero, x, y, width, height, SWP_NOZORDER | SWP_NOACTIVATE);
        }

        public static void Restore(nint hwnd, WindowSnapshot snapshot)
        {
            var placement = snapshot.Placement;
            SetWindowPlacement(hwnd, ref placement);
        }
    }
}
