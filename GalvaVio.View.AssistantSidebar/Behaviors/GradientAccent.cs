using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DraleDex.Common.Helpers;

namespace GalvaVio.View.AssistantSidebar.Behaviors
{
    /// <summary>
    /// Fills an element with a solid color, or with a diagonal gradient built from the brush
    /// resources named in its BrushKeys property. Tracked elements are repainted whenever the
    /// system theme changes.
    /// </summary>
    public static class GradientAccent
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private static readonly List<WeakReference<FrameworkElement>> PaintedElements = [];
        private static bool _listeningForThemeChanges;

        public static readonly DependencyProperty BrushKeysProperty =
            DependencyProperty.RegisterAttached("BrushKeys", typeof(IEnumerable<string>), typeof(GradientAccent), new PropertyMetadata(null, OnBrushKeysChanged));

        public static IEnumerable<string> GetBrushKeys(DependencyObject element)
        {
            return (IEnumerable<string>)element.GetValue(BrushKeysProperty);
        }

        public static void SetBrushKeys(DependencyObject element, IEnumerable<string> value)
        {
            element.SetValue(BrushKeysProperty, value);
        }

        private static void OnBrushKeysChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            if (target is not FrameworkElement element)
            {
                return;
            }

            Track(element);
            Paint(element);
        }

        private static void Track(FrameworkElement element)
        {
            // Drop dead references on the way in so the list cannot grow over time.
            PaintedElements.RemoveAll(reference => !reference.TryGetTarget(out FrameworkElement? existing) || existing == element);
            PaintedElements.Add(new WeakReference<FrameworkElement>(element));

            if (_listeningForThemeChanges)
            {
                return;
            }

            _listeningForThemeChanges = true;

            // The resources behind the keys are replaced on a theme change, which is not a
            // DependencyProperty change, so this event is the signal to repaint. The callback
            // re-resolves the resources and hands each element a new brush.
            SysThemeHelper.ThemeChanged += static (_, _) => RepaintAll();
        }

        private static void RepaintAll()
        {
            for (int i = PaintedElements.Count - 1; i >= 0; i--)
            {
                if (PaintedElements[i].TryGetTarget(out FrameworkElement? element))
                {
                    Paint(element);
                }
                else
                {
                    PaintedElements.RemoveAt(i);
                }
            }
        }

        private static void Paint(FrameworkElement element)
        {
            // A fresh brush is built and assigned each time so that replaced resources are
            // picked up.
            Brush? brush = BuildBrush(element, GetBrushKeys(element));

            switch (element)
            {
                case Shape shape:   // Rectangle, Ellipse, Path are all Shapes here.
                    shape.Fill = brush;
                    break;
                case Border border:
                    border.Background = brush;
                    break;
                case Control control:
                    control.Background = brush;
                    break;
            }
        }

        private static Brush? BuildBrush(FrameworkElement element, IEnumerable<string>? brushKeys)
        {
            if (brushKeys is null)
            {
                return null;
            }

            // TryFindResource, not FindResource: a missing resource must not throw and crash the view.
            List<Color> stops = [];
            foreach (string key in brushKeys)
            {
                object? resource = element.TryFindResource(key);
                if (resource is SolidColorBrush stop)
                {
                    stops.Add(stop.Color);
                }
                else if (resource is null)
                {
                    Logger.Warn($"Gradient accent brush resource '{key}' was not found.");
                }
                else
                {
                    Logger.Warn($"Gradient accent resource '{key}' resolved to {resource.GetType().FullName}, not a SolidColorBrush.");
                }
            }

            if (stops.Count == 0)
            {
                return null;
            }

            if (stops.Count == 1)
            {
                SolidColorBrush solid = new(stops[0]);
                solid.Freeze();
                return solid;
            }

            GradientStopCollection collection = [];

            // The colors are placed in order, the first at the start and the last at the end,
            // with the ones in between spread evenly.
            for (int i = 0; i < stops.Count; i++)
            {
                collection.Add(new GradientStop(stops[i], (double)i / (stops.Count - 1)));
            }

            // The points are relative to the element's bounds, so the gradient runs from the
            // top-left corner to the bottom-right corner at any size.
            LinearGradientBrush gradient = new(collection, new Point(0, 0), new Point(1, 1));
            gradient.Freeze();
            return gradient;
        }
    }
}
