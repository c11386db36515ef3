/*
 * Keeps the current UserContext in step with login changes. The constructor subscribes to
 * LoginUserChangedEvent and builds the first snapshot from app settings. Each event rebuilds the
 * snapshot and then raises UseContextChanged, so handlers read the new values. Dispose removes the
 * subscription.
 */
using DraleDex.AppSettings;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;

namespace DraleDex.ViewModels.HostApp.Components.TabContent.Banners;

public sealed class UserContextService : IUserContextService, IDisposable
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IAppSettings _appSettings;
    public UserContext CurrentUserContext => _currentUserContext;
    public event EventHandler? UseContextChanged;

    private UserContext _currentUserContext = new()
    {
        IsAuthenticated = false,
        IsPremium = false
    };


    public UserContextService(IEventAggregator eventAggregator, IAppSettings appSettings)
    {
        _eventAggregator = eventAggregator;
        _appSettings = appSettings;

        _eventAggregator.Subscribe<LoginUserChangedEvent>(OnLoginUserChanged);
        SetUserContext();
    }

    private void SetUserContext()
    {
        var isAuthenticated = _appSettings.IsUserLoggedIn();
        // IsPremium is read from the login user even when the user is logged out.
        var isPremium = _appSettings.GetLoginUser().IsPremium;

        // A new object replaces the old one rather than changing it. Flags carry over, and callers
        // holding the previous snapshot keep its values.
        var userContext = new UserContext
        {
            IsAuthenticated = isAuthenticated,
            IsPremium = isPremium,
            Flags = _currentUserContext.Flags
        };

        _currentUserContext = userContext;
    }

    private void OnLoginUserChanged(LoginUserChangedEvent e)
    {
        SetUserContext();
        UseContextChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        _eventAggregator.Unsubscribe<LoginUserChangedEvent>(OnLoginUserChanged);
    }
}
