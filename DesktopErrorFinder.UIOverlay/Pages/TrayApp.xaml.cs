/*
 * A WPF page whose content and settings come entirely from its XAML markup.
 */
using System.Windows.Controls;

namespace DesktopErrorFinder.UIOverlay.Pages {
    /// <summary>
    /// Interaction logic for TrayApp.xaml
    /// </summary>
    public partial class TrayApp : Page {
        public TrayApp() {
            // Without this call, nothing declared in the XAML is applied to the page.
            InitializeComponent();
        }

    }
}
