using System.Collections.Generic;
using DraleDex.UIAccess.Common.Model;

namespace DraleDex.ViewModels.FloatingWidget.Model.SnapPoints
{
    /// <summary>
    /// Default snap point provider that returns four corner-based snap points.
    /// Sticks to 4 snap points for simplicity.
    /// </summary>
    public class DefaultCornerSnapPointProvider : ISnapPointProvider
    {
        public List<SnapPoint> GetSnapPoints(PositionRectangle textFieldBounds)
        {
            // Return all four corner snap points with default IDs
            return new List<SnapPoint>
            {
                new CornerSnapPoint(CornerSnapPoint.CornerPosition.TopLeft, "TopLeft"),
                new CornerSnapPoint(CornerSnapPoint.CornerPosition.TopRight, "TopRight"),
                new CornerSnapPoint(CornerSnapPoint.CornerPosition.BottomLeft, "BottomLeft"),
                new CornerSnapPoint(CornerSnapPoint.CornerPosition.BottomRight, "BottomRight")
            };
        }
    }
}
