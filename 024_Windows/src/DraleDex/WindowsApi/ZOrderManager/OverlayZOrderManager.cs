using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace DraleDex.WindowsApi.ZOrderManager;

/// <summary>
/// Keeps the overlay windows stacked in the order they registered: each gets a z-order number counting up from
/// the base, and a refresh raises the visible topmost overlays in ascending order, so the last registered ends on top.
/// </summary>
public class OverlayZOrderManager : IZOrderManager
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly object _sync = new();
    private readonly Dictionary<string, (IManagedOverlay Overlay, int ZOrder)> _overlays = new();
    private int _nextZOrder;

    public OverlayZOrderManager(int baseZOrder)
    {
        _nextZOrder = baseZOrder;
    }

    public void RegisterOverlay(IManagedOverlay overlay)
    {
        lock (_sync)
        {
            _overlays[overlay.OverlayId] = (overlay, _nextZOrder++);
        }

        Logger.Trace($"Overlay registered: {overlay.OverlayId}");
    }

    public void UnregisterOverlay(IManagedOverlay overlay)
    {
        lock (_sync)
        {
            if (_overlays.TryGetValue(overlay.OverlayId, out var entry) && ReferenceEquals(entry.Overlay, overlay))
            {
                _overlays.Remove(overlay.OverlayId);
            }
        }

        Logger.Trace($"Overlay unregistered: {overlay.OverlayId}");
    }

    public void RefreshZOrder()
    {
        List<IManagedOverlay> ordered;
        lock (_sync)
        {
            ordered = _overlays.Values.OrderBy(e => e.ZOrder).Select(e => e.Overlay).ToList();
        }

        foreach (var overlay in ordered)
        {
            try
            {
                var hwnd = overlay.WindowHandle;
                if (hwnd == IntPtr.Zero || !overlay.IsVisible)
                {
                    continue;
                }

                NativeMethods.SetWindowPos(hwnd, overlay.IsTopmost ? NativeMethods.HWND_TOPMOST : NativeMethods.HWND_NOTOPMOST,
                    0, 0, 0, 0, NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOACTIVATE);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, $"RefreshZOrder failed for {overlay.OverlayId}");
            }
        }
    }
}
