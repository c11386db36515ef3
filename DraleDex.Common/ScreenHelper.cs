using System.Drawing;
using DraleDex.UIAccess.Common.Model;

namespace DraleDex.Common;

/// <summary>
/// Converts physical screen pixels (UI Automation, Win32, the core checker) into the device-independent
/// units of the overlay windows. The overlay sets its DPI when it is shown and when the DPI changes.
/// </summary>
public static class ScreenHelper
{
    public static double OverlayPixelsPerInchX { get; set; } = 96;
    public static double OverlayPixelsPerInchY { get; set; } = 96;

    private static int ScaleX(int value) => (int)Math.Round(value * 96.0 / OverlayPixelsPerInchX);
    private static int ScaleY(int value) => (int)Math.Round(value * 96.0 / OverlayPixelsPerInchY);

    public static double ScaleForDpi(double value) => value * 96.0 / OverlayPixelsPerInchY;

    public static Point ScaleForDpi(Point point) => new(ScaleX(point.X), ScaleY(point.Y));

    public static Rectangle ScaleForDpi(Rectangle rectangle) =>
        new(ScaleX(rectangle.X), ScaleY(rectangle.Y), ScaleX(rectangle.Width), ScaleY(rectangle.Height));

    public static Rectangle ScaleToScreenDpi(Rectangle rectangle) => ScaleForDpi(rectangle);

    public static PositionRectangle ScaleToScreenDpi(PositionRectangle rectangle) => new()
    {
        X = ScaleX(rectangle.X),
        Y = ScaleY(rectangle.Y),
        Width = ScaleX(rectangle.Width),
        Height = ScaleY(rectangle.Height)
    };
}
