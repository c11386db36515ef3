/*
 * Code-behind for the browser selector control, which only loads its XAML.
 */
using System.Windows.Controls;

namespace DraleDex.View.Onboarding.Components;

public partial class BrowserSelector : UserControl
{
    public BrowserSelector()
    {
        InitializeComponent();
    }
}
