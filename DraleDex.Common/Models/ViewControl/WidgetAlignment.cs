/*
 * Four corner alignments; Right is an alias sharing BottomRight's value.
 */
namespace DraleDex.Common.Models.ViewControl;

public enum WidgetAlignment
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
    Right = BottomRight
}
