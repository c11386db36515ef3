/*
 * Code-behind for a WPF user control that only loads its XAML layout; LaunchWindow assigns its
 * UserInteractionAreaViewModel data context after construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DraleDex.View.LaunchWindow.Components
{
    /// <summary>
    /// Interaction logic for UserInteractionArea.xaml
    /// </summary>
    public partial class UserInteractionArea : UserControl
    {
        public UserInteractionArea()
        {
            InitializeComponent();
        }
    }
}
