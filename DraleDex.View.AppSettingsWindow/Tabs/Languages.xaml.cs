/*
 * Code-behind for the Languages tab, which scrolls to the top on load; the window reaches into it
 * for the language selector.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DraleDex.View.AppSettingsWindow.Tabs;

public partial class Languages : UserControl
{
    public Languages()
    {
        InitializeComponent();
    }

    private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is ScrollViewer scrollViewer)
            scrollViewer.ScrollToVerticalOffset(0.0);
    }

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The combo's Tag holds the view model command that saves the new selection; the first selection, made
        // by the binding on load, has nothing removed and saves nothing.
        if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0)
            (((FrameworkElement)sender).Tag as ICommand)?.Execute(null);
    }
}
