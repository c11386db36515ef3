using DraleDex.UIAccess.Common.Model;

namespace DraleDex.UIAccess.Helpers
{
    /// <summary>
    /// Caret-rectangle derivation from a UIA TextPattern's
    /// per-character bounding-rect stream.  Pure, side-effect-free
    /// arithmetic kept separate from the COM enumeration that feeds it.
    /// <para>
    /// Reduces a flat double[] of [x, y, w, h] entries plus the mouse
    /// position to one 0-width caret rectangle, or null when the
    /// array's length doesn't divide evenly into 4-double entries.
    /// Picks whichever end of the range (first char vs last char) is
    /// closer to the mouse, then returns that char's leading edge
    /// (first-char pick) or trailing edge (last-char pick) as a
    /// 0-width PositionRectangle.
    /// </para>
    /// </summary>
    internal static class TextPatternBoundingRectsHelper
    {
        /// <summary>
        /// Reduce <paramref name="fullBounds"/> (the flat
        /// <c>GetBoundingRectangles</c> result, [x, y, w, h] per
        /// character) plus <paramref name="mousePhysical"/> (the
        /// mouse position) to the single 0-width caret rectangle, or
        /// null when the array's length isn't a positive multiple of 4.
        /// </summary>
        internal static CaretFromQuadsResult? TryGetCaretFromQuads(
            double[] fullBounds, System.Drawing.Point mousePhysical)
        {
            // Returns null (no guessing) if the array isn't a positive
            // multiple of 4.
            if (fullBounds is null || fullBounds.Length < 4 || fullBounds.Length % 4 != 0)
            {
                return null;
            }

            var lastIndex = fullBounds.Length - 4;
            // First char's leading edge (x = left) and vertical center.
            var firstLeadingX = fullBounds[0];
            var firstCenterY = fullBounds[1] + (fullBounds[3] / 2.0);
            // Last char's trailing edge (x = right = x + w) and vertical center.
            var lastTrailingX = fullBounds[lastIndex] + fullBounds[lastIndex + 2];
            var lastCenterY = fullBounds[lastIndex + 1] + (fullBounds[lastIndex + 3] / 2.0);

            // Squared distances only — a single comparison pair.
            var distSqToFirst = ((mousePhysical.X - firstLeadingX) * (mousePhysical.X - firstLeadingX))
                              + ((mousePhysical.Y - firstCenterY) * (mousePhysical.Y - firstCenterY));
            var distSqToLast = ((mousePhysical.X - lastTrailingX) * (mousePhysical.X - lastTrailingX))
                             + ((mousePhysical.Y - lastCenterY) * (mousePhysical.Y - lastCenterY));

            // First-char-leading when the first char is nearer (or equally
            // near), else last-char-trailing.
            bool isAtStart = distSqToFirst <= distSqToLast;
            var caretRect = isAtStart
                ? new PositionRectangle
                  {
                      X      = (int)fullBounds[0],
                      Y      = (int)fullBounds[1],
                      Width  = 0,
                      Height = (int)fullBounds[3],
                  }
                : new PositionRectangle
                  {
                      X      = (int)(fullBounds[lastIndex] + fullBounds[lastIndex + 2]),
                      Y      = (int)fullBounds[lastIndex + 1],
                      Width  = 0,
                      Height = (int)fullBounds[lastIndex + 3],
                  };
            return new CaretFromQuadsResult(caretRect, isAtStart);
        }

        /// <summary>
        /// The reduced caret rectangle plus which end of the range was
        /// picked, so callers can branch on "at start vs at end" without
        /// re-deriving the comparison.
        /// </summary>
        internal readonly record struct CaretFromQuadsResult(
            PositionRectangle CaretRect,
            bool IsAtStart);
    }
}
