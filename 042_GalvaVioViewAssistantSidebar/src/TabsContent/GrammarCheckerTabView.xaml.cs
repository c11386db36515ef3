using System.Windows.Controls;
using DraleDex.ViewModels.AssistantSidebar.Components.TabsContent;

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
            // The view model shows the controller's latest cards only while the tab is on screen.
            IsVisibleChanged += (_, e) => (DataContext as GrammarCheckerTabContentViewModel)?.SetViewVisible((bool)e.NewValue);
        }
    }
}
