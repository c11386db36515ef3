namespace DraleDex.WindowsApi.ZOrderManager;

public interface IZOrderManager
{
    void RegisterOverlay(IManagedOverlay overlay);

    void UnregisterOverlay(IManagedOverlay overlay);

    /// <summary>
    /// Restacks the visible overlays.
    /// </summary>
    void RefreshZOrder();
}
