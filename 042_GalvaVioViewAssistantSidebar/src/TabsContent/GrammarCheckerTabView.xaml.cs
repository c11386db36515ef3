using System.Windows.Controls;

namespace GalvaVio.View.AssistantSidebar.TabsContent
{
    /// <summary>
    /// The sidebar's grammar checker tab; everything it shows and does is bound to GrammarCheckerTabContentViewModel.
    /// </summary>
    public partial class GrammarCheckerTabView : UserControl
    {
        public GrammarCheckerTabView()
        {
            InitializeComponent();
        }
    }
}
