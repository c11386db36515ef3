using System;

namespace DraleDex.WindowsApi.ZOrderManager;

/// <summary>
/// An overlay window whose stacking the <see cref="IZOrderManager"/> keeps in order.
/// </summary>
public interface IManagedOverlay
{
    IntPtr WindowHandle { get; }

    string OverlayId { get; }

    bool IsVisible { get; }

    /// <summary>
    /// Overlays are kept above other windows unless they say otherwise.
    /// </summary>
    bool IsTopmost => true;
}
