/*
 * Code-behind for the About tab: it scrolls back to the top on load and filters typed text down to
 * digits.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DraleDex.View.AppSettingsWindow.Tabs;

public partial class About : UserControl
{
    private static readonly Regex NumberRegex = new("[^0-9]+");

    public About()
    {
        InitializeComponent();
    }

    private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is ScrollViewer scrollViewer)
            scrollViewer.ScrollToVerticalOffset(0.0);
    }

    private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
    {
        // The regex matches any run of non-digits, so "a1" is rejected while "42" passes; a
        // handled event keeps the text out of the box.
        e.Handled = NumberRegex.IsMatch(e.Text);
    }
}
