using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using DraleDex.ViewModels.FloatingWidget.Model.SnapPoints;
using DraleDex.UIAccess.Common.Model;
using System.Windows.Interop;
using DraleDex.WindowsApi;
using System;
using DraleDex.ViewModels.FloatingWidget.Helpers;
using System.Windows.Media.Animation;

namespace DraleDex.View.FloatingWidget;

public partial class SnapGuidesWindow : Window
{
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    private ISnapPointProvider? _snapPointProvider;
    private List<SnapPoint> _currentSnapPoints = new();
    private SnapPoint? _highlightedSnapPoint;
    private Dictionary<string, FrameworkElement> _snapPointShapes = new(); // Track shapes by snap point ID for easy lookup
    private PositionRectangle _textFieldBounds;
    private readonly double _widgetWidth;
    private readonly double _widgetHeight;
    private Rect _workingArea = Rect.Empty; // Store the current monitor's working area for calculations
    private Point _windowOrigin; // Actual top-left of the snap guide window in WPF coordinates

    // Magnetism effect constants
    private const double MaxDistanceForOpacityEffect = 100.0;
    private const double MinDistanceForFullTransparency = 10.0;
    
    // DPI scale of the monitor the window is on
    private double _dpiScale = 1.0;
    
    // Track hidden snap points (not drawn but still returned as valid positions)
    private HashSet<string> _hiddenSnapPointIds = new();
    
    public SnapGuidesWindow(double widgetWidth = 85.0, double widgetHeight = 35.0)
    {
        _widgetWidth = widgetWidth;
        _widgetHeight = widgetHeight;
        InitializeComponent();
    }

    private void Window_SourceInitialized(object sender, EventArgs e)
    {
        // Set window styles after the window handle is created
        IntPtr hWnd = new WindowInteropHelper(this).Handle;
        WindowTools.MakeWindowTransparent(hWnd);
        WindowTools.PreventWindowActivation(hWnd);
    }
    
    public void SetSnapPointProvider(ISnapPointProvider provider)
    {
        _snapPointProvider = provider;
    }
    
    /// <summary>
    /// Gets the cached working area for the current monitor.
    /// Returns Rect.Empty if not yet calculated.
    /// </summary>
    public Rect GetWorkingArea()
    {
        return _workingArea;
    }
    
