/*
 * Code-behind for a WPF user control whose constructor only loads the layout declared in its XAML
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DraleDex.View.LaunchWindow.Components
{
    /// <summary>
    /// Interaction logic for InteractionListItem.xaml
    /// </summary>
    public partial class InteractionListItem : UserControl
    {
        public InteractionListItem()
        {
            InitializeComponent();
        }
    }
}
