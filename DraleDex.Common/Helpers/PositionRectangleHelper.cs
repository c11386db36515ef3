/*
 * Clips one rectangle to another: the result starts at the larger origin and ends at the nearer
 * far edge on each axis.
 */
using DraleDex.UIAccess.Common.Model;

namespace DraleDex.Common.Helpers;

public static class PositionRectangleHelper
{
    public static PositionRectangle LimitToOuterRectangle(this PositionRectangle inner, PositionRectangle outer)
    {
        // Example: inner X 5, Width 20 and outer X 0, Width 15 give X 5 and Width 15 - 5 = 10.
        return new PositionRectangle
        {
            X = inner.X > outer.X ? inner.X : outer.X,
            Y = inner.Y > outer.Y ? inner.Y : outer.Y,
            Height = outer.Y + outer.Height > inner.Y + inner.Height
                ? inner.Y + inner.Height - (inner.Y > outer.Y ? inner.Y : outer.Y)
                : outer.Y + outer.Height - (inner.Y > outer.Y ? inner.Y : outer.Y),
            Width = outer.X + outer.Width > inner.X + inner.Width
                ? inner.X + inner.Width - (inner.X > outer.X ? inner.X : outer.X)
                : outer.X + outer.Width - (inner.X > outer.X ? inner.X : outer.X)
        };
    }
}
