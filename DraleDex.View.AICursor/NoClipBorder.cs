using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DraleDex.View.AICursor;

/// <summary>
/// A <see cref="Border"/> that never clips its content to its layout slot
/// (<see cref="GetLayoutClip"/> always returns <c>null</c>) and records the natural
/// width of its content during measure.
///
/// <para><strong>Render size vs pill width:</strong> <see cref="MeasureOverride"/> measures the
/// content with unlimited width, then calls <see cref="Border.MeasureOverride(Size)"/> again with
/// the explicit <c>Width</c>, or <c>MaxWidth</c> when it is smaller than the content, or the
/// natural content width, kept within <c>MinWidth</c> and <c>MaxWidth</c>.</para>
/// </summary>
public class NoClipBorder : Border
{
    /// <summary>Natural content width recorded during measure.</summary>
    public double MeasuredContentWidth
    {
        get => (double)GetValue(MeasuredContentWidthProperty);
        set => SetValue(MeasuredContentWidthProperty, value);
    }

    public static readonly DependencyProperty MeasuredContentWidthProperty =
        DependencyProperty.Register(
            nameof(MeasuredContentWidth),
            typeof(double),
            typeof(NoClipBorder),
            new PropertyMetadata(0.0));

    protected override Geometry? GetLayoutClip(Size layoutSlotSize)
    {
        return null;
    }

    protected override Size MeasureOverride(Size constraint)
    {
        var natural = base.MeasureOverride(new Size(double.PositiveInfinity, constraint.Height));
        MeasuredContentWidth = Math.Ceiling(natural.Width);

        // Outer layout width: NaN from XAML does NOT satisfy !IsNaN(Width), and MaxWidth
        // default is +Infinity, not NaN.
        double w = !double.IsNaN(Width) && !double.IsInfinity(Width) && Width > 0
            ? Width
            : (!double.IsNaN(MaxWidth) && MaxWidth > 0 && MaxWidth < natural.Width)
                ? MaxWidth
                : natural.Width;
        w = Math.Max(MinWidth, w);
        if (!double.IsNaN(MaxWidth) && MaxWidth > 0 && w > MaxWidth)
            w = MaxWidth;

        return base.MeasureOverride(new Size(w, constraint.Height));
    }
}
