using System;

namespace DraleDex.ViewModels.HostApp.Components.TabContent.Banners;

// Exposes the single current-user banner signal.

/// <summary>
/// Exposes the current <see cref="UserContext"/> for downstream banner resolution.
/// </summary>
public interface IUserContextService
{
    /// <summary>
    /// The latest user context.
    /// </summary>
    UserContext CurrentUserContext { get; }

    /// <summary>
    /// Raised when the user context changes so banner resolution can re-run.
    /// </summary>
    event EventHandler? UseContextChanged;
}
