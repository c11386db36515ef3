using System.Net;
using DraleDex.Tests.Doubles;
using Galvavio.Auth;
using Galvavio.Auth.Exception;

namespace DraleDex.Tests.Services;

public class TokenManagerTests
{
    [Fact]
    public async Task RefreshIdToken_GivesTheNewUser_AndTurnsARefusalIntoRetrieveTokenException()
    {
        var handler = new StubHandler(request => request.Content!.ReadAsStringAsync().Result.Contains("good")
            ? StubHandler.Json("{\"idToken\":\"id2\",\"refreshToken\":\"r2\",\"expiresIn\":3600,\"userId\":\"u1\",\"email\":\"a@b.c\"}")
            : StubHandler.Json("{\"error\":\"INVALID_REFRESH_TOKEN\"}", HttpStatusCode.BadRequest));
        var factory = new StubHttpClientFactory(handler);
        var tokenManager = new TokenManager(factory);

        var user = await tokenManager.RefreshIdTokenAsync("good");

        Assert.Equal(["TokenManager"], factory.Names);
        Assert.Equal(("u1", "a@b.c", "id2", "r2"), (user.UserId, user.UserName, user.IdToken, user.RefreshToken));
        Assert.True(user.IdTokenExpiration > DateTime.UtcNow.AddMinutes(59));
        await Assert.ThrowsAsync<RetrieveTokenException>(() => tokenManager.RefreshIdTokenAsync("expired"));
    }
}
