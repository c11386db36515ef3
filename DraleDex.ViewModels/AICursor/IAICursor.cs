using System.Drawing;

namespace DraleDex.ViewModels.AICursor;

/// <summary>
/// Interface for AI Cursor ViewModel that handles positioning logic.
/// </summary>
public interface IAICursor
{
    /// <summary>
    /// Whether the dot is currently visible.
    /// </summary>
    bool IsVisible { get; }
    
    /// <summary>
    /// Current screen X coordinate of the dot (left edge of bar inner area).
    /// </summary>
    double ScreenX { get; }
    
    /// <summary>
    /// Current screen Y coordinate of the dot.
    /// </summary>
    double ScreenY { get; }
    
    /// <summary>
    /// Color of the vertical bar.
    /// </summary>
    string BarColor { get; set; }
    
    /// <summary>
    /// Height of the vertical bar.
    /// </summary>
    double BarHeight { get; set; }
    
    /// <summary>
    /// Width of the vertical bar.
    /// </summary>
    double BarWidth { get; set; }

    /// <summary>
    /// The dot's look (default, icon or text).
    /// </summary>
    IDotStyle DotStyle { get; }

    /// <summary>
    /// The dot's diameter — width of the cursor column.
    /// </summary>
    double DotDiameter { get; }

    /// <summary>
    /// Physical height of the rotated dot row icon.
    /// </summary>
    double DotRowHeight { get; }

    /// <summary>
    /// When true, the dot renders at the top of the caret (WholeText mode).
    /// When false, the dot renders at the centre of the caret (Selection mode).
    /// </summary>
    bool ShowDotAtTop { get; set; }

    /// <summary>
    /// Whether the mouse is currently hovering over this cursor window.
    /// </summary>
    bool IsHovered { get; }

    /// <summary>
    /// Whether the pill hover is currently expanded.
    /// When true, the caret dot is visible even though an error exists under the caret.
    /// Keeps the inline button visible after the mouse moves to the error highlight.
    /// </summary>
    bool IsPillHoverExpanded { get; }

    /// <summary>
    /// Shows the cursor at the specified position.
    /// </summary>
    /// <param name="caretRect">The caret rectangle</param>
    void ShowAtPosition(Rectangle caretRect);
    
    /// <summary>
    /// Hides the cursor.
    /// </summary>
    void Hide();
    
    /// <summary>
    /// Whether the position has been calculated and validated.
    /// </summary>
    bool IsPositionReady { get; }
    
    /// <summary>
    /// Called by AIWritingCursorViewModel when hover detection determines hover state.
    /// </summary>
    /// <param name="hovered">Whether the position is within the cursor's hover area</param>
    void SetHoveredByCalculation(bool hovered);

    /// <summary>Called by the host when the active selection becomes degenerate (length=0).</summary>
    void SetSelectionDegenerate(bool degenerate);

    /// <summary>Called when the effective selection becomes empty or non-empty.</summary>
    void SetTextEmpty(bool isEmpty);

    /// <summary>Called when the selection enters/leaves a highlight.</summary>
    void NotifyHighlightDelta(bool entered);

}
