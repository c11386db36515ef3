/*
 * WPF user control with no logic beyond loading its XAML-defined layout.
 */
using System.Windows.Controls;

namespace DraleDex.View.Overlay.ErrorCard
{
    public partial class ErrorCard : UserControl
    {
        public ErrorCard()
        {
            InitializeComponent();
        }
    }
}
