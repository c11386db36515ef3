/*
 * Backs the toolbox card, whose markup shows the service choice, the loading, result and error
 * parts and the paraphrasing cards by the view model's state. The overlay reaches its drop-down
 * by name to report the drop-down's screen rectangle.
 */
using System.Windows.Controls;

namespace DraleDex.View.Overlay.Toolbox
{
    public partial class ToolboxCard : UserControl
    {
        public ToolboxCard()
        {
            InitializeComponent();
        }
    }
}
