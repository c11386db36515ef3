/*
 * Code-behind for an account settings list item; it only loads its XAML.
 */
using System.Windows.Controls;

namespace DraleDex.View.HostApp.TabsContent
{
    public partial class AccountSettingsListItem : UserControl
    {
        public AccountSettingsListItem()
        {
            InitializeComponent();
        }
    }
}
