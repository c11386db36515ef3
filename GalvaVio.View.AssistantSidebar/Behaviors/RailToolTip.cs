using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GalvaVio.View.AssistantSidebar.Behaviors
{
    /// <summary>
    /// A tooltip attached to a rail button, shown to its left with its middle on the button.
    ///
    /// WPF's own Left placement aligns the tip's top with the element's top, so a custom
    /// placement callback centres the tip vertically on the target instead.
    /// </summary>
    public static class RailToolTip
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached("Text", typeof(string), typeof(RailToolTip), new PropertyMetadata(null, OnPropertyChanged));

        public static readonly DependencyProperty StyleProperty =
            DependencyProperty.RegisterAttached("Style", typeof(Style), typeof(RailToolTip), new PropertyMetadata(null, OnPropertyChanged));

        public static string? GetText(DependencyObject element)
        {
            return (string?)element.GetValue(TextProperty);
        }

        public static void SetText(DependencyObject element, string? value)
        {
            element.SetValue(TextProperty, value);
        }

        public static Style? GetStyle(DependencyObject element)
        {
            return (Style?)element.GetValue(StyleProperty);
        }

        public static void SetStyle(DependencyObject element, Style? value)
        {
            element.SetValue(StyleProperty, value);
        }

        private static void OnPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            if (target is FrameworkElement element)
            {
                Apply(element);
            }
        }

        private static void Apply(FrameworkElement element)
        {
            string? text = GetText(element);

            if (string.IsNullOrEmpty(text))
            {
                ToolTipService.SetToolTip(element, null);
                return;
            }

            // Reuse the ToolTip created on an earlier call, so Text and Style changes update
            // the same instance.
            if (ToolTipService.GetToolTip(element) is not ToolTip tooltip)
            {
                tooltip = new ToolTip
                {
                    CustomPopupPlacementCallback = PlaceLeftOfTarget
                };

                ToolTipService.SetToolTip(element, tooltip);
                ToolTipService.SetPlacement(element, PlacementMode.Custom);
            }

            tooltip.Content = text;
            tooltip.Style = GetStyle(element);
        }

        private static CustomPopupPlacement[] PlaceLeftOfTarget(Size tooltipSize, Size targetSize, Point offset)
        {
            // The tip's right edge touches the target's left edge, and the tip is centred
            // vertically on the target.
            return
            [
                new CustomPopupPlacement(
                    new Point(
                        offset.X - tooltipSize.Width,
                        offset.Y + (targetSize.Height - tooltipSize.Height) / 2),
                    PopupPrimaryAxis.Horizontal)
            ];
        }
    }
}
