using DraleDex.Common;
using DraleDex.Common.Models;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.Tests.Doubles;
using DraleDex.ViewModels.AuthWall;

namespace DraleDex.Tests.ViewModels;

// Flags.IsGalvavio is process-wide: tests that set it set it back.
public class AuthWallServiceTests : IDisposable
{
    public void Dispose() => Flags.IsGalvavio = false;

    [Fact]
    public void Galvavio_WallShowsWhileLoggedOutAndNotSkipped_LoginClearsTheSkip()
    {
        Flags.IsGalvavio = true;
        var settings = new TestAppSettings { TestingGroup = 2 };
        var events = new EventAggregatorImpl();
        using var service = new AuthWallService(settings, events);

        Assert.True(service.ShouldShowAuthWall());
        Assert.True(service.ShouldShowSkipButton());
        Assert.Equal(AuthWallCopyVariant.TestingGroup2, service.GetCopyVariant());

        service.SkipAuthWall();
        Assert.False(service.ShouldShowAuthWall());

        settings.UpdateLoginUser(new LoginUser { UserName = "user@example.com" });
        events.Publish(new LoginUserChangedEvent(true));
        Assert.False(service.ShouldShowAuthWall());

        // After a logout the wall is back (the skip was cleared) with the copy for returning users.
        settings.DeleteLoginUser();
        events.Publish(new LoginUserChangedEvent(false));
        Assert.True(service.ShouldShowAuthWall());
        Assert.Equal(AuthWallCopyVariant.LoggedOut, service.GetCopyVariant());
    }

    [Fact]
    public void DraleDex_NeverShowsTheWall()
    {
        Flags.IsGalvavio = false;
        using var service = new AuthWallService(new TestAppSettings(), new EventAggregatorImpl());

        Assert.False(service.ShouldShowAuthWall());
    }
}
