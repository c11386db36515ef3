/*
 * Supplies one brand's fixed configuration through IBrandSpecificConstants: names, store and
 * extension identifiers, web addresses, support article links, localized legal links and fixed
 * dates. Most web addresses are built from BaseUrl by concatenation or interpolation, so the
 * slashes on each side of a join decide the final path. Every property is expression-bodied, so
 * each read recomputes its value, and each list or LocalizedWebLink read returns a new object that
 * callers can change without affecting later reads.
 */
namespace DraleDex.Common.BrandSpecific;

using DraleDex.Common.Models;

public class LtSpecificConstants : IBrandSpecificConstants
{
    public string BrandName => "DraleDex";
    public string UriProtocolName => "draledex";
    public string AmplitudeApiKey => "AMPLITUDE_API_KEY";
    public string AmplitudeDevApiKey => "AMPLITUDE_DEV_API_KEY";
    /// <summary>
    /// The ms-word: scheme hands this address to Word. The WORD_ADDIN_ID segment is written into
    /// the literal rather than built from WordExtensionId, so changing the add-in identifier means
    /// editing both.
    /// </summary>
    public string WordAddInUrl => "ms-word:https://api.addins.store.office.com/addinstemplate/en-US/7bf846ec-905a-5edd-b162-83498f9a8674/WORD_ADDIN_ID/none/DraleDex.docx?omexsrctype=1";
    public string ChromeWebExtensionUrl => BaseUrl + "services#browsers";
    /// <summary>
    /// Most addresses here start from this value. Its trailing slash is required, because the
    /// derived properties append paths with no leading slash and would otherwise run host and path
    /// together.
    /// </summary>
    public string BaseUrl => @"https://grammar-checker.example/";
    public string LoginUrl => $@"{BaseUrl}app-login/desktop";
    public string SignUpUrl => $@"{BaseUrl}register";
    public string PrivacyPolicyUrl => $@"{BaseUrl}legal/privacy";
    public string ServiceTermsUrl => $@"{BaseUrl}legal/terms";
    public string FeedbackUrl => $@"{BaseUrl}desktop-survey/";
    public string PremiumUrl => $@"{BaseUrl}premium?utm_source=win_app";
    public string UpgradeUrl => $@"{BaseUrl}upgrade?utm_source=win_app";
    /// <summary>
    /// Resolves to the same address as AccountSettingsUrl, but it is written out from BaseUrl
    /// instead of derived from EditorSettingsUrl, so a change to the editor paths does not reach
    /// it.
    /// </summary>
    public string CancelSubscriptionUrl => $@"{BaseUrl}editor/settings/account";
    public string Insights => $@"{BaseUrl}insights/";
    public string UnsupportedAppReadMoreUrl_default => Insights + "post/product-windows-app/";
    public string UnsupportedAppReadMoreUrl_de => Insights + "de/beitrag/windows-app/";
    public string UnsupportedAppReadMoreUrl_fr => Insights + "fr/poste/application-windows/";
    public string EditorUrl => $@"{BaseUrl}editor";
    /// <summary>
    /// A composite format string: {0} takes the e-mail and {1} the token when passed to
    /// string.Format. It uses + rather than $, because interpolation would treat the braces as
    /// expressions.
    /// </summary>
    public string EditorLoginUrl => BaseUrl + "webextension/login?email={0}&addon_token={1}";
    /// <summary>
    /// EditorUrl has no trailing slash, so each derived editor address starts its suffix with one.
    /// EditorSettingsUrl in turn feeds AccountSettingsUrl and PersonalDictionaryUrl.
    /// </summary>
    public string EditorNewDocUrl => $@"{EditorUrl}/new";
    public string EditorSettingsUrl => $@"{EditorUrl}/settings";
    public string AccountSettingsUrl => $@"{EditorSettingsUrl}/account";
    public string PersonalDictionaryUrl => $@"{EditorSettingsUrl}/dictionary";
    public string UserExperienceArticleWordEn => @"https://support-desk.example/en/support/solutions/articles/44002493058-how-to-disable-microsoft-word-s-native-checker-for-optimal-use-of-the-app";
    public string UserExperienceArticleWordDe => @"https://support-desk.example/de/support/solutions/articles/44002493058-so-deaktivieren-sie-den-nativen-korrekturleser-von-microsoft-word-f%C3%BCr-eine-optimale-nutzung-der-app";
    public string UserExperienceArticleOutlookEn => @"https://support-desk.example/en/support/solutions/articles/44002493061-how-to-disable-microsoft-outlook-s-native-checker-for-optimal-use-of-the-app";
    public string UserExperienceArticleOutlookDe => @"https://support-desk.example/de/support/solutions/articles/44002493061-so-deaktivieren-sie-den-nativen-korrekturleser-von-microsoft-outlook-f%C3%BCr-eine-optimale-nutzung-der-app";
    public string ChromeExtensionId => "CHROME_EXTENSION_ID";
    public string EdgeExtensionId => "EDGE_EXTENSION_ID";
    public string WordExtensionId => "WORD_ADDIN_ID";
    public string WordExtensionName => "DraleDexAddin";
    public string EdgeBaseUrl => "microsoft-edge:" + BaseUrl;
    public string EdgeWebExtensionUrl => "microsoft-edge:https://extensions/?id=" + EdgeExtensionId;

