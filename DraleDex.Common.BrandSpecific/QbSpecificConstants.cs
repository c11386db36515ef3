/*
 * Supplies the second brand's fixed configuration through the same IBrandSpecificConstants
 * interface, on its own BaseUrl. Most site addresses are derived from BaseUrl, while the extension
 * store links splice the extension identifiers between a fixed store prefix and a tracking query.
 * Each read recomputes the property, so lists and LocalizedWebLink objects are new on every
 * access. The legal links and a regional promotion schedule are held as literals.
 */
using DraleDex.Common.Models;
namespace DraleDex.Common.BrandSpecific;

public class QbSpecificConstants : IBrandSpecificConstants
{
    public string BrandName => "Galvavio";
    public string UriProtocolName => "galvavio";
    public string AmplitudeApiKey => "AMPLITUDE_API_KEY";
    public string AmplitudeDevApiKey => "AMPLITUDE_DEV_API_KEY";
    public string WordAddInUrl => "ms-word:https://api.addins.store.office.com/addinstemplate/en-US/7bf846ec-905a-5edd-b162-83498f9a8674/WORD_ADDIN_ID/none/GalvaVio.docx?omexsrctype=1";
    /// <summary>
    /// The extension identifier is inserted as a path segment between the store prefix and a fixed
    /// UTM query. The last parameter of that query, utm_content, is left without a value.
    /// </summary>
    public string ChromeWebExtensionUrl => "https://chromewebstore.google.com/detail/galvavio-ai-writing-and-g/"+ ChromeExtensionId + "?utm_source=windows-app&utm_medium=referral&utm_campaign=bundled_extension_web_store&utm_content=";
    /// <summary>
    /// The Edge store link follows the same pattern, prefixed with microsoft-edge: so that Windows
    /// opens it in Edge.
    /// </summary>
    public string EdgeWebExtensionUrl => "microsoft-edge:https://microsoftedge.microsoft.com/addons/detail/galvavio-ai-writing-and-/"+ EdgeExtensionId + "?utm_source=windows-app&utm_medium=referral&utm_campaign=bundled_extension_web_store&utm_content=";
    public string BaseUrl => @"https://writing-assistant.example/";
    public string LoginUrl => $@"{BaseUrl}desktop/login?context=windows";
    public string QuavizoTermsOfServiceUrl => "https://www.parent-company.example/terms-of-service";
    public string SignUpUrl => $@"{BaseUrl}signup?returnUrl=/desktop/login?context=windows";
    public string PrivacyPolicyUrl => $@"{BaseUrl}privacy";
    public string ServiceTermsUrl => $@"{BaseUrl}terms";
    public string FeedbackUrl => "https://forms.gle/FEEDBACK_FORM_ID";
    /// <summary>
    /// PremiumUrl and UpgradeUrl end with an empty referrer parameter, so any text appended to the
    /// string becomes that parameter's value.
    /// </summary>
    public string PremiumUrl => BaseUrl + "premium?product=windows-app-active&referrer=";
    public string UpgradeUrl => BaseUrl + "upgrade?product=windows-app-active&referrer=";
    public string CancelSubscriptionUrl => $@"{BaseUrl}settings?menu=plan";
    public string Insights => $@"{BaseUrl}blog/";
    public string UnsupportedAppReadMoreUrl_default => throw new NotImplementedException();
    public string UnsupportedAppReadMoreUrl_de => throw new NotImplementedException();
    public string UnsupportedAppReadMoreUrl_fr => throw new NotImplementedException();
    public string EditorUrl => throw new NotImplementedException();
    public string EditorLoginUrl => throw new NotImplementedException();
    public string EditorNewDocUrl => throw new NotImplementedException();
    public string EditorSettingsUrl => throw new NotImplementedException();
    /// <summary>
    /// Written as a full literal rather than from BaseUrl, so a change to BaseUrl does not move it.
    /// It shares the settings page with AccountSettingsUrl and CancelSubscriptionUrl, which pick
    /// other menu values.
    /// </summary>
    public string PersonalDictionaryUrl => "https://writing-assistant.example/settings?menu=preferences&tab=dictionary";

