/*
 * Backs a user control that only loads its layout from markup.
 */
using System.Windows;
using System.Windows.Controls;


namespace DraleDex.View.Overlay.Toolbox
{
    public partial class LoadingCard : UserControl
    {
        public LoadingCard()
        {
            InitializeComponent();
        }
    }
}
