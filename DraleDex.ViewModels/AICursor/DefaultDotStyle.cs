using System.Windows.Media;

namespace DraleDex.ViewModels.AICursor;

/// <summary>
/// Default dot style: white circle with black border, no icon
/// </summary>
public class DefaultDotStyle : IDotStyle
{
    public Color FillColor => Colors.White;
    public Color BorderColor => Colors.Black;
    public double BorderThickness => 1.0;
    public double Diameter => 12;
    public object? IconContent => null;
    public string? TextContent => null;
    public Color? TextColor => null;
    public double? IconSize => null;
}
