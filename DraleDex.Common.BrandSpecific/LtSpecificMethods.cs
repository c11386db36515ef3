/*
 * Carries out one brand's behaviour behind IBrandSpecificMethods by combining the injected
 * constants with settings, navigation and premium-check callables. Navigation methods pass a URL
 * from the constants to the editor navigation, and lookups match application names against
 * EnhanceUserExperienceLinks. Login data parsed from a query string is written into the settings.
 * ReloadPremiumState and ValidateUser act only when those settings report a logged-in user, and
 * then write a premium flag back.
 */
namespace DraleDex.Common.BrandSpecific;

using AppSettings;
using Models.CoreChecker.Exception;
using Models;
using NLog;
using System.Web;
using Windows.ApplicationModel;

public class LtSpecificMethods : IBrandSpecificMethods
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IBrandSpecificConstants _brandSpecificConstants;
    private readonly EditorNavigation _editorNavigation;
    private readonly IAppSettings _appSettingsContext;
    private readonly SendSessionInvalidatedNotification _sessionInvalidatedAction;
    private readonly LoadPremiumStateAction _loadPremiumStateAction;

    public LtSpecificMethods(
        IBrandSpecificConstants brandSpecificConstants,
        EditorNavigation editorNavigation,
        IAppSettings appSettingsContext,
        SendSessionInvalidatedNotification sendSessionInvalidatedNotification,
        LoadPremiumStateAction loadPremiumStateAction)
    {
        _brandSpecificConstants = brandSpecificConstants;
        _editorNavigation = editorNavigation;
        _appSettingsContext = appSettingsContext;
        _sessionInvalidatedAction = sendSessionInvalidatedNotification;
        _loadPremiumStateAction = loadPremiumStateAction;
    }

    // Helper to get the startup task.
    public async Task<StartupTask> GetStartupTaskAsync()
    {
        // The identifier must match a startup task declared in the app package manifest. The
        // returned object reports and changes whether the app starts at sign-in.
        return await StartupTask.GetAsync("DraleDex.Desktop");
    }

    public bool AppShowsForUserEnhancementHint(string appName)
    {
        // Matches with string.Equals, which is ordinal and case-sensitive, so an app name that
        // differs only in case finds nothing. A null appName yields false rather than throwing.
        return _brandSpecificConstants.EnhanceUserExperienceLinks.Any(e => e.ProcessName.Equals(appName));
    }

    public EnhanceUserExperienceLinks? GetEnhanceUserExperienceLinksPerApp(string appName)
    {
        // Uses the same matching as above, and returns the first matching entry or null when none
        // matches.
        return _brandSpecificConstants.EnhanceUserExperienceLinks.FirstOrDefault(e => e.ProcessName.Equals(appName));
    }

    public void OpenAccount()
    {
        _editorNavigation.Invoke(_brandSpecificConstants.AccountSettingsUrl);
    }

    public async Task SetLoginUserFromQuery(string query)
    {
        // ParseQueryString skips a leading question mark and URL-decodes values. For example,
        // ?user=a%20b&token=t yields user "a b" and token t, and with no userId key the UserId is
        // empty. A key given twice comes back from Get as its values joined by a comma.
        var queryStringCollection = HttpUtility.ParseQueryString(query);
        var username = queryStringCollection.Get("user") ?? string.Empty;
        var token = queryStringCollection.Get("token") ?? string.Empty;
        var userId = queryStringCollection.Get("userId") ?? string.Empty;

        var loginUser = new LoginUser
        {
            UserName = username,
            IdToken = token,
            UserId = userId
        };
        _appSettingsContext.UpdateLoginUser(loginUser);
    }

    public Task SetLoginUserFromToken(string customToken)
    {
        return Task.CompletedTask;
    }

    public Task<bool> GetIsPrivacyBannerAccepted()
    {
        return Task.FromResult(false);
    }

    public async Task ReloadPremiumState()
    {
        if (!_appSettingsContext.IsUserLoggedIn()) return;

        // Any exception from the check is logged at debug level and leaves isPremium false, so the
        // stored flag is set to non-premium instead of keeping its earlier value.
        bool isPremium = false;
        try
        {
            isPremium = await _loadPremiumStateAction.Invoke();
        }
        catch (Exception exception)
        {
            // may fail in offline mode or if user bypasses events
            Logger.Debug(exception, "Failed to check for paid subscription after login");
        }
        _appSettingsContext.UpdateIsPremium(isPremium);
    }

    public async Task ValidateUser()
    {
        if (!_appSettingsContext.IsUserLoggedIn()) return;

        bool isPremium = false;
        try
        {
            isPremium = await _loadPremiumStateAction.Invoke();
        }
        catch (RejectedException)
        {
            // A rejection from the premium check clears the stored login and sends the
            // session-invalidated notification, and the non-premium flag is still written below.
            // This catch must stay above the general one, which would otherwise take it.
            _appSettingsContext.DeleteLoginUser();
            _sessionInvalidatedAction.Invoke();
        }
        catch (Exception exception)
        {
            // may fail in offline mode or if user bypasses events
            Logger.Debug(exception, "Failed to check for paid subscription while verifying user");
        }
        _appSettingsContext.UpdateIsPremium(isPremium);
    }

    public Task<string> GetUserIdToken()
    {
        return Task.FromResult(_appSettingsContext.GetLoginUser().IdToken);
    }

    public string TransformTrackingEvent(string eventName, string type)
    {
        return eventName;
    }

    public void OpenDictionary()
    {
        _editorNavigation.Invoke(_brandSpecificConstants.PersonalDictionaryUrl);
    }

    public Task HandleWebSessionLogout()
    {
        return Task.CompletedTask;
    }

    public string GetPremiumUrl(string referrer)
    {
        return _brandSpecificConstants.PremiumUrl;
    }

    public string GetUpgradeUrl(string referrer)
    {
        return _brandSpecificConstants.UpgradeUrl;
    }
}
