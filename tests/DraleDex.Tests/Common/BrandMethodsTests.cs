using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Models;
using DraleDex.Common.Models.CoreChecker.Exception;
using DraleDex.Tests.Doubles;
using Galvavio.Auth;
using Galvavio.Auth.Exception;

namespace DraleDex.Tests.Common;

public class BrandMethodsTests
{
    private readonly TestAppSettings _settings = new();
    private int _sessionsInvalidated;

    private sealed class TokenManagerDouble : ITokenManager
    {
        public Func<string, LoginUser> Refresh = _ => throw new RetrieveTokenException("refused");
        public Task<LoginUser> SignInWithCustomTokenAsync(string customToken) =>
            Task.FromResult(new LoginUser { UserName = "ana@mail.example", IdToken = "id-" + customToken, IdTokenExpiration = DateTime.UtcNow.AddHours(1) });
        public Task<LoginUser> RefreshIdTokenAsync(string refreshToken) => Task.FromResult(Refresh(refreshToken));
        public Task<bool> GetIsPremium(string userName, string idToken) => Task.FromResult(idToken == "id-custom");
        public Task<bool> GetIsPrivacyBannerAccepted(string userName, string idToken) => Task.FromResult(false);
        public Task HandleLogoutAsync(string idToken) => Task.CompletedTask;
    }

    private readonly TokenManagerDouble _tokenManager = new();

    private QbSpecificMethods QbMethods() => new(new QbSpecificConstants(), _settings, _tokenManager, () => _sessionsInvalidated++);

    private LtSpecificMethods LtMethods(LoadPremiumStateAction loadPremium) =>
        new(new LtSpecificConstants(), _ => { }, _settings, () => _sessionsInvalidated++, loadPremium);

    [Fact]
    public async Task DraleDexLoginFromDeepLinkQueryStoresTheUser()
    {
        await LtMethods(() => Task.FromResult(false)).SetLoginUserFromQuery("user=ana%40mail.example&token=abc&userId=42");

        Assert.Equal(("ana@mail.example", "abc", "42"), (_settings.LoginUser.UserName, _settings.LoginUser.IdToken, _settings.LoginUser.UserId));
    }

    [Fact]
    public async Task GalvavioLoginFromDeepLinkQuerySignsInWithTheTokenAndLoadsPremium()
    {
        await QbMethods().SetLoginUserFromQuery("token=custom");

        Assert.Equal("id-custom", _settings.LoginUser.IdToken);
        Assert.True(_settings.LoginUser.IsPremium);
    }

    [Fact]
    public async Task GalvavioIdTokenIsRefreshedOnlyWhenExpiredAndARefusedRefreshEndsTheSession()
    {
        var methods = QbMethods();
        _settings.LoginUser = new LoginUser { UserName = "ana", IdToken = "fresh", RefreshToken = "r", IdTokenExpiration = DateTime.UtcNow.AddMinutes(5) };
        Assert.Equal("fresh", await methods.GetUserIdToken());

        _settings.LoginUser.IdTokenExpiration = DateTime.UtcNow.AddMinutes(-5);
        Assert.Equal("", await methods.GetUserIdToken());
        Assert.False(_settings.IsUserLoggedIn());
        Assert.Equal(1, _sessionsInvalidated);
    }

    [Fact]
    public async Task GalvavioValidationEndsTheSessionOnlyWhenTheRefreshIsRefused()
    {
        var methods = QbMethods();
        _settings.LoginUser = new LoginUser { UserName = "ana", IdToken = "t", RefreshToken = "r" };
        _tokenManager.Refresh = _ => throw new HttpRequestException("offline");
        await methods.ValidateUser();
        Assert.True(_settings.IsUserLoggedIn());

        _tokenManager.Refresh = _ => throw new RetrieveTokenException("refused");
        await methods.ValidateUser();
        Assert.False(_settings.IsUserLoggedIn());
        Assert.Equal(1, _sessionsInvalidated);
    }

    [Fact]
    public async Task DraleDexValidationEndsTheSessionOnlyWhenTheServerRejectsIt()
    {
        _settings.LoginUser = new LoginUser { UserName = "ana", IsPremium = true };
        await LtMethods(() => throw new HttpRequestException("offline")).ValidateUser();
        Assert.True(_settings.IsUserLoggedIn());
        Assert.False(_settings.LoginUser.IsPremium);

        await LtMethods(() => throw new RejectedException("rejected")).ValidateUser();
        Assert.False(_settings.IsUserLoggedIn());
        Assert.Equal(1, _sessionsInvalidated);
    }
}
