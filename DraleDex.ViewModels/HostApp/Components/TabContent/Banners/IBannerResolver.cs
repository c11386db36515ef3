namespace DraleDex.ViewModels.HostApp.Components.TabContent.Banners;

/// <summary>
/// Resolves the banner (if any) to show for a user context.
/// </summary>
public interface IBannerResolver
{
    /// <summary>
    /// Returns the banner to show for this context, or <c>null</c> when no banner should show.
    /// </summary>
    IBannerViewModel? Resolve(UserContext context);
}