    /// <summary>
    /// Nine entries write the host out literally, and the last three are derived from BaseUrl, so a
    /// change to BaseUrl updates only those three. A new list is built on every read.
    /// </summary>
    public List<string> AllowedEditorRoutes =>
    [
        @"https://grammar-checker.example/editor",
        @"https://grammar-checker.example/user-login",
        @"https://grammar-checker.example/login",
        @"https://grammar-checker.example/logout",
        @"https://grammar-checker.example/register",
        @"https://grammar-checker.example/team-dictionary",
        @"https://grammar-checker.example/team-style-guide",
        @"https://grammar-checker.example/webextension/login",
        @"https://grammar-checker.example/editor/new",
        EditorSettingsUrl,
        AccountSettingsUrl,
        PersonalDictionaryUrl
    ];

    public List<string> NotAllowedEditorRoutes =>
    [
        @"https://grammar-checker.example/",
    ];

    /// <summary>
    /// The string passed to each constructor is the process name that LtSpecificMethods compares,
    /// ordinally and case-sensitively, with an application name. Only the English and German links
    /// are set.
    /// </summary>
    public List<EnhanceUserExperienceLinks> EnhanceUserExperienceLinks =>
    [
        new EnhanceUserExperienceLinks("MS Word")
        {
            LinkEn = UserExperienceArticleWordEn,
            LinkDe = UserExperienceArticleWordDe
        },
        new EnhanceUserExperienceLinks("MS Outlook")
        {
            LinkEn = UserExperienceArticleOutlookEn,
            LinkDe = UserExperienceArticleOutlookDe
        }
    ];
    public string EnableEdgeExtensionPageUrl => throw new NotImplementedException();
    public string EnableChromeExtensionPageUrl => throw new NotImplementedException();

    /// <summary>
    /// Three fixed dates at midnight with unspecified DateTimeKind, in ascending order: notice
    /// start, effective date, grace end. QbSpecificConstants returns the same three values.
    /// </summary>
    public DateTime NoticePeriodStart => new(2026, 7, 21);
    public DateTime PolicyEffectiveDate => new(2026, 8, 21);
    public DateTime GracePeriodEnd => new(2026, 9, 21);

    public LocalizedWebLink QuavizoTermsOfServiceLocalized => new("QuavizoTermsOfService")
    {
        LinkEn = @"https://www.parent-company.example/legal/terms-of-service",
        LinkDe = @"https://www.parent-company.example/legal/eu-terms-of-service?lang=de",
        LinkFr = @"https://www.parent-company.example/legal/eu-terms-of-service?lang=fr",
        LinkEs = @"https://www.parent-company.example/legal/eu-terms-of-service?lang=es",
        LinkNl = @"https://www.parent-company.example/legal/eu-terms-of-service?lang=nl",
        LinkPt = @"https://www.parent-company.example/legal/terms-of-service?lang=pt-br",
    };

    /// <summary>
    /// The localized legal links are full literals rather than built from BaseUrl. The English
    /// service terms and privacy links match ServiceTermsUrl and PrivacyPolicyUrl, and the
    /// Portuguese ones use a region-qualified path segment.
    /// </summary>
    public LocalizedWebLink ServiceTermsLocalized => new("ServiceTerms")
    {
        LinkEn = @"https://grammar-checker.example/legal/terms",
        LinkDe = @"https://grammar-checker.example/de/legal/terms",
        LinkFr = @"https://grammar-checker.example/fr/legal/terms",
        LinkEs = @"https://grammar-checker.example/es/legal/terms",
        LinkNl = @"https://grammar-checker.example/nl/legal/terms",
        LinkPt = @"https://grammar-checker.example/pt-BR/legal/terms"
    };
    public LocalizedWebLink PrivacyPolicyLocalized => new("PrivacyPolicy")
    {
        LinkEn = @"https://grammar-checker.example/legal/privacy",
        LinkDe = @"https://grammar-checker.example/de/legal/privacy",
        LinkFr = @"https://grammar-checker.example/fr/legal/privacy",
        LinkEs = @"https://grammar-checker.example/es/legal/privacy",
        LinkNl = @"https://grammar-checker.example/nl/legal/privacy",
        LinkPt = @"https://grammar-checker.example/pt-BR/legal/privacy"
    };
    public string BackToSchoolPromotionLink => string.Empty;
    /// <summary>
    /// All four promotion dates are default(DateTime), which is DateTime.MinValue, so each start
    /// equals its end.
    /// </summary>
    public DateTime NonEUCountriesPromotionPeriodStart => default;
    public DateTime NonEUCountriesPromotionPeriodEnd => default;
    public DateTime EUCountriesPromotionPeriodStart => default;
    public DateTime EUCountriesPromotionPeriodEnd => default;
}
