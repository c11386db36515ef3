/*
 * WPF user control whose constructor only loads its XAML-defined visual tree.
 */
using System.Windows.Controls;

namespace Galvavio.View.Common.Components;

public partial class ParaphrasingModeNotAvailableCard : UserControl
{
    public ParaphrasingModeNotAvailableCard()
    {
        InitializeComponent();
    }
}
