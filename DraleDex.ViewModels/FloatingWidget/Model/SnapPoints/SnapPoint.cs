using System;
using System.Windows;
using DraleDex.UIAccess.Common.Model;

namespace DraleDex.ViewModels.FloatingWidget.Model.SnapPoints
{
    /// <summary>
    /// Represents a snap point for docking the floating widget window.
    /// Each snap point has an ID and can calculate its position based on text field bounds.
    /// Provider-agnostic implementation that works for any snap point arrangement.
    /// </summary>
    public abstract class SnapPoint
    {
        /// <summary>
        /// Gets the unique identifier for this snap point.
        /// </summary>
        public string Id { get; protected set; }

        /// <summary>
        /// Gets the display name for this snap point (for debugging/logging).
        /// Can be overridden by subclasses to provide meaningful names.
        /// </summary>
        public virtual string DisplayName => Id;

        /// <summary>
        /// Initializes a new instance of the <see cref="SnapPoint"/> class.
        /// </summary>
        /// <param name="id">Unique identifier for this snap point.</param>
        protected SnapPoint(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Snap point ID must not be null or empty.", nameof(id));
            }

            Id = id;
        }

        /// <summary>
        /// Calculates the exact position where the widget window should be located for this snap point.
        /// </summary>
        /// <param name="textFieldBounds">The text field bounds rectangle.</param>
        /// <param name="widgetWidth">The expanded widget window width.</param>
        /// <param name="widgetHeight">The widget window height.</param>
        /// <param name="workingArea">The screen working area to clamp the position within.</param>
        /// <returns>The widget window top-left position that achieves this snap point.</returns>
        public abstract Point CalculatePosition(PositionRectangle textFieldBounds, double widgetWidth, double widgetHeight, Rect? workingArea = null);

        /// <summary>
        /// Gets visual information for displaying this snap point (optional).
        /// Can be overridden by subclasses to provide custom visuals.
        /// </summary>
        /// <returns>Visual information or null if custom visuals are not needed.</returns>
        public virtual SnapPointVisuals? GetVisuals()
        {
            return SnapPointVisuals.Default;
        }

        /// <summary>
        /// Calculates the Euclidean distance between a widget position and this snap point.
        /// </summary>
        /// <param name="currentPosition">The current widget position.</param>
        /// <param name="textFieldBounds">The text field bounds rectangle.</param>
        /// <param name="widgetWidth">The widget window width.</param>
        /// <param name="widgetHeight">The widget window height.</param>
        /// <param name="workingArea">The screen working area.</param>
        /// <returns>The Euclidean distance to this snap point.</returns>
        public virtual double CalculateDistance(Point currentPosition, PositionRectangle textFieldBounds, double widgetWidth, double widgetHeight, Rect? workingArea = null)
        {
            var snapPosition = CalculatePosition(textFieldBounds, widgetWidth, widgetHeight, workingArea);
            double deltaX = currentPosition.X - snapPosition.X;
            double deltaY = currentPosition.Y - snapPosition.Y;
            return Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
        }

        /// <summary>
        /// Gets the snap capture radius for auto-docking.
        /// Widget aligns when within this distance from snap point.
        /// </summary>
        /// <param name="textFieldBounds">The text field bounds rectangle (for dynamic calculation).</param>
        /// <param name="widgetWidth">The widget width (for dynamic calculation).</param>
        /// <param name="widgetHeight">The widget height (for dynamic calculation).</param>
        /// <returns>The snap capture radius in points.</returns>
        public virtual double GetSnapCaptureRadius(PositionRectangle textFieldBounds, double widgetWidth, double widgetHeight)
        {
            return 50.0; // Default for corner snap points
        }

        /// <summary>
        /// Determines if this snap point is within capture range of the current widget position.
        /// </summary>
        /// <param name="currentPosition">The current widget position.</param>
        /// <param name="textFieldBounds">The text field bounds rectangle.</param>
        /// <param name="widgetWidth">The widget window width.</param>
        /// <param name="widgetHeight">The widget window height.</param>
        /// <param name="workingArea">The screen working area.</param>
        /// <returns>True if within capture range; otherwise false.</returns>
        public bool IsWithinCaptureRange(Point currentPosition, PositionRectangle textFieldBounds, double widgetWidth, double widgetHeight, Rect? workingArea = null)
        {
            double distance = CalculateDistance(currentPosition, textFieldBounds, widgetWidth, widgetHeight, workingArea);
            double radius = GetSnapCaptureRadius(textFieldBounds, widgetWidth, widgetHeight);
            return distance <= radius;
        }
    }
}
