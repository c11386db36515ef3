using System.Drawing;

namespace DraleDex.Hooks;

/// <summary>
/// Receives the mouse events of the <see cref="MouseHook"/>: the window message (WM_MOUSEMOVE, WM_LBUTTONDOWN …)
/// and the screen point in physical pixels.
/// </summary>
public interface IMouseHookListener
{
    void OnMouseEvent(int msg, Point pointerLocation);
}
