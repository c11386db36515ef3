using System.Windows.Media;

namespace DraleDex.ViewModels.AICursor;

/// <summary>
/// Icon dot style: white circle with black border and an icon inside
/// </summary>
public class IconDotStyle : IDotStyle
{
    private readonly object _iconContent;
    private readonly double _iconSize;

    public IconDotStyle(object iconContent, double iconSize = 8)
    {
        _iconContent = iconContent;
        _iconSize = iconSize;
    }

    public Color FillColor => Colors.White;
    public Color BorderColor => Colors.Black;
    public double BorderThickness => 1.0;
    public double Diameter => 22;
    public object? IconContent => _iconContent;
    public string? TextContent => null;
    public Color? TextColor => null;
    public double? IconSize => _iconSize;
}
