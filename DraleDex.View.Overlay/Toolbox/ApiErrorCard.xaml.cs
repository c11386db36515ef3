/*
 * Backs a user control whose constructor does nothing but build its markup-defined layout.
 */
using System.Windows;
using System.Windows.Controls;


namespace DraleDex.View.Overlay.Toolbox
{
    public partial class ApiErrorCard : UserControl
    {
        public ApiErrorCard()
        {
            InitializeComponent();
        }


    }
}