    public void UpdateForTextFieldPosition(PositionRectangle textFieldBounds)
    {
        bool posChanged = Math.Abs(_textFieldBounds.X - textFieldBounds.X) > 1 ||
                          Math.Abs(_textFieldBounds.Y - textFieldBounds.Y) > 1 ||
                          Math.Abs(_textFieldBounds.Width - textFieldBounds.Width) > 1 ||
                          Math.Abs(_textFieldBounds.Height - textFieldBounds.Height) > 1;
        _textFieldBounds = textFieldBounds;

        if (_snapPointProvider != null)
        {
            // Cache snap points for reliable access during drag operations
            _currentSnapPoints = _snapPointProvider.GetSnapPoints(textFieldBounds);

            // Calculate Working Area
            try
            {
                IntPtr hWnd = new WindowInteropHelper(this).Handle;
                Rect wa = WindowTools.GetWorkingArea(hWnd);
                _workingArea = new Rect(wa.X / _dpiScale, wa.Y / _dpiScale, wa.Width / _dpiScale, wa.Height / _dpiScale);

                // Redraw if geometry changed
                if (posChanged || _snapPointShapes.Count == 0)
                {
                    RedrawGuides();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to fetch working area for snap guides");
                _workingArea = Rect.Empty;
                if (posChanged || _snapPointShapes.Count == 0)
                {
                    RedrawGuides();
                }
            }
        }
    }
    
    public void ShowDragGuides(PositionRectangle textFieldBounds)
    {
        // Resize and position the window to cover the current monitor BEFORE computing snap points
        // so that coordinates are in the new window's WPF space.
        IntPtr hWnd = new WindowInteropHelper(this).Handle;

        // Use a centre point to identify the correct monitor
        double scale = WindowTools.GetDpiScale(hWnd);
        int centreX = (int)((textFieldBounds.X + textFieldBounds.Width  / 2) * scale);
        int centreY = (int)((textFieldBounds.Y + textFieldBounds.Height / 2) * scale);
        var monitorBounds = WindowTools.GetMonitorBoundsFromPoint(centreX, centreY);
        DraleDex.WindowsApi.NativeMethods.SetWindowPos(
            hWnd,
            DraleDex.WindowsApi.NativeMethods.HWND_TOPMOST,
            (int)monitorBounds.Left, (int)monitorBounds.Top,
            (int)monitorBounds.Width, (int)monitorBounds.Height,
            80u); // SWP_NOACTIVATE | SWP_SHOWWINDOW

        // Re-measure DPI after the window has been positioned (different monitors may differ)
        _dpiScale = WindowTools.GetDpiScale(hWnd);
        _windowOrigin = new Point(monitorBounds.Left / _dpiScale, monitorBounds.Top / _dpiScale);

        // Keep WPF positioning in sync for any code that still reads Left/Top directly
        Left   = _windowOrigin.X;
        Top    = _windowOrigin.Y;
        Width  = monitorBounds.Width  / _dpiScale;
        Height = monitorBounds.Height / _dpiScale;

        // Now compute snap points relative to the newly-positioned window
        UpdateForTextFieldPosition(textFieldBounds);

        Visibility = Visibility.Visible;

        // Log the computed snap point positions for diagnostics
        if (_currentSnapPoints.Count > 0)
        {
            string pointsDiag = string.Join(" | ", _currentSnapPoints.Select(sp =>
            {
                var pos = sp.CalculatePosition(textFieldBounds, _widgetWidth, _widgetHeight);
                return $"{sp.Id}:({pos.X:F0},{pos.Y:F0})";
            }));
            Logger.Debug("Snap points: " + pointsDiag);
        }
        else
        {
            Logger.Warn("ShowDragGuides called but no snap points available");
        }
    }

    public void HideDragGuides()
    {
        // Stop any running animations
        foreach (var shape in _snapPointShapes.Values)
        {
            shape.BeginAnimation(OpacityProperty, null);
        }
        
        // Simply hide the window (no animations)
        Visibility = Visibility.Hidden;
        
        // Clear all state
        SnapPointsCanvas.Children.Clear();
        _snapPointShapes.Clear();
        _hiddenSnapPointIds.Clear();
        Logger.Debug("Snap guides hidden");
    }

    /// <summary>
    /// Primary method for updating magnetism effects during drag - uses actual widget position
    /// </summary>
    public void UpdateDragPositionWithWidgetPosition(Point widgetPosition)
    {        
        if (_snapPointProvider == null || _currentSnapPoints.Count == 0)
        {
            Logger.Warn("UpdateDragPositionWithWidgetPosition called but no snap points available");
            return;
        }
        
        // Get the cached working area for the current monitor
        Rect? monitorWorkingArea = !_workingArea.IsEmpty ? _workingArea : (Rect?)null;
        
        // Determine which snap points should be hidden due to clustering
        _hiddenSnapPointIds = SnapPointHelper.DetermineHiddenSnapPoints(
            _currentSnapPoints,
            widgetPosition,
            _textFieldBounds,
            _widgetWidth,
            _widgetHeight,
            45.0,
            monitorWorkingArea);
        
        // Find the closest alignment to the current widget position
        var closestAlignment = SnapPointHelper.GetClosestAlignment(
            widgetPosition, 
            _textFieldBounds, 
            _widgetWidth, 
            _widgetHeight, 
            monitorWorkingArea);
        
        // Find the corresponding snap point for this alignment
        string closestSnapPointId = SnapPointHelper.GetSnapPointIdForAlignment(closestAlignment);
        SnapPoint? closestSnapPoint = _currentSnapPoints.FirstOrDefault(sp => sp.Id == closestSnapPointId);
        
        if (closestSnapPoint == null)
        {
            Logger.Warn("No snap point found for closest alignment {Alignment}", closestAlignment);
            return;
        }
        
        // Calculate the true exact coordinate for the matched snap target
        Point snapPointActualWidgetPos = closestSnapPoint.CalculatePosition(
            _textFieldBounds,
            _widgetWidth,
            _widgetHeight,
            monitorWorkingArea);

        // Calculate geometric distance between the widget and the snap target
        double deltaX = widgetPosition.X - (snapPointActualWidgetPos.X);
        double deltaY = widgetPosition.Y - (snapPointActualWidgetPos.Y);
        double distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                
        Logger.Debug($"Closest snap point {closestSnapPoint.Id} (alignment {closestAlignment}), distance={distance:F1}px");

        // Track which snap point is active and update effects
        if (_highlightedSnapPoint == null || closestSnapPoint.Id != _highlightedSnapPoint.Id)
        {
            Logger.Info($"SNAP POINT CHANGED: " +
                       $"{_highlightedSnapPoint?.Id ?? "None"} -> {closestSnapPoint.Id}");
            
            var previousId = _highlightedSnapPoint?.Id;
            _highlightedSnapPoint = closestSnapPoint;
            
            UpdateHighlightedSnapPoint(previousId, closestSnapPoint.Id);
        }
        
        // Update opacity effects based on actual widget distance to the snap point
        UpdateNearestSnapPointOpacity(closestSnapPoint.Id, distance);
        
        // Draw/hide shapes based on clustering
        UpdateSnapPointVisibilityBasedOnClustering();
    }
    
    private void UpdateSnapPointVisibilityBasedOnClustering()
    {
        try
        {
            foreach (var kvp in _snapPointShapes)
            {
                bool isHidden = _hiddenSnapPointIds.Contains(kvp.Key);
                var shape = kvp.Value;
                
                if (isHidden)
                {
                    // Hide this snap point (due to clustering)
                    shape.BeginAnimation(OpacityProperty, null);
                    shape.Opacity = 0.0;
                }
                else
                {
                    // Show this snap point if not already animating to visibility
                    // (The opacity effects will be applied by UpdateNearestSnapPointOpacity and UpdateHighlightedSnapPoint)
                    if (shape.Opacity <= 0.1) // Only show if currently hidden/faded
                    {
                        // Don't start fading - let the main highlight logic handle it
                        if (kvp.Key != _highlightedSnapPoint?.Id) // Not the target
                        {
                            shape.BeginAnimation(OpacityProperty, null);
                            shape.Opacity = 0.5; // Low alert state
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error updating snap point visibility based on clustering");
        }
    }
    
    /// <summary>
    /// Updates the opacity of only the nearest snap point based on distance (focused magnetism effect)
    /// </summary>
    private void UpdateNearestSnapPointOpacity(string nearestSnapPointId, double distance)
    {
        try
        {
            if (!_snapPointShapes.TryGetValue(nearestSnapPointId, out var shape))
                return;
                
            double newOpacity;
            
            if (distance >= MaxDistanceForOpacityEffect)
            {
                newOpacity = 0.7; // Default low alert state
            }
            else if (distance <= MinDistanceForFullTransparency)
            {
                newOpacity = 0.0; // Fully transparent (hidden) when very close
            }
            else
            {
                // Linear interpolation: farther = more opaque, closer = more transparent
                double distanceRange = distance - MinDistanceForFullTransparency;
                double totalRange = MaxDistanceForOpacityEffect - MinDistanceForFullTransparency;
                newOpacity = (distanceRange / totalRange) * 0.7;
            }
            
            shape.BeginAnimation(OpacityProperty, null); // Stop any running animations
            shape.Opacity = newOpacity;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error updating nearest snap point opacity");
        }
    }

    /// <summary>
    /// Redraws all snap points using current positions. Used when window geometry changes.
    /// </summary>
    private void RedrawGuides()
    {
        try
        {
            // Clear existing shapes and reset state
            SnapPointsCanvas.Children.Clear();
            _snapPointShapes.Clear();
            _hiddenSnapPointIds.Clear();
            _highlightedSnapPoint = null;

            // Create new shapes for each snap point
            foreach (var snapPoint in _currentSnapPoints)
            {
                var shape = CreateSnapPointShape(snapPoint, false);
                shape.BeginAnimation(OpacityProperty, null);
                _snapPointShapes[snapPoint.Id] = shape;
                SnapPointsCanvas.Children.Add(shape);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error redrawing snap guides");
        }
    }

    /// <summary>
    /// Update highlighted snap point with animations
    /// </summary>
    private void UpdateHighlightedSnapPoint(string? previousId, string newId)
    {
        try
        {
            // Shrink and fade previous snap point
            if (previousId != null && _snapPointShapes.TryGetValue(previousId, out var prevShape))
            {
                AnimateSnapPointShrink(prevShape);
            }
            
            // Expand and fade in new snap point
            if (_snapPointShapes.TryGetValue(newId, out var newShape))
            {
                AnimateSnapPointExpand(newShape);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error updating highlighted snap point");
        }
    }
    
    /// <summary>
    /// Create a visual shape for a snap point
    /// </summary>
    private FrameworkElement CreateSnapPointShape(SnapPoint snapPoint, bool isHighlighted)
    {
        try
        {
            // Calculate position (using cached working area)
            Point snapPosition = _workingArea.IsEmpty
                ? snapPoint.CalculatePosition(_textFieldBounds, _widgetWidth, _widgetHeight)
                : snapPoint.CalculatePosition(_textFieldBounds, _widgetWidth, _widgetHeight, _workingArea);

            // Fetch theme brushes from resources
            var brand = Application.Current.TryFindResource("BrandDefault") as SolidColorBrush;
            var brandColor = brand?.Color ?? System.Windows.Media.Color.FromRgb(0x00, 0xC5, 0xA3);
            var dotColor = Color.FromArgb(180, brandColor.R, brandColor.G, brandColor.B);
            
            var stroke = Application.Current.TryFindResource("ForegroundDefault") as SolidColorBrush 
                         ?? Application.Current.TryFindResource("SystemControlForegroundBaseHighBrush") as SolidColorBrush;
            System.Windows.Media.Color strokeColor = stroke?.Color ?? System.Windows.Media.Colors.White;

            double adjustedLeft = snapPosition.X - _windowOrigin.X;
            double adjustedTop = snapPosition.Y - _windowOrigin.Y;

            if (isHighlighted)
            {
                // Create larger pill shape for highlighted snap point
                var rectangle = new Rectangle
                {
                    Width = 85,
                    Height = 24,
                    Fill = new SolidColorBrush(dotColor),
                    Stroke = new SolidColorBrush(strokeColor),
                    StrokeThickness = 2,
                    RadiusX = 12, // Rounded corners
                    RadiusY = 12,
                    Opacity = 0.7,
                    Tag = new Point(adjustedLeft, adjustedTop)
                };
                
                Canvas.SetLeft(rectangle, adjustedLeft);
                Canvas.SetTop(rectangle, adjustedTop);
                return rectangle;
            }
            else
            {
                // Create smaller colored circle for unhighlighted snap point
                var circle = new Ellipse
                {
                    Width = 14,
                    Height = 14,
                    Fill = new SolidColorBrush(dotColor),
                    Stroke = new SolidColorBrush(strokeColor),
                    StrokeThickness = 1.5,
                    Opacity = 0.5,
                    Tag = new Point(adjustedLeft, adjustedTop)
                };
                
                Canvas.SetLeft(circle, adjustedLeft + (85.0 / 2.0) - (14.0 / 2.0));
                Canvas.SetTop(circle, adjustedTop + (24.0 / 2.0) - (14.0 / 2.0));
                return circle;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Error creating snap point shape for {snapPoint.Id}");
            return new Ellipse(); // Return empty ellipse as fallback
        }
    }

    /// <summary>
    /// Animate snap point expanding from circle to pill shape
    /// </summary>
    private void AnimateSnapPointExpand(FrameworkElement shape)
    {
        try
        {
            var stroke = Application.Current.TryFindResource("ForegroundDefault") as SolidColorBrush 
                         ?? Application.Current.TryFindResource("SystemControlForegroundBaseHighBrush") as SolidColorBrush;
            System.Windows.Media.Color strokeColor = stroke?.Color ?? System.Windows.Media.Colors.White;

            // Handle rectangle expansion (unhighlighted -> highlighted)
            if (shape is Rectangle rectTarget)
            {
                rectTarget.Stroke = new SolidColorBrush(strokeColor);
                rectTarget.StrokeThickness = 2;
                
                var snapPosition = (Point)rectTarget.Tag;
                
                // Create smooth expansion animations
                var duration = TimeSpan.FromMilliseconds(200);
                var easing = new CubicEase { EasingMode = EasingMode.EaseOut };
                
                var widthAnimation = new DoubleAnimation
                {
                    From = rectTarget.Width,
                    To = 85,
                    Duration = duration,
                    EasingFunction = easing,
                    FillBehavior = FillBehavior.Stop
                };
                
                var heightAnimation = new DoubleAnimation  
                {
                    From = rectTarget.Height,
                    To = 24,
                    Duration = duration,
                    EasingFunction = easing,
                    FillBehavior = FillBehavior.Stop
                };

                // Animate position
                var xAnimation = new DoubleAnimation
                {
                    From = Canvas.GetLeft(rectTarget),
                    To = snapPosition.X,
                    Duration = duration,
                    EasingFunction = easing,
                    FillBehavior = FillBehavior.Stop
                };

                var yAnimation = new DoubleAnimation
                {
                    From = Canvas.GetTop(rectTarget),
                    To = snapPosition.Y,
                    Duration = duration,
                    EasingFunction = easing,
                    FillBehavior = FillBehavior.Stop
                };

                // Animate opacity
                var opacityAnimation = new DoubleAnimation
                {
                    From = rectTarget.Opacity,
                    To = 0.7, // Low alert state
                    Duration = duration,
                    FillBehavior = FillBehavior.Stop
                };

                // Apply final values before animation completes
                rectTarget.Width = 85;
                rectTarget.Height = 24;
                Canvas.SetLeft(rectTarget, snapPosition.X);
                Canvas.SetTop(rectTarget, snapPosition.Y);
                rectTarget.Opacity = 0.7;

                // Start animations
                rectTarget.BeginAnimation(FrameworkElement.WidthProperty, widthAnimation);
                rectTarget.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);
                rectTarget.BeginAnimation(Canvas.LeftProperty, xAnimation);
                rectTarget.BeginAnimation(Canvas.TopProperty, yAnimation);
                rectTarget.BeginAnimation(OpacityProperty, opacityAnimation);
            }
            // Handle circle expansion (replace with Rectangle, then expand)
            else if (shape is Ellipse circle)
            {
                var parentCanvas = VisualTreeHelper.GetParent(circle) as Canvas;
                if (parentCanvas == null) return;

                double currentLeft = Canvas.GetLeft(circle);
                double currentTop = Canvas.GetTop(circle);

                var brand = Application.Current.TryFindResource("BrandDefault") as SolidColorBrush;
                var brandColor = brand?.Color ?? System.Windows.Media.Color.FromRgb(0x00, 0xC5, 0xA3);
                var dotColor = Color.FromArgb(180, brandColor.R, brandColor.G, brandColor.B);

                // Create a Rectangle matching the circle's current size
                var rectangle = new Rectangle
                {
                    Width = 14,
                    Height = 14,
                    Fill = new SolidColorBrush(dotColor),
                    Stroke = new SolidColorBrush(strokeColor),
                    StrokeThickness = 2,
                    RadiusX = 12,
                    RadiusY = 12,
                    Opacity = 0.5,
                    Tag = circle.Tag
                };

                Canvas.SetLeft(rectangle, currentLeft);
                Canvas.SetTop(rectangle, currentTop);

                // Swap out the Ellipse with the new Rectangle at its exact z-index in the children collection
                int circleIndex = parentCanvas.Children.IndexOf(circle);
                parentCanvas.Children.RemoveAt(circleIndex);
                parentCanvas.Children.Insert(circleIndex, rectangle);

                // Update tracking map to point to the newly instantiated rectangle
                foreach (var kvp in _snapPointShapes.Where(kvp => kvp.Value == circle).ToList())
                {
                    _snapPointShapes[kvp.Key] = rectangle;
                }

                // Run the standard pill expansion transition on the newly instantiated rectangle
                AnimateSnapPointExpand(rectangle);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error animating snap point expansion");
        }
    }

    /// <summary>
    /// Animate snap point shrinking from pill to circle shape
    /// </summary>
    private void AnimateSnapPointShrink(FrameworkElement shape)
    {
        try
        {
            if (shape is Rectangle rectangle)
            {
                var snapPosition = (Point)rectangle.Tag;

                // Calculate the top-left position perfectly centered around the point
                double targetLeft = snapPosition.X + (85.0 / 2.0) - (14.0 / 2.0);
                double targetTop = snapPosition.Y + (24.0 / 2.0) - (14.0 / 2.0);
                
                // Create smooth shrinking animations
                var duration = TimeSpan.FromMilliseconds(200);
                var easing = new CubicEase { EasingMode = EasingMode.EaseIn };
                
                var widthAnimation = new DoubleAnimation
                {
                    From = rectangle.Width,
                    To = 14,
                    Duration = duration,
                    EasingFunction = easing,
                    FillBehavior = FillBehavior.Stop
                };
                
                var heightAnimation = new DoubleAnimation
                {
                    From = rectangle.Height,
                    To = 14,
                    Duration = duration, 
                    EasingFunction = easing,
                    FillBehavior = FillBehavior.Stop
                };

                // Animate position to center around the snap point
                var xAnimation = new DoubleAnimation
                {
                    From = Canvas.GetLeft(rectangle),
                    To = targetLeft,
                    Duration = duration,
                    EasingFunction = easing,
                    FillBehavior = FillBehavior.Stop
                };

                var yAnimation = new DoubleAnimation
                {
                    From = Canvas.GetTop(rectangle),
                    To = targetTop,
                    Duration = duration,
                    EasingFunction = easing,
                    FillBehavior = FillBehavior.Stop
                };

                // Animate to unhighlighted opacity
                var opacityAnimation = new DoubleAnimation
                {
                    From = rectangle.Opacity,
                    To = 0.5, // Low alert state
                    Duration = duration,
                    FillBehavior = FillBehavior.Stop
                };

                // Apply final values
                rectangle.Width = 14;
                rectangle.Height = 14;
                Canvas.SetLeft(rectangle, targetLeft);
                Canvas.SetTop(rectangle, targetTop);
                rectangle.Opacity = 0.5;

                // Start animations
                rectangle.BeginAnimation(FrameworkElement.WidthProperty, widthAnimation);
                rectangle.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);
                rectangle.BeginAnimation(Canvas.LeftProperty, xAnimation);
                rectangle.BeginAnimation(Canvas.TopProperty, yAnimation);
                rectangle.BeginAnimation(OpacityProperty, opacityAnimation);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error animating snap point shrink");
        }
    }
}
