/*
 * Backs the recommendation card, which the overlay shows in a popup under the clicked
 * recommendation; everything it shows and does is bound to RecommendationCardViewModel.
 */
using System.Windows.Controls;

namespace DraleDex.View.Overlay.RecommendationCard
{
    public partial class RecommendationCard : UserControl
    {
        public RecommendationCard()
        {
            InitializeComponent();
        }
    }
}
