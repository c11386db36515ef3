/*
 * Converts a PositionRectangle into a System.Drawing.Rectangle, copying X, Y, Width and Height
 * field for field.
 */
using System.Drawing;
using DraleDex.UIAccess.Common.Model;

namespace DraleDex.UIAccess.Common.Extensions;

public static class RectangleExtension
{
    public static Rectangle ToRectangle(this PositionRectangle rectangle) =>
        new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
}
