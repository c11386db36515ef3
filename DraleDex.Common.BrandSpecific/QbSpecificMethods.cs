/*
 * Carries out the brand-specific operations by combining brand constants, an app settings store
 * and a token manager. A custom token taken from a query string is exchanged for a login user,
 * stored in settings, and then used to reload the premium flag. ValidateUser always refreshes the
 * ID token, while GetUserIdToken refreshes it only once it has expired. A RetrieveTokenException
 * during a refresh deletes the stored user and invokes the session-invalidated callback. Timeouts
 * and other errors in these flows are logged and not rethrown, so callers get nothing, false or an
 * empty string.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Windows.ApplicationModel;
using DraleDex.AppSettings;
using Galvavio.Auth;
using System.Web;
using DraleDex.Common.Models;
using Galvavio.Auth.Exception;

namespace DraleDex.Common.BrandSpecific
{
    public class QbSpecificMethods : IBrandSpecificMethods
    {
        private IBrandSpecificConstants _brandSpecificConstants;
        private IAppSettings _appSettingsContext;
        private ITokenManager _tokenManager;
        /// <summary>
        /// This callback is invoked only from ExpireSession, after the stored login user has been
        /// deleted.
        /// </summary>
        private SendSessionInvalidatedNotification SessionInvalidatedAction;

        public QbSpecificMethods(
            IBrandSpecificConstants brandSpecificConstants,
            IAppSettings appSettingsContext,
            ITokenManager tokenManager,
            SendSessionInvalidatedNotification sendSessionInvalidatedNotification
        )
        {
            _brandSpecificConstants = brandSpecificConstants;
            _appSettingsContext = appSettingsContext;
            _tokenManager = tokenManager;
            SessionInvalidatedAction = sendSessionInvalidatedNotification;
        }

        public async Task<StartupTask> GetStartupTaskAsync()
        {
            // The startup task id is a fixed literal here and is not read from the brand
            // constants.
            return await StartupTask.GetAsync("Galvavio.Desktop");
        }

        public bool AppShowsForUserEnhancementHint(string appName)
        {
            // Returns false for every app name, so the hint is never offered for this brand; the
            // matching lookup below throws.
            return false;
        }

        public EnhanceUserExperienceLinks GetEnhanceUserExperienceLinksPerApp(string appName)
        {
            throw new NotSupportedException();
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public void OpenAccount()
        {
            CommonMethods.OpenUrl(_brandSpecificConstants.AccountSettingsUrl);
        }

        public async Task SetLoginUserFromQuery(string query)
        {
            // For example, "token=abc&x=1" gives "abc"; without a token parameter the value is an
            // empty string, and SetLoginUserFromToken then returns without signing in.
            var queryParams = HttpUtility.ParseQueryString(query);
            var customToken = queryParams.Get("token") ?? string.Empty;
            await SetLoginUserFromToken(customToken);
        }

        public async Task SetLoginUserFromToken(string customToken)
        {
            try
            {
                if (string.IsNullOrEmpty(customToken))
                {
                    return;
                }
                // The user must be stored before ReloadPremiumState runs, because that method
                // reads the logged-in user from settings.
                var loginUser = await _tokenManager.SignInWithCustomTokenAsync(customToken);
                _appSettingsContext.UpdateLoginUser(loginUser);
                await ReloadPremiumState();
            }
            catch (TaskCanceledException ex)
            {
                Logger.Warn(ex, "Timeout setting QB login user from token");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error setting QB login user from token");
            }
        }

        public async Task ReloadPremiumState()
        {
            try
            {
                if (!_appSettingsContext.IsUserLoggedIn())
                {
                    return;
                }
                bool isPremium = await _tokenManager.GetIsPremium(_appSettingsContext.GetLoginUser().UserName, _appSettingsContext.GetLoginUser().IdToken);
                // The flag is written only when the check succeeds; after any failure the value
                // stored earlier is kept.
                _appSettingsContext.UpdateIsPremium(isPremium);
            }
            catch (TaskCanceledException ex)
            {
                Logger.Warn(ex, "Timeout checking QB premium state");
            }
            catch (Exception ex)
            {
                Logger.Error("Error setting QB is premium user", ex);
            }
        }

        /// <summary>
        /// Returns false both when no user is logged in and on any failure, so false does not mean
        /// the banner was explicitly declined.
        /// </summary>
        public async Task<bool> GetIsPrivacyBannerAccepted()
        {
            try
            {
                if (!_appSettingsContext.IsUserLoggedIn())
                {
                    return false;
                }
                
                return await _tokenManager.GetIsPrivacyBannerAccepted(_appSettingsContext.GetLoginUser().UserName, _appSettingsContext.GetLoginUser().IdToken);
            }
            catch (TaskCanceledException ex)
            {
                Logger.Warn(ex, "Timeout checking QB privacy banner acceptance state");
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("Error checking QB privacy banner acceptance state", ex);
                return false;
            }
        }

        public async Task ValidateUser()
        {
            try
            {
                if (!_appSettingsContext.IsUserLoggedIn())
                {
                    return;
                }

                // Refreshes the token whether or not it has expired, stores the new user, and then
                // reloads premium state.
                LoginUser loginUser = await _tokenManager.RefreshIdTokenAsync(_appSettingsContext.GetLoginUser().RefreshToken);
                _appSettingsContext.UpdateLoginUser(loginUser);
                await ReloadPremiumState();
            }
            catch (TaskCanceledException ex)
            {
                Logger.Warn(ex, "Timeout validating user session");
            }
            catch (RetrieveTokenException)
            {
                ExpireSession();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error validating user session");
            }
        }

        private void ExpireSession()
        {
            Logger.Trace("Invalidating session due to token retrieval failure");
            // Settings are cleared before the callback runs, so handlers see the login user
            // already deleted.
            _appSettingsContext.DeleteLoginUser();
            SessionInvalidatedAction.Invoke();
        }

        public async Task<string> GetUserIdToken()
        {
            try
            {
                // If the current token is still valid, return it immediately without checking the network.
                // This ensures the app remains usable during connectivity issues or server outages
                // while the token is not yet expired.
                if (!IsLastTokenExpired())
                {
                    return _appSettingsContext.GetLoginUser().IdToken;
                }

                // If the token has expired and there is no refresh token, the method returns an
                // empty string and leaves the stored user unchanged.
                if (string.IsNullOrEmpty(_appSettingsContext.GetLoginUser().RefreshToken))
                {
                    return string.Empty;
                }
                // Only attempt to refresh the token if the current one has expired.
                var loginUser = await _tokenManager.RefreshIdTokenAsync(_appSettingsContext.GetLoginUser().RefreshToken);
                // Storing the refreshed user lets the next call's expiry check see the new
                // IdTokenExpiration.
                _appSettingsContext.UpdateLoginUser(loginUser);
                return loginUser.IdToken;
            }
            catch (RetrieveTokenException)
            {
                ExpireSession();
                return string.Empty;
            }
            catch (TaskCanceledException ex)
            {
                Logger.Warn(ex, "Timeout refreshing user ID token");
                return string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to get user ID token");
                return string.Empty;
            }
        }

        public string TransformTrackingEvent(string eventName, string type)
        {
            // For example, eventName "open" with type "click" gives "extension/click/open".
            return $"extension/{type}/{eventName}";
        }

        internal bool IsLastTokenExpired()
        {
            // A token counts as expired one second before its expiration. With an expiration of
            // 12:00:00.5 and a current time of 11:59:59.8, the threshold is 12:00:00.8, so the
            // token is treated as expired. The expiration must be in UTC to compare correctly with
            // UtcNow.
            return _appSettingsContext.GetLoginUser().IdTokenExpiration < DateTime.UtcNow.AddSeconds(1);
        }

        public void OpenDictionary()
        {
            CommonMethods.OpenUrl(_brandSpecificConstants.PersonalDictionaryUrl);
        }

        public async Task HandleWebSessionLogout()
        {
            try
            {
                // First get the user without clearing it
                var loginUser = _appSettingsContext.GetLoginUser();
                
                Logger.Debug("Calling logout API");
                // Do logout network operations
                string idToken = loginUser.IdToken;
                await _tokenManager.HandleLogoutAsync(idToken);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "HandleLogoutAsync call failed.");
            }
        }

        public string GetPremiumUrl(string referrer)
        {
            // The referrer is appended with no separator, so the base address must already end
            // with whatever the referrer needs, such as "ref=".
            return $"{_brandSpecificConstants.PremiumUrl}{referrer}";
        }

        public string GetUpgradeUrl(string referrer)
        {
            return $"{_brandSpecificConstants.UpgradeUrl}{referrer}";
        }
    }
}
