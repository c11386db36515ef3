/*
 * Code-behind for the Account tab: it hides the dictionary button when Flags.IsGalvavio is set and
 * scrolls the tab to the top whenever its scroll viewer loads.
 */
using System.Windows;
using System.Windows.Controls;
using DraleDex.Common;

namespace DraleDex.View.AppSettingsWindow.Tabs;

public partial class Account : UserControl
{
    public Account()
    {
        InitializeComponent();
        if (Flags.IsGalvavio)
            DictionaryButton.Visibility = Visibility.Collapsed;
    }

    private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is ScrollViewer scrollViewer)
            scrollViewer.ScrollToVerticalOffset(0.0);
    }
}
