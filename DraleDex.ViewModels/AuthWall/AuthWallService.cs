/*
 * Decides whether the auth wall is shown, based on persisted settings, and only when
 * Flags.IsGalvavio is on. Two flags are kept in settings: a sticky "has logged in" flag and a
 * "skipped" flag. The constructor backfills the sticky flag for users who are already logged in. A
 * handler for login changes clears the skip and sets the sticky flag when a login happens.
 * GetCopyVariant and ShouldShowSkipButton choose the wall's text and whether a skip button
 * appears, from the testing group.
 */
using System;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;

namespace DraleDex.ViewModels.AuthWall;

public sealed class AuthWallService : IAuthWallService, IDisposable
{
    private readonly IAppSettings _appSettings;
    private readonly IEventAggregator _eventAggregator;

    public AuthWallService(IAppSettings appSettings, IEventAggregator eventAggregator)
    {
        _appSettings = appSettings;
        _eventAggregator = eventAggregator;

        // With the flag off, nothing is backfilled and no subscription is made; Dispose checks the
        // same flag so the two stay paired.
        if (!Flags.IsGalvavio)
            return;

        if (_appSettings.IsUserLoggedIn() && !_appSettings.GetAuthWallHasLoggedIn())
        {
            _appSettings.SetAuthWallHasLoggedIn(true);
        }

        _eventAggregator.Subscribe<LoginUserChangedEvent>(OnLoginUserChanged);
    }

    public bool ShouldShowAuthWall()
    {
        if (!Flags.IsGalvavio)
            return false;

        // True only when the flag is on, no user is logged in, and the wall has not been skipped.
        return !_appSettings.IsUserLoggedIn() && !_appSettings.GetAuthWallSkipped();
    }

    public bool ShouldShowSkipButton() => _appSettings.GetTestingGroup() == 2;

    public AuthWallCopyVariant GetCopyVariant()
    {
        // Once any login has been recorded, the LoggedOut copy wins over the testing group.
        if (_appSettings.GetAuthWallHasLoggedIn())
        {
            return AuthWallCopyVariant.LoggedOut;
        }

        // Group 2 gives TestingGroup2; group 1 and any other value give TestingGroup1.
        return _appSettings.GetTestingGroup() switch
        {
            1 => AuthWallCopyVariant.TestingGroup1,
            2 => AuthWallCopyVariant.TestingGroup2,
            _ => AuthWallCopyVariant.TestingGroup1
        };
    }

    public void SkipAuthWall()
    {
        _appSettings.SetAuthWallSkipped(true);
    }

    private void OnLoginUserChanged(LoginUserChangedEvent e)
    {
        if (_appSettings.GetAuthWallSkipped())
        {
            // Runs on both login and logout, so a skip lasts only until the next login change.
            _appSettings.SetAuthWallSkipped(false);
        }

        // Nothing here resets the has-logged-in flag, so it stays true after logout.
        if (e.LoggedIn && !_appSettings.GetAuthWallHasLoggedIn())
        {
            _appSettings.SetAuthWallHasLoggedIn(true);
        }
    }

    public void Dispose()
    {
        if (Flags.IsGalvavio)
        {
            _eventAggregator.Unsubscribe<LoginUserChangedEvent>(OnLoginUserChanged);
        }
    }
}
