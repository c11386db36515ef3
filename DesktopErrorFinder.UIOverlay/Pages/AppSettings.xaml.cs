/*
 * Code-behind for a settings page; all its content and behaviour come from the page's markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace DesktopErrorFinder.UIOverlay.Pages
{
    /// <summary>
    /// Interaction logic for AppSettings.xaml
    /// </summary>
    public partial class AppSettings : Page
    {
        public AppSettings()
        {
            // Without this call the page renders empty and its named elements stay null.
            InitializeComponent();
        }
    }
}
