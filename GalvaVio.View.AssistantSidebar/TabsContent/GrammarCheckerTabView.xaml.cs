using System.Windows.Controls;
using DraleDex.Common.Models.Controller;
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

        // A card the user picks goes through SelectCard, which shows its error in the app; the view model's own
        // selections arrive here already as its SelectedCard and are left as they are.
        private void Cards_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is GrammarCheckerTabContentViewModel vm && ((ListBox)sender).SelectedItem is MainError card && !ReferenceEquals(card, vm.SelectedCard))
            {
                vm.SelectCard(card);
            }
        }
    }
}
