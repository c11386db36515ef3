/*
 * Code-behind for a WPF user control that only loads its XAML layout; LaunchWindow sets its
 * DataContext to a MotivationAreaViewModel right after building the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DraleDex.View.LaunchWindow.Components.Motivations;
using DraleDex.ViewModels.LaunchWindow.Components;

namespace DraleDex.View.LaunchWindow.Components
{
    /// <summary>
    /// Interaction logic for MotivationArea.xaml
    /// </summary>
    public partial class MotivationArea : UserControl
    {
        public MotivationArea()
        {
            InitializeComponent();
        }
    }
}
