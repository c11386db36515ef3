using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DraleDex.ViewModels.HostApp.Components.TabContent;

namespace DraleDex.View.HostApp.TabsContent
{
    public partial class SettingsTabView : UserControl
    {
        public SettingsTabView()
        {
            InitializeComponent();
            // The preferred-languages picker saves to the settings store the view model hands over.
            DataContextChanged += (_, _) => PreferredLanguages._appSettingsContext = (DataContext as SettingsTabContentViewModel)?.AppSettings;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo's Tag holds the view model command that saves the new selection; the first selection, made
            // by the binding on load, has nothing removed and saves nothing.
            if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0)
                (((FrameworkElement)sender).Tag as ICommand)?.Execute(null);
        }

        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ScrollViewer scrollViewer)
            {
                scrollViewer.ScrollToVerticalOffset(0);
            }
        }
    }
}
