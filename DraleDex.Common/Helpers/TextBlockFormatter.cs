/*
 * Attached property that rebuilds a TextBlock's inlines from a sequence of FormattedTextSegment
 * values. Each change clears the inlines and adds one Run per segment. A highlighted run is bolded
 * and colored with the BrandDefault resource, and a segment with a command is wrapped in a
 * clickable Hyperlink. Targets that are not TextBlocks are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DraleDex.Common.Models;

namespace DraleDex.Common.Helpers;

public static class TextBlockFormatter
{
    public static readonly DependencyProperty FormattedTextProperty =
        DependencyProperty.RegisterAttached(
            "FormattedText",
            typeof(IEnumerable<FormattedTextSegment>),
            typeof(TextBlockFormatter),
            new PropertyMetadata(null, OnFormattedTextChanged));

    public static IEnumerable<FormattedTextSegment> GetFormattedText(DependencyObject obj)
        => (IEnumerable<FormattedTextSegment>)obj.GetValue(FormattedTextProperty);

    public static void SetFormattedText(DependencyObject obj, IEnumerable<FormattedTextSegment>? value)
        => obj.SetValue(FormattedTextProperty, value);

    private static void OnFormattedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock textBlock) return;

        // A null value clears the old content instead of leaving stale inlines.
        if (e.NewValue is not IEnumerable<FormattedTextSegment> segments)
        {
            textBlock.Inlines.Clear();
            return;
        }

        textBlock.Inlines.Clear();
        foreach (var segment in segments)
        {
            var run = new Run(segment.Text);
            if (segment.IsHighlighted)
            {
                run.FontWeight = FontWeights.Bold;
                var accentBrush = textBlock.TryFindResource("BrandDefault") as Brush;
                // Falls back to green when the resource lookup finds no BrandDefault brush.
                run.Foreground = accentBrush ?? Brushes.Green;
            }

            if (segment.Command is not null)
            {
                // The hyperlink wraps the already styled run, so a highlighted link keeps its bold
                // weight. The link gets the brand color only when that resource exists.
                var hyperlink = new Hyperlink(run)
                {
                    Command = segment.Command,
                    Cursor = System.Windows.Input.Cursors.Hand
                };
                var accentBrush = textBlock.TryFindResource("BrandDefault") as Brush;
                if (accentBrush is not null)
                    hyperlink.Foreground = accentBrush;
                textBlock.Inlines.Add(hyperlink);
            }
            else
            {
                textBlock.Inlines.Add(run);
            }
        }
    }
}
