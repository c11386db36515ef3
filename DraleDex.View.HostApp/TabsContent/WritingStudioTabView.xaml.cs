/*
 * Code-behind for the Writing Studio tab; it only loads its XAML.
 */
using System.Windows.Controls;

namespace DraleDex.View.HostApp.TabsContent
{
    public partial class WritingStudioTabView : UserControl
    {
        public WritingStudioTabView()
        {
            InitializeComponent();
        }
    }
}
