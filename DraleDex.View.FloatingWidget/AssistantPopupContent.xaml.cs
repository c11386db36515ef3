/*
 * Code-behind for a WPF user control whose content comes entirely from its XAML markup.
 */
using DraleDex.UIAccess.Common;
using DraleDex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DraleDex.View.FloatingWidget
{
    /// <summary>
    /// Interaction logic for AssistantPopupContent.xaml
    /// </summary>
    public partial class AssistantPopupContent : UserControl
    {
        public AssistantPopupContent()
        {
            // Builds the visual tree from the compiled markup; the control has no content until
            // this runs.
            InitializeComponent();
        }
    }
}
