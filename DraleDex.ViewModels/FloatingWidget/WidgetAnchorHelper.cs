using DraleDex.Common.Models.ViewControl;
using DraleDex.UIAccess.Common.Model;
using System.Windows;

namespace DraleDex.ViewModels.FloatingWidget
{
    /// <summary>
    /// Helper class for widget positioning and anchor point calculations.
    /// Converts corner-based anchor positions to a top-left reference point for window positioning.
    /// </summary>
    public static class WidgetAnchorHelper
    {
        // Widget dimensions
        public const double CollapsedWidth = 85;
        public const double Height = 35;
        public const double VerticalOffset = Height;
        public const double HorizontalOffset = Height + 55;

        /// <summary>
        /// Calculates the anchor point on the text field for the given widget alignment corner.
        /// This represents the exact edge point on the text field that the widget will be positioned relative to.
        /// </summary>
        /// <param name="textField">The text field bounds rectangle.</param>
        /// <param name="corner">The widget alignment corner.</param>
        /// <returns>The anchor point on the text field (exact corner coordinates).</returns>
        public static Point GetTextFieldAnchor(PositionRectangle textField, WidgetAlignment corner)
        {
            return corner switch
            {
                WidgetAlignment.TopLeft => new Point((double)textField.X, (double)textField.Y), // Top-left corner
                WidgetAlignment.TopRight => new Point((double)(textField.X + textField.Width), (double)textField.Y), // Top-right corner
                WidgetAlignment.BottomLeft => new Point((double)textField.X, (double)(textField.Y + textField.Height)), // Bottom-left corner
                WidgetAlignment.BottomRight => new Point((double)(textField.X + textField.Width), (double)(textField.Y + textField.Height)), // Bottom-right corner
                _ => new Point((double)textField.X, (double)textField.Y) // Default to top-left
            };
        }

        /// <summary>
        /// Converts the text field anchor point to the widget's top-left position for proper window display.
        /// The widget is positioned so its corner aligns with the text field corner.
        /// </summary>
        /// <param name="textFieldAnchor">The anchor point on the text field.</param>
        /// <param name="corner">The widget alignment corner.</param>
        /// <param name="widgetWidth">Width of the widget window.</param>
        /// <returns>Top-left position where the widget window should be placed.</returns>
        public static Point GetWidgetTopLeft(Point textFieldAnchor, WidgetAlignment corner, double widgetWidth = CollapsedWidth)
        {
            return corner switch
            {
                WidgetAlignment.TopLeft => new Point(
                    textFieldAnchor.X - HorizontalOffset,
                    textFieldAnchor.Y),

                WidgetAlignment.TopRight => new Point(
                    textFieldAnchor.X - (HorizontalOffset / 2),
                    textFieldAnchor.Y),

                WidgetAlignment.BottomLeft => new Point(
                    textFieldAnchor.X - HorizontalOffset,
                    textFieldAnchor.Y - VerticalOffset),

                WidgetAlignment.BottomRight => new Point(
                    textFieldAnchor.X - (HorizontalOffset / 2),
                    textFieldAnchor.Y - VerticalOffset),

                _ => textFieldAnchor
            };
        }

        /// <summary>
        /// Combines anchor point calculation with top-left conversion.
        /// Calculates where the widget window should be positioned so its corner aligns with the text field corner.
        /// </summary>
        /// <param name="textField">The text field bounds rectangle.</param>
        /// <param name="corner">The widget alignment corner.</param>
        /// <param name="widgetWidth">Width of the widget window.</param>
        /// <returns>Top-left position where the widget window should be placed.</returns>
        public static Point CalculateWidgetPosition(PositionRectangle textField, WidgetAlignment corner, double widgetWidth = CollapsedWidth)
        {
            var anchorPoint = GetTextFieldAnchor(textField, corner);
            return GetWidgetTopLeft(anchorPoint, corner, widgetWidth);
        }
    }
}
