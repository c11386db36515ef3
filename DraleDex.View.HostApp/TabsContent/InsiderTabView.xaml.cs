/*
 * Code-behind for the Insider tab: it scrolls to the top on load and rejects typed text that
 * contains non-digits.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DraleDex.View.HostApp.TabsContent
{
    public partial class InsiderTabView : UserControl
    {
        static readonly Regex NumberRegex = new Regex("[^0-9]+");

        public InsiderTabView()
        {
            InitializeComponent();
        }

        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ScrollViewer scrollViewer)
            {
                scrollViewer.ScrollToVerticalOffset(0);
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // "7" passes, while "a" or "7a" matches the non-digit pattern and is marked handled,
            // so the box never receives it.
            e.Handled = NumberRegex.IsMatch(e.Text);
        }
    }
}
