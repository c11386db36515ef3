/*
 * Code-behind for the Applications tab; its only behaviour is scrolling back to the top whenever
 * its scroll viewer raises Loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace DraleDex.View.AppSettingsWindow.Tabs;

public partial class Applications : UserControl
{
    public Applications()
    {
        InitializeComponent();
    }

    private void ScrollViewer_Loaded(object? sender, RoutedEventArgs e)
    {
        if (sender is ScrollViewer scrollViewer)
            scrollViewer.ScrollToVerticalOffset(0.0);
    }
}
