/*
 * Paints the two input borders with diagonal three-colour gradients built from application brush
 * resources, and rebuilds them whenever the system theme changes. The brushes are built in the
 * constructor and again on every Loaded. The theme subscription lasts only from Loaded to
 * Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DraleDex.Common.Helpers;

namespace DraleDex.View.HostApp.TabsContent
{
    public partial class HomeTabView : UserControl
    {
        public HomeTabView()
        {
            InitializeComponent();
            ApplyGradients();
            Loaded += (s, e) =>
            {
                // Loaded can fire more than once, so the handler is removed before it is added to
                // keep it from being attached twice. Unloaded removes it so the static event stops
                // holding this control.
                SysThemeHelper.ThemeChanged -= OnThemeChanged;
                SysThemeHelper.ThemeChanged += OnThemeChanged;
                ApplyGradients();
            };
            Unloaded += (s, e) => SysThemeHelper.ThemeChanged -= OnThemeChanged;
        }

        private void OnThemeChanged(object? sender, EventArgs e)
        {
            ApplyGradients();
        }

        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ScrollViewer scrollViewer)
            {
                scrollViewer.ScrollToVerticalOffset(0);
            }
        }

        private void ApplyGradients()
        {
            OuterInputBorder.BorderBrush = CreateGradientBrush("BrandSubtle", "AccentsAccent4Subtle", "AccentsAccent3Subtle");
            InnerInputBorder.BorderBrush = CreateGradientBrush("BrandDefault", "AccentsAccent4Default", "AccentsAccent3Default");
        }

        private LinearGradientBrush CreateGradientBrush(string key1, string key2, string key3)
        {
            // Each key must name a SolidColorBrush. Another brush type throws
            // InvalidCastException, and a missing key leaves the brush null, so reading its Color
            // throws.
            SolidColorBrush brush1 = (SolidColorBrush)Application.Current.Resources[key1];
            SolidColorBrush brush2 = (SolidColorBrush)Application.Current.Resources[key2];
            SolidColorBrush brush3 = (SolidColorBrush)Application.Current.Resources[key3];

            // The gradient runs from the top-left to the bottom-right corner, with the three
            // colours at 0, 0.5 and 1.
            LinearGradientBrush gradient = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 1),
                GradientStops = new GradientStopCollection
            {
                new GradientStop(brush1.Color, 0.0),
                new GradientStop(brush2.Color, 0.5),
                new GradientStop(brush3.Color, 1.0)
            }
            };

            return gradient;
        }
    }
}
