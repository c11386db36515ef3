/*
 * Declares the read-only values that vary by brand: a brand name, a protocol name, analytics keys,
 * web addresses, extension ids and names, editor route lists, dates and localized links.
 * Implementations supply the values and consumers only read them. QbSpecificMethods reads
 * AccountSettingsUrl, PersonalDictionaryUrl, PremiumUrl and UpgradeUrl from it.
 */
using System;
using System.Collections.Generic;
using DraleDex.Common.Models;

namespace DraleDex.Common.BrandSpecific
{
    public interface IBrandSpecificConstants
    {
        string BrandName { get; }
        string UriProtocolName { get; }
        string AmplitudeApiKey { get; }
        string AmplitudeDevApiKey { get; }
        string WordAddInUrl { get; }
        string ChromeWebExtensionUrl { get; }
        string BaseUrl { get; }
        string LoginUrl { get; }
        string SignUpUrl { get; }
        string PrivacyPolicyUrl { get; }
        string ServiceTermsUrl { get; }
        string FeedbackUrl { get; }
        string PremiumUrl { get; }
        string UpgradeUrl { get; }
        string CancelSubscriptionUrl { get; }
        string Insights { get; }
        /// <summary>
        /// These three members give language variants of one link, told apart only by their suffix:
        /// default, de and fr.
        /// </summary>
        string UnsupportedAppReadMoreUrl_default { get; }
        string UnsupportedAppReadMoreUrl_de { get; }
        string UnsupportedAppReadMoreUrl_fr { get; }
        string EditorUrl { get; }
        string EditorLoginUrl { get; }
        string EditorNewDocUrl { get; }
        string EditorSettingsUrl { get; }
        string AccountSettingsUrl { get; }
        string PersonalDictionaryUrl { get; }
        /// <summary>
        /// There is one article address for each pair of host app and language, Word or Outlook
        /// with En or De.
        /// </summary>
        string UserExperienceArticleWordEn { get; }
        string UserExperienceArticleWordDe { get; }
        string UserExperienceArticleOutlookEn { get; }
        string UserExperienceArticleOutlookDe { get; }
        string ChromeExtensionId { get; }
        string EdgeExtensionId { get; }
        string WordExtensionId { get; }
        string WordExtensionName { get; }
        string EdgeBaseUrl{ get; }
        string EdgeWebExtensionUrl{ get; }
        string EnableEdgeExtensionPageUrl{ get; }
        string EnableChromeExtensionPageUrl{ get; }
        /// <summary>
        /// Both members return List&lt;string&gt;, so a caller can change the list it gets; whether
        /// other callers see that change depends on whether the implementation returns a shared
        /// instance.
        /// </summary>
        List<string> AllowedEditorRoutes { get; }
        List<string> NotAllowedEditorRoutes { get; }
        List<EnhanceUserExperienceLinks> EnhanceUserExperienceLinks { get; }
        /// <summary>
        /// The interface fixes no time zone for these dates, so each value's DateTimeKind comes
        /// from the implementation.
        /// </summary>
        DateTime NoticePeriodStart { get; }
        DateTime PolicyEffectiveDate { get; }
        DateTime GracePeriodEnd { get; }
        /// <summary>
        /// These members return LocalizedWebLink objects instead of the single string used by
        /// PrivacyPolicyUrl and ServiceTermsUrl.
        /// </summary>
        LocalizedWebLink QuavizoTermsOfServiceLocalized { get; }
        LocalizedWebLink ServiceTermsLocalized { get; }
        LocalizedWebLink PrivacyPolicyLocalized { get; }
        string BackToSchoolPromotionLink { get; }
        /// <summary>
        /// Each promotion period is a start and end pair; the contract does not require the start
        /// to come before the end.
        /// </summary>
        DateTime NonEUCountriesPromotionPeriodStart { get; }
        DateTime NonEUCountriesPromotionPeriodEnd { get; }
        DateTime EUCountriesPromotionPeriodStart { get; }
        DateTime EUCountriesPromotionPeriodEnd { get; }
    }
}
