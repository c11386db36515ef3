/*
 * Code-behind for an empty user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace DraleDex.View.TrayWindow.Components;

public partial class CurrentAppNotFound : UserControl
{
    public CurrentAppNotFound()
    {
        InitializeComponent();
    }
}
