/*
 * Describes a text-showing dot with a fixed look: white fill, black border of thickness 1.0 and
 * diameter 24. The text comes from the caller, and no icon is set.
 */
using System.Windows.Media;

namespace DraleDex.ViewModels.AICursor;

/// <summary>
/// Text dot style: white circle with black border and text inside
/// </summary>
public class TextDotStyle : IDotStyle
{
    private readonly string _textContent;
    private readonly Color _textColor;

    public TextDotStyle(string textContent, Color? textColor = null)
    {
        _textContent = textContent;
        // A null textColor falls back to Colors.Black, so TextColor never returns null for this
        // style.
        _textColor = textColor ?? Colors.Black;
    }

    public Color FillColor => Colors.White;
    public Color BorderColor => Colors.Black;
    public double BorderThickness => 1.0;
    public double Diameter => 24;
    public object? IconContent => null;
    public string? TextContent => _textContent;
    public Color? TextColor => _textColor;
    public double? IconSize => null;
}
