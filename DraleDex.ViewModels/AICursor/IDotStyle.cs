using System.Windows.Media;

namespace DraleDex.ViewModels.AICursor;

/// <summary>
/// Interface for dot style providers that return dot appearance values
/// without coupling to the view layer.
/// </summary>
public interface IDotStyle
{
    /// <summary>
    /// The background fill color of the dot.
    /// </summary>
    Color FillColor { get; }
    
    /// <summary>
    /// The border color of the dot.
    /// </summary>
    Color BorderColor { get; }
    
    /// <summary>
    /// The border thickness of the dot.
    /// </summary>
    double BorderThickness { get; }
    
    /// <summary>
    /// The diameter of the dot.
    /// </summary>
    double Diameter { get; }
    
    /// <summary>
    /// The icon content to display inside the dot (UI element or Path data).
    /// Null if this dot style has no icon.
    /// </summary>
    object? IconContent { get; }
    
    /// <summary>
    /// The text content to display inside the dot.
    /// Null if this dot style has no text.
    /// </summary>
    string? TextContent { get; }
    
    /// <summary>
    /// The text color (used for text content).
    /// Null if not applicable.
    /// </summary>
    Color? TextColor { get; }
    
    /// <summary>
    /// The icon size (used for icon content).
    /// Null if not applicable or use default.
    /// </summary>
    double? IconSize { get; }
}
