/*
 * A user control that only loads its XAML layout and has no logic of its own.
 */
using System.Windows.Controls;

namespace DesktopErrorFinder.UIOverlay.Controls;

/// <summary>
/// Interaction logic for CurrentAppNotFound.xaml
/// </summary>
public partial class CurrentAppNotFound : UserControl
{
    public CurrentAppNotFound()
    {
        InitializeComponent();
    }
}
