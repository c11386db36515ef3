/*
 * Code-behind for the wizard's third and last page, holding no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace DesktopErrorFinder.UIOverlay.Pages
{
    /// <summary>
    /// Interaction logic for FinalStep3.xaml
    /// </summary>
    public partial class FinalStep3 : Page
    {
        public FinalStep3()
        {
            // Builds the element tree from the XAML, so it must run before any element is used.
            InitializeComponent();
        }
    }
}
