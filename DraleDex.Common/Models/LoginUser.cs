/*
 * Holds the signed-in user's id and name, the ID token with its expiry, the refresh token and the
 * premium flag; every string starts empty, not null.
 */
namespace DraleDex.Common.Models;

public class LoginUser
{
    public string UserId { get; set; } = "";
    public string UserName { get; set; } = "";
    public string IdToken { get; set; } = "";
    public DateTime IdTokenExpiration { get; set; }
    public string RefreshToken { get; set; } = "";
    public bool IsPremium { get; set; }
}
