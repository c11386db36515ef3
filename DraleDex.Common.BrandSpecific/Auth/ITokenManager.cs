using System.Threading.Tasks;
using DraleDex.Common.Models;

namespace Galvavio.Auth
{
    /// <summary>
    /// Signs the user in with the custom token the web login hands over, keeps the ID token fresh and asks the
    /// account service about premium, privacy-banner acceptance and logout.
    /// </summary>
    public interface ITokenManager
    {
        Task<LoginUser> SignInWithCustomTokenAsync(string customToken);
        Task<LoginUser> RefreshIdTokenAsync(string refreshToken);
        Task<bool> GetIsPremium(string userName, string idToken);
        Task<bool> GetIsPrivacyBannerAccepted(string userName, string idToken);
        Task HandleLogoutAsync(string idToken);
    }
}
