/*
 * Code-behind for the wizard's first, welcome page, with nothing beyond the markup load.
 */
using System.Windows;
using System.Windows.Controls;

namespace DesktopErrorFinder.UIOverlay.Pages
{
    /// <summary>
    /// Interaction logic for WelcomeStep1.xaml
    /// </summary>
    public partial class WelcomeStep1 : Page
    {
        public WelcomeStep1()
        {
            // Builds the element tree from the XAML, so it must run before any element is used.
            InitializeComponent();
        }
    }
}
