namespace DraleDex.ViewModels.HostApp.Components.TabContent.Banners;

/// <summary>
/// A banner the settings tab can show (see <see cref="IBannerResolver"/>); the view picks its template by type.
/// </summary>
public interface IBannerViewModel
{
}
