using Windows.ApplicationModel;
using DraleDex.Common.Models;
using System.Threading.Tasks;

namespace DraleDex.Common.BrandSpecific
{
    public interface IBrandSpecificMethods
    {
        public Task<StartupTask> GetStartupTaskAsync();
        
        /// <summary>
        /// Checks whether for this app it's worth informing the user about
        /// showing additional user experience data for enhanced product experience
        /// </summary>
        public bool AppShowsForUserEnhancementHint(string appName);
        /// <summary>
        /// Gets the user experience links (in different country languages) for a particular app
        /// </summary>
        public EnhanceUserExperienceLinks GetEnhanceUserExperienceLinksPerApp(string appName);
        void OpenAccount();
        Task SetLoginUserFromQuery(string query);
        Task SetLoginUserFromToken(string customToken);
        Task ReloadPremiumState();
        Task ValidateUser();
        Task<string> GetUserIdToken();
        Task<bool> GetIsPrivacyBannerAccepted();

        string TransformTrackingEvent(string eventName, string type);

        void OpenDictionary();

        Task HandleWebSessionLogout();

        string GetPremiumUrl(string referrer);
        string GetUpgradeUrl(string referrer);
    }
}
