using DraleDex.Common.Models.ViewControl;
using DraleDex.UIAccess.Common.Model;
using DraleDex.ViewModels.FloatingWidget.Model.SnapPoints;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DraleDex.ViewModels.FloatingWidget.Helpers
{
    /// <summary>
    /// Helper class for snap point calculations and queries.
    /// </summary>
    public static class SnapPointHelper
    {
        /// <summary>
        /// Distance threshold to determine if snap points are "close" (grouped together).
        /// </summary>
        public const double DefaultMinDistanceBetweenSnapPoints = 45.0;

        /// <summary>
        /// Calculates the closest snap point alignment for a widget at a given position.
        /// </summary>
        /// <param name="widgetTopLeft">Widget's top-left position.</param>
        /// <param name="textFieldBounds">Text field bounds rectangle.</param>
        /// <param name="widgetWidth">Widget width.</param>
        /// <param name="widgetHeight">Widget height.</param>
        /// <param name="workingArea">Screen working area.</param>
        /// <returns>The WidgetAlignment for the closest snap point.</returns>
        public static WidgetAlignment GetClosestAlignment(
            Point widgetTopLeft,
            PositionRectangle textFieldBounds,
            double widgetWidth,
            double widgetHeight,
            Rect? workingArea = null)
        {
            // Pair each alignment with its corner snap point
            var snapPoints = new List<(WidgetAlignment alignment, CornerSnapPoint snapPoint)>
            {
                (WidgetAlignment.TopLeft, new CornerSnapPoint(CornerSnapPoint.CornerPosition.TopLeft)),
                (WidgetAlignment.TopRight, new CornerSnapPoint(CornerSnapPoint.CornerPosition.TopRight)),
                (WidgetAlignment.BottomLeft, new CornerSnapPoint(CornerSnapPoint.CornerPosition.BottomLeft)),
                (WidgetAlignment.BottomRight, new CornerSnapPoint(CornerSnapPoint.CornerPosition.BottomRight))
            };

            var closestAlignment = WidgetAlignment.BottomRight;
            double minDistance = double.MaxValue;

            foreach (var (alignment, snapPoint) in snapPoints)
            {
                var targetPosition = snapPoint.CalculatePosition(textFieldBounds, widgetWidth, widgetHeight, workingArea);
                var distance = CalculateEuclideanDistance(widgetTopLeft, targetPosition);

                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestAlignment = alignment;
                }
            }

            return closestAlignment;
        }

        /// <summary>
        /// Gets the snap point ID for a given alignment (for providers that use IDs).
        /// </summary>
        /// <param name="alignment">The widget alignment.</param>
        /// <returns>The snap point ID.</returns>
        public static string GetSnapPointIdForAlignment(WidgetAlignment alignment)
        {
            // Default provider uses Id property as corner name
            return alignment.ToString();
        }

        /// <summary>
        /// Finds the closest snap point from a list.
        /// </summary>
        /// <param name="snapPoints">The snap points to search.</param>
        /// <param name="currentPosition">Current widget position.</param>
        /// <param name="textFieldBounds">Text field bounds rectangle.</param>
        /// <param name="widgetWidth">Widget width.</param>
        /// <param name="widgetHeight">Widget height.</param>
        /// <param name="workingArea">Screen working area.</param>
        /// <returns>The closest snap point, or null if no snap points.</returns>
        public static SnapPoint? FindClosestSnapPoint(
            List<SnapPoint> snapPoints,
            Point currentPosition,
            PositionRectangle textFieldBounds,
            double widgetWidth,
            double widgetHeight,
            Rect? workingArea = null)
        {
            if (snapPoints.Count == 0)
            {
                return null;
            }

            return snapPoints.OrderBy(sp => sp.CalculateDistance(
                    currentPosition, textFieldBounds, widgetWidth, widgetHeight, workingArea))
                .FirstOrDefault();
        }

        /// <summary>
        /// Finds all snap points within capture range of current position.
        /// </summary>
        /// <param name="snapPoints">The snap points to check.</param>
        /// <param name="currentPosition">Current widget position.</param>
        /// <param name="textFieldBounds">Text field bounds rectangle.</param>
        /// <param name="widgetWidth">Widget width.</param>
        /// <param name="widgetHeight">Widget height.</param>
        /// <param name="workingArea">Screen working area.</param>
        /// <returns>List of snap points within capture range.</returns>
        public static List<SnapPoint> FindSnapPointsInRange(
            List<SnapPoint> snapPoints,
            Point currentPosition,
            PositionRectangle textFieldBounds,
            double widgetWidth,
            double widgetHeight,
            Rect? workingArea = null)
        {
            return snapPoints.Where(sp => sp.IsWithinCaptureRange(
                    currentPosition, textFieldBounds, widgetWidth, widgetHeight, workingArea))
                .ToList();
        }

        /// <summary>
        /// Determines if a snap point is the closest one to the current position.
        /// </summary>
        /// <param name="snapPoint">The snap point to check.</param>
        /// <param name="snapPoints">All available snap points.</param>
        /// <param name="currentPosition">Current widget position.</param>
        /// <param name="textFieldBounds">Text field bounds rectangle.</param>
        /// <param name="widgetWidth">Widget width.</param>
        /// <param name="widgetHeight">Widget height.</param>
        /// <param name="workingArea">Screen working area.</param>
        /// <returns>True if this snap point is the closest; otherwise false.</returns>
        public static bool IsClosestSnapPoint(
            SnapPoint snapPoint,
            List<SnapPoint> snapPoints,
            Point currentPosition,
            PositionRectangle textFieldBounds,
            double widgetWidth,
            double widgetHeight,
            Rect? workingArea = null)
        {
            var closest = FindClosestSnapPoint(snapPoints, currentPosition, textFieldBounds,
                widgetWidth, widgetHeight, workingArea);
            return closest?.Id == snapPoint.Id;
        }

        /// <summary>
        /// Determines which snap points are overlapping or too close together and should be hidden.
        /// Uses a distance-based approach to group nearby snap points and show only the closest one.
        /// </summary>
        /// <param name="snapPoints">All available snap points.</param>
        /// <param name="currentPosition">Current widget position.</param>
        /// <param name="textFieldBounds">Text field bounds rectangle.</param>
        /// <param name="widgetWidth">Widget width.</param>
        /// <param name="widgetHeight">Widget height.</param>
        /// <param name="minDistanceBetweenSnapPoints">Minimum distance below which snap points are considered "close" (default: 45px).</param>
        /// <param name="workingArea">Screen working area.</param>
        /// <returns>A HashSet of snap point IDs that should be hidden (overlapping with a closer snap point).</returns>
        public static HashSet<string> DetermineHiddenSnapPoints(
            List<SnapPoint>? snapPoints,
            Point currentPosition,
            PositionRectangle textFieldBounds,
            double widgetWidth,
            double widgetHeight,
            double minDistanceBetweenSnapPoints = DefaultMinDistanceBetweenSnapPoints,
            Rect? workingArea = null)
        {
            var hidden = new HashSet<string>();

            if (snapPoints == null || snapPoints.Count <= 1)
            {
                return hidden;
            }

            // Calculate distance from current position to each snap point
            var snapPointInfos = snapPoints
                .Select(sp => new
                {
                    SnapPoint = sp,
                    Position = sp.CalculatePosition(textFieldBounds, widgetWidth, widgetHeight, workingArea),
                    Distance = sp.CalculateDistance(currentPosition, textFieldBounds, widgetWidth, widgetHeight, workingArea)
                })
                .ToList();

            // Group snap points that are close to each other and select only the closest one in each group
            var processed = new HashSet<string>();

            foreach (var snapInfo in snapPointInfos)
            {
                if (processed.Contains(snapInfo.SnapPoint.Id))
                {
                    continue;
                }

                // Find all snap points that are close to this one
                var nearbySnapPoints = snapPointInfos
                    .Where(sp => !processed.Contains(sp.SnapPoint.Id))
                    .Where(sp => CalculateEuclideanDistance(snapInfo.Position, sp.Position) < minDistanceBetweenSnapPoints)
                    .ToList();

                // If there are multiple nearby snap points, hide all except the closest one
                if (nearbySnapPoints.Count > 1)
                {
                    var closestInGroup = nearbySnapPoints.OrderBy(sp => sp.Distance).First();

                    foreach (var sp in nearbySnapPoints)
                    {
                        if (sp.SnapPoint.Id != closestInGroup.SnapPoint.Id)
                        {
                            hidden.Add(sp.SnapPoint.Id);
                        }

                        processed.Add(sp.SnapPoint.Id);
                    }
                }
                else
                {
                    // No nearby snap points, this one is the only candidate
                    processed.Add(snapInfo.SnapPoint.Id);
                }
            }
            return hidden;
        }

        /// <summary>
        /// Calculates the Euclidean distance between two 2D points.
        /// </summary>
        /// <param name="p1">First point.</param>
        /// <param name="p2">Second point.</param>
        /// <returns>The Euclidean distance between the points.</returns>
        private static double CalculateEuclideanDistance(Point p1, Point p2)
        {
            double deltaX = p1.X - p2.X;
            double deltaY = p1.Y - p2.Y;
            return Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
        }
    }
}
