/*
 * One-way WPF converter that maps true to right alignment, and false or any non-bool value to left
 * alignment.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DraleDex.Common.ValueConverters
{
    [ValueConversion(typeof(bool), typeof(HorizontalAlignment))]
    public class BoolToHorizontalAlignment : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b ? (b ? HorizontalAlignment.Right : HorizontalAlignment.Left) : HorizontalAlignment.Left;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so only one-way bindings can use this converter.
            throw new NotSupportedException();
        }
    }
}
