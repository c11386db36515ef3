using System.Windows.Controls;

namespace GalvaVio.View.AssistantSidebar.TabsContent
{
    /// <summary>
    /// The sidebar's paraphraser tab; everything it shows and does is bound to ParaphraserTabContentViewModel.
    /// </summary>
    public partial class ParaphraserTabView : UserControl
    {
        public ParaphraserTabView()
        {
            InitializeComponent();
        }
    }
}
