using System;
using System.Windows;
using DraleDex.UIAccess.Common.Model;

namespace DraleDex.ViewModels.FloatingWidget.Model.SnapPoints
{
    /// <summary>
    /// Represents a corner-based snap point for floating widget positioning.
    /// Default implementation for 4-corner snap points.
    /// </summary>
    public class CornerSnapPoint : SnapPoint
    {
        /// <summary>
        /// Gets or sets the corner position type.
        /// </summary>
        public CornerPosition Corner { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CornerSnapPoint"/> class.
        /// </summary>
        /// <param name="corner">The corner position type.</param>
        /// <param name="id">Optional custom ID. If null, uses default for corner type.</param>
        public CornerSnapPoint(CornerPosition corner, string? id = null)
            : base(id ?? $"Corner_{corner}")
        {
            Corner = corner;
        }

        public override string DisplayName => Corner switch
        {
            CornerPosition.TopLeft => "Top Left",
            CornerPosition.TopRight => "Top Right",
            CornerPosition.BottomLeft => "Bottom Left",
            CornerPosition.BottomRight => "Bottom Right",
            _ => Id
        };

        /// <summary>
        /// Calculates the exact position where the widget window should be located for this corner.
        /// Uses the widget's vertical and horizontal offsets relative to the text field edges.
        /// </summary>
        /// <param name="textFieldBounds">The text field bounds rectangle.</param>
        /// <param name="widgetWidth">The expanded widget window width.</param>
        /// <param name="widgetHeight">The widget window height.</param>
        /// <param name="workingArea">The screen working area to clamp the position within.</param>
        /// <returns>The widget window top-left position that achieves this snap point.</returns>
        public override Point CalculatePosition(PositionRectangle textFieldBounds, double widgetWidth, double widgetHeight, Rect? workingArea = null)
        {
            // Calculate vertical offset using VerticalOffset
            double yOffset = Corner switch
            {
                CornerPosition.TopLeft or CornerPosition.TopRight => textFieldBounds.Y,
                CornerPosition.BottomLeft or CornerPosition.BottomRight => textFieldBounds.Y + textFieldBounds.Height - WidgetAnchorHelper.VerticalOffset,
                _ => 0
            };

            // Calculate horizontal offset using HorizontalOffset
            double xOffset = Corner switch
            {
                // Left positions align to left field edge
                CornerPosition.TopLeft or CornerPosition.BottomLeft
                    => textFieldBounds.X - WidgetAnchorHelper.HorizontalOffset,
                // Right positions align to right field edge
                CornerPosition.TopRight or CornerPosition.BottomRight
                    => (textFieldBounds.X + textFieldBounds.Width) - (WidgetAnchorHelper.HorizontalOffset / 2),
                _ => 0
            };

            // Clamp the widget window position within the working area margins.
            // Y margin = VerticalOffset (35) at the top of the working area.
            // X margin = HorizontalOffset (90) on both sides of the working area.
            if (workingArea.HasValue)
            {
                var workingRect = workingArea.Value;

                double marginY = WidgetAnchorHelper.VerticalOffset;
                double topBound = workingRect.Top + marginY;
                double bottomBound = workingRect.Bottom;
                double minY = Math.Min(topBound, bottomBound);
                double maxY = Math.Max(topBound, bottomBound);
                yOffset = Math.Clamp(yOffset, minY, maxY);

                double marginX = WidgetAnchorHelper.HorizontalOffset;
                double leftBound = workingRect.Left + marginX;
                double rightBound = workingRect.Right - marginX;
                double minX = Math.Min(leftBound, rightBound);
                double maxX = Math.Max(leftBound, rightBound);
                xOffset = Math.Clamp(xOffset, minX, maxX);
            }

            return new Point(xOffset, yOffset);
        }


        /// <summary>
        /// Defines the four corner positions.
        /// </summary>
        public enum CornerPosition
        {
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }
    }
}
