using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DraleDex.View.HostApp.TabsContent
{
    public partial class SettingsTabView : UserControl
    {
        public SettingsTabView()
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
    }
}