    /// <summary>
    /// These routes sit on hosts other than BaseUrl, and none is derived from it. A new list is
    /// built on each read.
    /// </summary>
    public List<string> AllowedEditorRoutes =>
    [
        "https://dev-workspace-one.writing-assistant-dev.example/ai-chat",
        "https://dev-workspace-two.writing-assistant-dev.example/docs",
        "https://app.writing-assistant.example/unified-ai-chat",
        "https://app.writing-assistant.example/ai-chat",
        "https://app.writing-assistant.example/docs"
    ];
    public List<string> NotAllowedEditorRoutes => throw new NotImplementedException();
    public string AccountSettingsUrl => $@"{BaseUrl}settings?menu=profile";
    public string UserExperienceArticleWordEn => throw new NotImplementedException();
    public string UserExperienceArticleWordDe => throw new NotImplementedException();
    public string UserExperienceArticleOutlookEn => throw new NotImplementedException();
    public string UserExperienceArticleOutlookDe => throw new NotImplementedException();
    public string ChromeExtensionId => "CHROME_EXTENSION_ID";
    public string EdgeExtensionId => "EDGE_EXTENSION_ID";
    public string WordExtensionId => "WORD_ADDIN_ID";
    public string WordExtensionName => "GalvaVioAddin";
    public string EdgeBaseUrl => "microsoft-edge:" + BaseUrl;
    public List<EnhanceUserExperienceLinks> EnhanceUserExperienceLinks => throw new NotImplementedException();
    /// <summary>
    /// The Edge page carries the microsoft-edge: prefix, while the Chrome page is a plain https
    /// address.
    /// </summary>
    public string EnableEdgeExtensionPageUrl => "microsoft-edge:https://writing-assistant.example/enable-edge-extension";
    public string EnableChromeExtensionPageUrl => "https://writing-assistant.example/enable-chrome-extension";

    public DateTime NoticePeriodStart => new(2026, 7, 21);
    public DateTime PolicyEffectiveDate => new(2026, 8, 21);
    public DateTime GracePeriodEnd => new(2026, 9, 21);

    // these links are the same as in Lt version right now, but obviously could differ in the future
    public LocalizedWebLink QuavizoTermsOfServiceLocalized => new("QuavizoTermsOfService")
    {
        LinkEn = @"https://www.parent-company.example/legal/terms-of-service",
        LinkDe = @"https://www.parent-company.example/legal/eu-terms-of-service?lang=de",
#nullable disable
        LinkFr = @"https://www.parent-company.example/legal/eu-terms-of-service?lang=fr",
#nullable restore
        LinkEs = @"https://www.parent-company.example/legal/eu-terms-of-service?lang=es",
        LinkNl = @"https://www.parent-company.example/legal/eu-terms-of-service?lang=nl",
        LinkPt = @"https://www.parent-company.example/legal/terms-of-service?lang=pt-br",
    };
    /// <summary>
    /// Unlike the Lt constants, the Portuguese service terms and privacy links use a plain language
    /// segment with no region.
    /// </summary>
    public LocalizedWebLink ServiceTermsLocalized => new("ServiceTerms")
    {
        LinkEn = @"https://writing-assistant.example/terms",
        LinkDe = @"https://writing-assistant.example/de/terms",
        LinkFr = @"https://writing-assistant.example/fr/terms",
        LinkEs = @"https://writing-assistant.example/es/terms",
        LinkNl = @"https://writing-assistant.example/nl/terms",
        LinkPt = @"https://writing-assistant.example/pt/terms",
    };
    public LocalizedWebLink PrivacyPolicyLocalized => new("PrivacyPolicy")
    {
        LinkEn = @"https://writing-assistant.example/privacy",
        LinkDe = @"https://writing-assistant.example/de/privacy",
        LinkFr = @"https://writing-assistant.example/fr/privacy",
        LinkEs = @"https://writing-assistant.example/es/privacy",
        LinkNl = @"https://writing-assistant.example/nl/privacy",
        LinkPt = @"https://writing-assistant.example/pt/privacy",
    };
    /// <summary>
    /// A full literal with coupon, product and referrer already filled in. It targets the same
    /// upgrade path as UpgradeUrl but is not built from it.
    /// </summary>
    public string BackToSchoolPromotionLink =>
        "https://writing-assistant.example/upgrade?coupon=WRITESAVE40&p=12&product=windows-app-active&referrer=sale-on-app-home";
    /// <summary>
    /// Two promotion windows, non-EU then EU. Each spans 14 days from start to end, and the EU
    /// window opens 14 days after the non-EU one closes. All values are midnight with unspecified
    /// DateTimeKind.
    /// </summary>
    public DateTime NonEUCountriesPromotionPeriodStart => new(2026, 8, 23);
    public DateTime NonEUCountriesPromotionPeriodEnd => new(2026, 9, 6);
    public DateTime EUCountriesPromotionPeriodStart => new(2026, 9, 20);
    public DateTime EUCountriesPromotionPeriodEnd => new(2026, 10, 4);
}
