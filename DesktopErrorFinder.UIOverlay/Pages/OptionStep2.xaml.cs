/*
 * Code-behind for the wizard's second, options page; the choices shown are defined in markup only.
 */
using System.Windows;
using System.Windows.Controls;

namespace DesktopErrorFinder.UIOverlay.Pages
{
    /// <summary>
    /// Interaction logic for OptionStep2.xaml
    /// </summary>
    public partial class OptionStep2 : Page
    {
        public OptionStep2()
        {
            // Without this call the page renders empty and its named elements stay null.
            InitializeComponent();
        }
    }
}
