/*
 * Code-behind for a WPF card; constructing it builds the XAML-declared content.
 */
using System.Windows.Controls;

namespace Galvavio.View.Common.Components;

public partial class ParaphrasingWordLimitCard : UserControl
{
    public ParaphrasingWordLimitCard()
    {
        InitializeComponent();
    }
}
