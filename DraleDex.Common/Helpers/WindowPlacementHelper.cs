using System.Windows;

namespace DraleDex.Common.Helpers;

public static class WindowPlacementHelper
{
    /// <summary>
    /// Places the window beside the target window: on its right if it fits in the work area, else on its left,
    /// top-aligned with the target and kept inside the work area.
    /// </summary>
    public static void PlaceNearTarget(Window window, Window target)
    {
        var workArea = SystemParameters.WorkArea;
        var width = double.IsNaN(window.Width) ? window.ActualWidth : window.Width;
        var height = double.IsNaN(window.Height) ? window.ActualHeight : window.Height;

        var left = target.Left + target.ActualWidth;
        if (left + width > workArea.Right)
            left = target.Left - width;

        window.Left = Math.Max(workArea.Left, Math.Min(left, workArea.Right - width));
        window.Top = Math.Max(workArea.Top, Math.Min(target.Top, workArea.Bottom - height));
    }
}
