using System;
using System.Diagnostics;
using System.Drawing;
using NLog;

namespace DraleDex.Hooks;

/// <summary>
/// Decides whether a low-level mouse LeftButtonDown should be swallowed because it lands
/// on a grammar underline. The actual hit test is delegated to a callback the caller provides.
/// </summary>
public class UnderlineClickInterceptor
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private static readonly uint OwnProcessId = (uint)Environment.ProcessId;

    /// <summary>
    /// Returns true iff the screen point currently lands on a grammar-check underline.
    /// </summary>
    public Func<Point, bool>? UnderlineHitTest { get; set; }

    private volatile bool _isEnabled;

    /// <summary>
    /// When true, <see cref="ShouldSwallowClick"/> consults <see cref="UnderlineHitTest"/>.
    /// When false, the filter is a no-op.
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (_isEnabled == value) return;
            _isEnabled = value;
            Logger.Debug($"Underline click interception {(value ? "enabled" : "disabled")}");
        }
    }

    /// <summary>
    /// True if a LeftButtonDown at this screen point should be swallowed entirely.
    /// </summary>
    public bool ShouldSwallowClick(Point screenPoint)
    {
        if (!_isEnabled || UnderlineHitTest == null) return false;

        try
        {
            // Clicks on windows of our own process are never swallowed.
            if (WinHook.GetProcessIdAtPoint(screenPoint.X, screenPoint.Y) == OwnProcessId)
                return false;

            return UnderlineHitTest(screenPoint);
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, "ShouldSwallowClick failed");
            return false;
        }
    }
}
