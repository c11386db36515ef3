using System;
using System.Drawing;
using System.Runtime.InteropServices;
using DraleDex.WindowsApi.Models;
using NLog;

namespace DraleDex.WindowsApi;

/// <summary>
/// Window styles and screen geometry for the overlay windows. Coordinates are physical pixels.
/// </summary>
public static class WindowTools
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Keeps the window out of Alt+Tab and the taskbar (tool window).
    /// </summary>
    public static void HideWindowFromAltTab(IntPtr hwnd)
    {
        var style = (long)NativeMethods.GetWindowLongPtr(hwnd, NativeMethods.GWL_EXSTYLE);
        style = (style | NativeMethods.WS_EX_TOOLWINDOW) & ~NativeMethods.WS_EX_APPWINDOW;
        NativeMethods.SetWindowLongPtr(hwnd, NativeMethods.GWL_EXSTYLE, new IntPtr(style));
    }

    /// <summary>
    /// Clicking the window doesn't activate it, so the user's app keeps the focus.
    /// </summary>
    public static void PreventWindowActivation(IntPtr hwnd)
    {
        var style = (long)NativeMethods.GetWindowLongPtr(hwnd, NativeMethods.GWL_EXSTYLE);
        NativeMethods.SetWindowLongPtr(hwnd, NativeMethods.GWL_EXSTYLE, new IntPtr(style | NativeMethods.WS_EX_NOACTIVATE));
    }

    /// <summary>
    /// Mouse input passes through the window to the one below (click-through).
    /// </summary>
    public static void MakeWindowTransparent(IntPtr hwnd)
    {
        var style = (long)NativeMethods.GetWindowLongPtr(hwnd, NativeMethods.GWL_EXSTYLE);
        NativeMethods.SetWindowLongPtr(hwnd, NativeMethods.GWL_EXSTYLE,
            new IntPtr(style | NativeMethods.WS_EX_TRANSPARENT | NativeMethods.WS_EX_LAYERED));
    }

    public static Point? GetCursorPosition()
    {
        return NativeMethods.GetCursorPos(out var point) ? new Point(point.X, point.Y) : null;
    }

    /// <summary>
    /// Scale of the window's monitor (1.0 at 96 DPI).
    /// </summary>
    public static double GetDpiScale(IntPtr hwnd)
    {
        var dpi = hwnd == IntPtr.Zero ? 0 : NativeMethods.GetDpiForWindow(hwnd);
        return dpi == 0 ? GetDpiScale() : dpi / 96.0;
    }

    /// <summary>
    /// Scale of the system DPI (1.0 at 96 DPI).
    /// </summary>
    public static double GetDpiScale()
    {
        var dpi = NativeMethods.GetDpiForSystem();
        return dpi == 0 ? 1.0 : dpi / 96.0;
    }

    public static MonitorBounds GetMonitorBoundsFromPoint(int x, int y)
    {
        var monitor = NativeMethods.MonitorFromPoint(new NativeMethods.POINT { X = x, Y = y }, NativeMethods.MONITOR_DEFAULTTONEAREST);
        var info = new NativeMethods.MONITORINFO { cbSize = Marshal.SizeOf<NativeMethods.MONITORINFO>() };
        if (!NativeMethods.GetMonitorInfo(monitor, ref info))
        {
            Logger.Warn($"GetMonitorInfo failed for point ({x},{y})");
            return default;
        }

        var rect = info.rcMonitor;
        return new MonitorBounds(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
    }

    /// <summary>
    /// Working area (without the taskbar) of the monitor the window is on.
    /// </summary>
    public static System.Windows.Rect GetWorkingArea(IntPtr hwnd)
    {
        var monitor = NativeMethods.MonitorFromWindow(hwnd, NativeMethods.MONITOR_DEFAULTTONEAREST);
        var info = new NativeMethods.MONITORINFO { cbSize = Marshal.SizeOf<NativeMethods.MONITORINFO>() };
        if (!NativeMethods.GetMonitorInfo(monitor, ref info))
        {
            Logger.Warn("GetMonitorInfo failed for the window's monitor");
            return System.Windows.Rect.Empty;
        }

        var rect = info.rcWork;
        return new System.Windows.Rect(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
    }

    /// <summary>
    /// Working area of the primary monitor.
    /// </summary>
    public static NativeMethods.Rect GetWorkingArea()
    {
        var rect = new NativeMethods.Rect();
        if (!NativeMethods.SystemParametersInfo(NativeMethods.SPI_GETWORKAREA, 0, ref rect, 0))
        {
            Logger.Warn("SystemParametersInfo(SPI_GETWORKAREA) failed");
        }

        return rect;
    }
}
