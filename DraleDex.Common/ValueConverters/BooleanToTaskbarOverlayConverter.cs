/*
 * One-way WPF converter that turns a bool into a taskbar overlay image: true yields one shared red
 * dot image, and anything else yields null, which shows no overlay.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DraleDex.Common.ValueConverters;

public class BooleanToTaskbarOverlayConverter : IValueConverter
{
    /// <summary>
    /// Built once and frozen, so every binding shares the same read-only instance.
    /// </summary>
    private static readonly ImageSource RedDot = CreateRedDot();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not bool hasContent || !hasContent)
            return null;

        return RedDot;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Binding.DoNothing leaves the source value unchanged if a two-way binding tries to write
        // back.
        return Binding.DoNothing;
    }

    private static ImageSource CreateRedDot()
    {
        // Centre (8,8) with radius 4.5 plus half of the 1-pixel pen puts the drawn bounds at about
        // 3 to 13 on each axis.
        var geometry = new EllipseGeometry(new Point(8, 8), 4.5, 4.5);
        var pen = new Pen(Brushes.White, 1);
        pen.Freeze();

        var brush = new SolidColorBrush(Color.FromRgb(0xE0, 0x1E, 0x5A));
        brush.Freeze();

        var drawing = new GeometryDrawing(brush, pen, geometry);
        var image = new DrawingImage(drawing);
        image.Freeze();
        return image;
    }
}
