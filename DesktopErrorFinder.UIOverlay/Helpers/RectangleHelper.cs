/*
 * Extension that copies a PositionRectangle's X, Y, Width and Height unchanged into a
 * System.Drawing.Rectangle.
 */
using System.Drawing;
using DraleDex.UIAccess.Common.Model;

namespace DesktopErrorFinder.UIOverlay.Helpers;

internal static class RectangleHelper
{
    internal static Rectangle ToRectangle(this PositionRectangle rectangle)
    {
        return new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
    }
}
