using DraleDex.Common;

namespace DraleDex.EventAggregator.Events;

/// <summary>
/// Event notifying that the login status of the user has changed.
/// </summary>
/// <param name="loggedIn">True if the login process is active, false otherwise.</param>
public class LoginUserChangedEvent(bool loggedIn) : IEvent
{
    public bool LoggedIn { get; } = loggedIn;
}
