/*
 * Keeps the app's user settings in memory and writes every change through the injected IStorage,
 * which groups values by section and key. The constructor first fetches GeoIP data, then loads
 * each setting once through a private Read method, so most getters answer from fields without
 * touching storage. Setters update the field, write the key, and some publish an event through the
 * event aggregator so other components can react. An empty stored uid marks a first run: a new uid
 * is created and default languages and enabled apps are written. The three privacy-banner values
 * are the exception: they are read from storage on every call rather than cached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using DraleDex.AppSettings.Storage;
using DraleDex.Common;
using DraleDex.Common.Models;
using DraleDex.Common.Models.InterProductCommunication;
using DraleDex.EventAggregator.Events;
using DraleDex.EventAggregator;
using DraleDex.GeoIP;
using DraleDex.GeoIP.Models;
using Newtonsoft.Json;
using NLog;
using ViewControl = DraleDex.Common.Models.ViewControl;

namespace DraleDex.AppSettings;

public class AppSettingsStorage : IAppSettings
{
    private readonly IStorage _storage;
    private readonly GeoIpService _geoIpService;
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// InstalledUICulture is the UI culture the operating system was installed with, not the
    /// current thread culture. Its two-letter language code picks the default mother tongue and the
    /// OS language added to the default preferred languages.
    /// </summary>
    private readonly CultureInfo _ci = CultureInfo.InstalledUICulture;
    private List<Language> _preferredLanguages;
    private Language _motherTongue;
    private LanguageVariant _languageVariantPortuguese;
    private LanguageVariant _languageVariantCatalan;
    private LanguageVariant _languageVariantGerman;
    private LanguageVariant _languageVariantEnglish;
    private List<SupportedApplication> _enabledApps;
    private bool _pickyModeEnabled;
    private LoginUser _loginUser;
    private bool _premiumState;
    /// <summary>
    /// Kept only in memory. While DeleteLoginUser runs it makes IsUserLoggedIn return false even
    /// though _loginUser still holds the old user name.
    /// </summary>
    private bool _logoutPending;
    private string _uid;
    private Guid _trayIconGuid;
    private HotKey _hotKey;
    private bool _hotkeyEnabled;
    private bool _insiderModeEnabled;
    private bool _betaHintShown;
    private int _testingGroup;
    /// <summary>
    /// Names of apps whose notice was already given. Presence in this list, mirrored as keys in the
    /// UserExperienceEnhancementNotified section, is the whole record; the stored value is ignored
    /// when read back.
    /// </summary>
    private List<string> _userExperienceNotifiedApp = [];
    private int _onboardingStepTracked;
    private bool _overlayBorderVisible;
    private bool _onlyUsePreferredLanguages;
    private string _userCountry;
    private GeoIpInfo _geoIpInfo;
    private Dictionary<string, ViewControl.WidgetAlignment> _perAppWidgetAlignment = [];
    private bool _widgetEnabled;
    private bool _appInstalledTracked;
    private bool _successAnimationShown;
    private bool _authWallSkipped;
    private bool _authWallHasLoggedIn;
    private bool _doNotShowLaunchWindow;
    private bool _hideWindowOnStartup;
    /// <summary>
    /// Initial value only; ReadAllSettings replaces it with the stored value, which also defaults
    /// to true.
    /// </summary>
    private bool _openOnSystemStart = true; // Default to auto-launch on Windows startup
    private Dictionary<string, bool> _sidePanelSupportedApps = new();
    private Dictionary<CoreServices, string> _toolboxSelection = new();
    private bool _wordExtenstionDeeplinkTriggered;
    private bool _webExtensionsBundlingTriggered;
    private string _receivedUtm = string.Empty;
    private bool _aiChatPrivacyPolicyAccepted;
    /// <summary>
    /// Guards both the device id and the received UTM string, so writes to either are serialised
    /// against each other.
    /// </summary>
    private readonly object _deviceIdLock = new();
    private string _deviceId;
    private bool _tryItBannerShown;
    private Dictionary<ProductType, ProductInstallationState> _productInstallationStates = new();
    /// <summary>
    /// Keyed by ProductType name rather than the enum, because the whole map is saved as one JSON
    /// string-to-string object under a single AppSettings key.
    /// </summary>
    private ConcurrentDictionary<string, string> _productInstallationTriggers = new();
    private AssistantSidebarTab _assistantSidebarSelectedTab;

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public AppSettingsStorage(IStorage storage, GeoIpService geoIpService, IEventAggregator eventAggregator)
    {
        _storage = storage;
        _geoIpService = geoIpService;
        _eventAggregator = eventAggregator;
        // Must run before ReadAllSettings: ReadUserCountry and, on a first run, GenerateDefaults
        // (reached through ReadUid) both read _geoIpInfo.
        GenerateGeoIpInfo();
        ReadAllSettings();
    }


    /// <summary>
    /// Order matters here. _premiumState is read before _loginUser because ReadLoginUser copies it
    /// through GetIsPremium. _enabledApps is read before _uid because a first run calls
    /// GenerateDefaults from ReadUid, and SetAppEnabledState can only update the cached apps once
    /// the list exists. GenerateDefaults also replaces _motherTongue and _preferredLanguages, which
    /// were read just before.
    /// </summary>
    private void ReadAllSettings()
    {
        _preferredLanguages = ReadPreferredLanguages();
        _languageVariantPortuguese = ReadLanguageVariantPortuguese();
        _languageVariantCatalan = ReadLanguageVariantCatalan();
        _languageVariantGerman = ReadLanguageVariantGerman();
        _languageVariantEnglish = ReadLanguageVariantEnglish();
        _motherTongue = ReadMotherTongue();
        // While this read runs _enabledApps is still null, so legacy migration inside it only
        // writes storage; the in-memory flags are then set from the EnabledAppsV2 section at the
        // end of ReadEnabledApps.
        _enabledApps = ReadEnabledApps();
        _pickyModeEnabled = ReadPickyMode();
        _premiumState = ReadPremiumState();
        _loginUser = ReadLoginUser();
        _uid = ReadUid();
        _trayIconGuid = ReadTrayIconGuid();
        _hotkeyEnabled = ReadHotKeyEnabled();
        _hotKey = ReadHotKey();
        _insiderModeEnabled = ReadInsiderMode();
        _betaHintShown = ReadBetaHintShown();
        _testingGroup = ReadTestingGroup();
        _userExperienceNotifiedApp = ReadUserExperienceNotifiedApps();
        _onboardingStepTracked = ReadOnBoardingStepTracked();
        _overlayBorderVisible = ReadOverlayVisible();
        _onlyUsePreferredLanguages = ReadOnlyUsePreferredLanguages();
        _userCountry = ReadUserCountry();
        _openOnSystemStart = ReadOpenOnSystemStart();
        _widgetEnabled = ReadWidgetEnabled();
        _perAppWidgetAlignment = ReadPerAppWidgetAlignments();
        _appInstalledTracked = ReadAppInstalledTracked();
        _successAnimationShown = ReadSuccessAnimationShown();
        _authWallSkipped = ReadAuthWallSkipped();
        _authWallHasLoggedIn = ReadAuthWallHasLoggedIn();
        _sidePanelSupportedApps = ReadSidePanelSupportedApps();
        _toolboxSelection = ReadToolboxSelection();
        _doNotShowLaunchWindow = ReadDoNotShowLaunchWindow();
        _hideWindowOnStartup = ReadHideWindowOnStartup();
        _wordExtenstionDeeplinkTriggered = ReadWordExtensionDeeplinkTriggered();
        _webExtensionsBundlingTriggered = ReadWebExtensionsBundlingTriggered();
        _deviceId = ReadDeviceId();
        _tryItBannerShown = ReadTryItBannerShown();
        _productInstallationStates = ReadProductInstallationStates();
        _productInstallationTriggers = ReadProductInstallationTriggers();
        _receivedUtm = ReadReceivedUtm();
        _aiChatPrivacyPolicyAccepted = ReadAiChatPrivacyPolicyAccepted();
        _assistantSidebarSelectedTab = ReadAssistantSidebarSelectedTab();
    }

    private void GenerateGeoIpInfo()
    {
        _geoIpInfo = _geoIpService.GetGeoIp();
    }

    /// <summary>
    /// Prefers the GeoIP country name, falls back to the English name of the current Windows
    /// region, and returns "N/A" if any step throws.
    /// </summary>
    private string? ReadUserCountry()
    {
        try
        {
            if (_geoIpInfo != null && !string.IsNullOrEmpty(_geoIpInfo.GeoIpCountryName))
            {
                return _geoIpInfo.GeoIpCountryName;
            }

            return RegionInfo.CurrentRegion.EnglishName;
        }
        catch
        {
            return "N/A";
        }
    }

    /// <summary>
    /// Stored as a list of key/value pairs whose keys are language ids; the values are ignored.
    /// Only keys matching a LanguageId in Constants.DefaultLanguages survive, kept in stored order,
    /// so an unknown id saved by SetPreferredLanguages silently disappears on the next read.
    /// Returns an empty list when nothing is stored.
    /// </summary>
    private List<Language> ReadPreferredLanguages()
    {
        Logger.Trace("ReadAllPreferredLanguages");
        var languages = new List<Language>();
        _storage.GetValue("UserLanguages", "preferredLanguages", new List<KeyValuePair<string, object>>())
            .Where(item => Constants.DefaultLanguages.Any(language => item.Key.Equals(language.LanguageId)))
            .ToList()
            .ForEach(item =>
            {
                languages.Add(Constants.DefaultLanguages.FirstOrDefault(language => language.LanguageId.Equals(item.Key)));
            });

        Logger.Trace("read preferred languages : " + string.Join(", ", languages));

        return languages;
    }


    /// <summary>
    /// Resolution order: the stored id, else the OS language when it is one of the default
    /// languages, else the English id. The id is then mapped to a Language. For example, an OS
    /// culture of fr-FR yields "fr", which is used only if DefaultLanguages contains that id. A
    /// stored id with no match gives FirstOrDefault's default value.
    /// </summary>
    private Language ReadMotherTongue()
    {
        var osLanguage = _ci.TwoLetterISOLanguageName;
        var osLanguageInSupportedLanguages = Constants.DefaultLanguages.Find(x => x.LanguageId == osLanguage);
        var motherTongue = _storage.GetValue("UserLanguages", "motherTongue", string.Empty);
        if (string.IsNullOrEmpty(motherTongue))
        {
            motherTongue = osLanguageInSupportedLanguages?.LanguageId ?? Constants.LanguagesIDForVariants.English.ToString();
        }

        Logger.Trace("ReadMotherTongue: " + motherTongue);
        return Constants.DefaultLanguages.FirstOrDefault(x => x.LanguageId == motherTongue);
    }


    /// <summary>
    /// The stored variant id, or "pt_pt" when none is stored, is looked up in
    /// DefaultLanguageVariants. An id with no match yields the default value rather than an error.
    /// The Catalan, German and English readers below follow the same pattern with their own keys
    /// and defaults.
    /// </summary>
    private LanguageVariant ReadLanguageVariantPortuguese()
    {
        Logger.Trace("ReadLanguageVariantPortuguese");
        return Constants.DefaultLanguageVariants.FirstOrDefault(x =>
            x.LanguageVariantId.Equals(_storage.GetValue("UserLanguages", "dialectPortuguese", "pt_pt")));
    }

    private LanguageVariant ReadLanguageVariantCatalan()
    {
        Logger.Trace("ReadLanguageVariantCatalan");
        return Constants.DefaultLanguageVariants.FirstOrDefault(x =>
            x.LanguageVariantId.Equals(_storage.GetValue("UserLanguages", "dialectCatalan", "ca_es")));
    }

    private LanguageVariant ReadLanguageVariantGerman()
    {
        Logger.Trace("ReadLanguageVariantGerman");
        return Constants.DefaultLanguageVariants.FirstOrDefault(x =>
            x.LanguageVariantId.Equals(_storage.GetValue("UserLanguages", "dialectGerman", "de_de")));
    }

    private LanguageVariant ReadLanguageVariantEnglish()
    {
        Logger.Trace("ReadLanguageVariantEnglish");
        return Constants.DefaultLanguageVariants.FirstOrDefault(x =>
            x.LanguageVariantId == _storage.GetValue("UserLanguages", "dialectEnglish", "en_us"));
    }

    /// <summary>
    /// Builds the app list with each CheckingEnabled flag set from the EnabledAppsV2 section, where
    /// the presence of an app's name as a key means enabled. Before that, entries from the older
    /// EnabledApps section, keyed by process name, are migrated.
    /// </summary>
    private List<SupportedApplication> ReadEnabledApps()
    {
        Logger.Trace("ReadEnabledApps");

        var enabledApps = Constants.SupportedApplications;
        var LegacyEnabledApps = _storage.GetCategoryValues("EnabledApps");
        if (LegacyEnabledApps.Count > 0)
        {
            foreach (var legacyProcess in LegacyEnabledApps)
            {
                // Maps an old process name, compared in lower case, to the display name used in
                // EnabledAppsV2. Both "outlook" and "olk" map to "MS Outlook". Names not in the
                // switch are only logged.
                switch (legacyProcess.Key.ToLower())
                {
                    case "winword":
                        SetAppEnabledState("MS Word", true);
                        break;
                    case "outlook":
                    case "olk":
                        SetAppEnabledState("MS Outlook", true);
                        break;
                    case "notepad":
                        SetAppEnabledState("Notepad", true);
                        break;
                    case "wordpad":
                        SetAppEnabledState("Wordpad", true);
                        break;
                    case "whatsapp":
                        SetAppEnabledState("WhatsApp", true);
                        break;
                    case "slack":
                        SetAppEnabledState("Slack", true);
                        break;
                    default:
                        Logger.Debug("Unsupported legacy process (" + legacyProcess.Key + ")");
                        break;
                }

                // Every legacy key is removed after it is handled, including unsupported ones, so
                // the migration runs at most once per key.
                _storage.RemoveValue("EnabledApps", legacyProcess.Key);
            }
        }

        var storageEnabledApps = _storage.GetCategoryValues("EnabledAppsV2");
        foreach (var supportedApplication in enabledApps)
        {
            // Only key presence is checked, not the stored value. This matches SetAppEnabledState,
            // which removes the key on disable instead of writing false.
            supportedApplication.CheckingEnabled =
                storageEnabledApps.Exists(element => element.Key.Equals(supportedApplication.Name));
        }

        return enabledApps;
    }

    private bool ReadPickyMode()
    {
        return _storage.GetValue("AppSettings", "pickyMode", false);
    }

    /// <summary>
    /// IsPremium comes from the cached _premiumState, not from storage, so _premiumState must be
    /// current before this runs. The token expiration is stored as a tick count string by
    /// UpdateLoginUser and converted back by CommonMethods.ParseTokenExpiration.
    /// </summary>
    private LoginUser ReadLoginUser()
    {
        var loginUser = new LoginUser
        {
            UserName = _storage.GetValue("LoginUser", "username", string.Empty),
            UserId = _storage.GetValue("LoginUser", "userId", string.Empty),
            IdToken = _storage.GetValue("LoginUser", "token", string.Empty),
            RefreshToken = _storage.GetValue("LoginUser", "refreshToken", string.Empty),
            IdTokenExpiration = CommonMethods.ParseTokenExpiration(_storage.GetValue("LoginUser", "tokenExpiration", string.Empty)),
            IsPremium = GetIsPremium()
        };
        Logger.Trace($"ReadLoginUser: UserName:{loginUser.UserName} / UID:{loginUser.UserId} / IsPremium:{loginUser.IsPremium}");
        return loginUser;
    }

    private bool ReadPremiumState()
    {
        return _storage.GetValue("LoginUser", "isPremium", false);
    }


    /// <summary>
    /// A missing uid marks a first run. MakeUid then creates and stores a new id and writes the
    /// default languages and enabled apps as a side effect.
    /// </summary>
    private string ReadUid()
    {
        var uid = _storage.GetValue("AppSettings", "uid", string.Empty);
        if (!string.IsNullOrEmpty(uid))
        {
            return uid;
        }
        var newUid = MakeUid();
        _storage.SetValue("AppSettings", "uid", newUid);
        return newUid;
    }

    /// <summary>
    /// Returns the stored GUID when it parses. Otherwise a new one is generated and saved, so the
    /// value stays the same across restarts.
    /// </summary>
    private Guid ReadTrayIconGuid()
    {
        var guid = _storage.GetValue("AppSettings", "trayIconGuid", string.Empty);
        if (!string.IsNullOrEmpty(guid) && Guid.TryParse(guid, out var loadedGuid))
        {
            return loadedGuid;
        }
        var newGuid = Guid.NewGuid();
        _storage.SetValue("AppSettings", "trayIconGuid", newGuid.ToString());
        return newGuid;
    }

    /// <summary>
    /// The custom shortcut is stored as a HotKey JSON string written by SetEditorShortcut. When the
    /// value is missing, or deserialisation throws, the fallback is Ctrl+L.
    /// </summary>
    private HotKey ReadHotKey()
    {
        var customHotKeySetting = _storage.GetValue("AppSettings", "customShortcut", string.Empty);

        HotKey hotKey;
        if (!string.IsNullOrEmpty(customHotKeySetting))
        {
            try
            {
                hotKey = JsonConvert.DeserializeObject<HotKey>(customHotKeySetting);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Failed to deserialize hotkey from settings, using fallback  (CTRL + L):");
                hotKey = new HotKey(KeyModifier.Ctrl, Key.L);
            }
        }
        else
        {
            Logger.Trace("No hotkey defined in settings -> using default CTRL + L");
            return new HotKey(KeyModifier.Ctrl, Key.L);
        }

        return hotKey;
    }

    /// <summary>
    /// Configures the hotkey: Default is enabled
    /// Galvavio doesn't support the hotkey via the UI, so the settings will be set to disabled for builds that use the branding Galvavio
    /// </summary>
    private bool ReadHotKeyEnabled()
    {        
        var useAsDefault = !Flags.IsGalvavio;

        // A stored value always overrides the flag-based default.
        return _storage.GetValue("AppSettings", "customShortcutEnabled", useAsDefault);
    }


    private bool ReadInsiderMode()
    {
        return _storage.GetValue("AppSettings", "insiderModeEnabled", false);
    }

    private bool ReadPrivacyPolicyUpdateAccepted()
    {
        return !string.IsNullOrEmpty(_storage.GetValue("AppSettings", "privacyPolicyUpdateAccepted", string.Empty));
    }

    private bool ReadAiChatPrivacyPolicyAccepted()
    {
        return _storage.GetValue("AppSettings", "aiChatPrivacyPolicyAccepted", false);
    }

    /// <summary>
    /// The tab is stored as an int. A value outside the enum's defined members falls back to
    /// Commands, just as a missing key does.
    /// </summary>
    private AssistantSidebarTab ReadAssistantSidebarSelectedTab()
    {
        var value = _storage.GetValue("AppSettings", "assistantSidebarSelectedTab", (int)AssistantSidebarTab.Commands);
        if (Enum.IsDefined(typeof(AssistantSidebarTab), value))
        {
            return (AssistantSidebarTab)value;
        }

        return AssistantSidebarTab.Commands;
    }

    private bool ReadWidgetEnabled()
    {
        return _storage.GetValue("AppSettings", "widgetEnabled", true);
    }

    /// <summary>
    /// SetPerAppWidgetAlignment stores each alignment as an int. Here each stored value is cast
    /// back to the enum, keyed by app name.
    /// </summary>
    private Dictionary<string, ViewControl.WidgetAlignment> ReadPerAppWidgetAlignments()
    {
        var rawPerAppWidgetAlignment = _storage.GetCategoryValues("PerAppWidgetAlignment");
        return rawPerAppWidgetAlignment
            .ToDictionary(keyValuePair => keyValuePair.Key,
                keyValuePair => (ViewControl.WidgetAlignment)keyValuePair.Value);
    }

    /// <summary>
    /// Starts from every named supported application set to false, then applies stored values.
    /// Stored names that are not supported apps, and values whose text does not parse as a boolean,
    /// are skipped, so the result always covers exactly the supported app names.
    /// </summary>
    private Dictionary<string, bool> ReadSidePanelSupportedApps()
    {
        var rawSidePanelSupportedApps = _storage.GetCategoryValues("SidePanelSupportedApps");
        var mergedSidePanelSupportedApps = Constants.SupportedApplications
            .Where(app => !string.IsNullOrWhiteSpace(app.Name))
            .ToDictionary(app => app.Name, _ => false);

        foreach (var entry in rawSidePanelSupportedApps)
        {
            if (mergedSidePanelSupportedApps.ContainsKey(entry.Key)
                && bool.TryParse(entry.Value?.ToString(), out var enabled))
            {
                mergedSidePanelSupportedApps[entry.Key] = enabled;
            }
        }

        return mergedSidePanelSupportedApps;
    }

    private bool ReadBetaHintShown()
    {
        var value = _storage.GetValue("AppSettings", "betaHintShown", false);
        Logger.Trace($"BetaHintShown: {value}");
        return value;
    }

    private bool ReadAppInstalledTracked()
    {
        var value = _storage.GetValue("AppSettings", "appInstalledTracked", false);
        Logger.Trace($"AppInstalledTracked: {value}");
        return value;
    }

    private bool ReadSuccessAnimationShown()
    {
        var value = _storage.GetValue("AppSettings", "successAnimationShown", false);
        Logger.Trace($"SuccessAnimationShown: {value}");
        return value;
    }

    private bool ReadAuthWallSkipped()
    {
        return _storage.GetValue("AppSettings", "authWallSkipped", false);
    }

    private bool ReadAuthWallHasLoggedIn()
    {
        return _storage.GetValue("AppSettings", "authWallHasLoggedIn", false);
    }

    private bool ReadWordExtensionDeeplinkTriggered()
    {
        var value = _storage.GetValue("AppSettings", "wordExtensionDeeplinkTriggered", false);
        Logger.Trace($"WordExtenstionDeeplinkTriggered: {value}");
        return value;
    }

    private bool ReadWebExtensionsBundlingTriggered()
    {
        var value = _storage.GetValue("AppSettings", "webExtensionsBundlingTriggered", false);
        Logger.Trace($"WebExtensionsBundlingTriggered: {value}");
        return value;
    }

    private string ReadDeviceId()
    {
        var deviceId = _storage.GetValue("AppSettings", "deviceId", string.Empty);
        Logger.Trace($"ReadDeviceId: {(string.IsNullOrEmpty(deviceId) ? "(empty)" : deviceId)}");

        return deviceId;
    }

    private bool ReadDoNotShowLaunchWindow()
    {
        return _storage.GetValue("AppSettings", "doNotShowLaunchWindow", false);
    }

    private bool ReadHideWindowOnStartup()
    {
        return _storage.GetValue("AppSettings", "hideWindowOnStartup", false);
    }

    /// <summary>
    /// A stored value below zero, including the missing-key default of -1, triggers a one-time
    /// assignment. Random.Next(1, 3) excludes its upper bound, so the group is 1 or 2, and it is
    /// persisted so later runs keep it.
    /// </summary>
    private int ReadTestingGroup()
    {
        var value = _storage.GetValue("AppSettings", "testingGroup", -1);
        if (value < 0)
        {
            var random = new Random();
            value = random.Next(1, 3);
            _storage.SetValue("AppSettings", "testingGroup", value);
        }

        return value;
    }

    /// <summary>
    /// Only the keys of the category matter; each key is an app name recorded by
    /// UserExperienceNotifiedPerApp.
    /// </summary>
    private List<string> ReadUserExperienceNotifiedApps()
    {
        return _storage.GetCategoryValues("UserExperienceEnhancementNotified")
            .Select(element => element.Key).ToList();
    }

    private int ReadOnBoardingStepTracked()
    {
        return _storage.GetValue("AppSettings", "onBoardingStepTracked", 0);
    }
    private bool ReadOverlayVisible()
    {
        return _storage.GetValue("AppSettings", "overlayBorderVisible", false);
    }
    private bool ReadOnlyUsePreferredLanguages()
    {
        return _storage.GetValue("UserLanguages", "onlyUsePreferredLanguagesForLanguageDetection", true);
    }
    
    private bool ReadOpenOnSystemStart()
    {
        return _storage.GetValue("AppSettings", "openOnSystemStart", true); // Default to auto-launch
    }

    /// <summary>
    /// Keys are CoreServices names. Keys that Enum.TryParse cannot map to a member are dropped, and
    /// each value is kept as its string form.
    /// </summary>
    private Dictionary<CoreServices, string> ReadToolboxSelection()
    {
        Logger.Trace("ReadToolboxSelection");
        var selection = new Dictionary<CoreServices, string>();
        var values = _storage.GetCategoryValues("ToolboxSelection");

        foreach (var kv in values)
        {
            if (Enum.TryParse<CoreServices>(kv.Key, out var service))
            {
                selection[service] = kv.Value.ToString();
            }
        }

        return selection;
    }

    /// <summary>
    /// Missing or blank text, bad JSON, and JSON that deserialises to null all give an empty map
    /// instead of an exception.
    /// </summary>
    private ConcurrentDictionary<string, string> ReadProductInstallationTriggers()
    {
        try
        {
            string v = _storage.GetValue(section: "AppSettings",
                key: "productInstallationTriggers",
                defaultValue: "");

            if (string.IsNullOrWhiteSpace(v))
                return new ConcurrentDictionary<string, string>();

            var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(v);
            return dict != null
                ? new ConcurrentDictionary<string, string>(dict)
                : new ConcurrentDictionary<string, string>();
        }
        catch
        {
            return new ConcurrentDictionary<string, string>();
        }
    }

    private string ReadReceivedUtm() 
    {
        var utm = _storage.GetValue("AppSettings", "receivedUtm", string.Empty);
        Logger.Trace($"ReadReceivedUtm: {(string.IsNullOrEmpty(utm) ? "(empty)" : utm)}");
        return utm;
    }

    /// <summary>
    /// Rewrites the whole trigger map as one JSON object on every change, so the stored value
    /// always matches the dictionary in memory.
    /// </summary>
    private void SaveProductInstallationTriggers()
    {
        var s = JsonConvert.SerializeObject(_productInstallationTriggers);
        _storage.SetValue("AppSettings", "productInstallationTriggers", s);
    }

    #region IAppSettings

    public event IAppSettings.EventHandler? LogoutEvent;


    public List<Language> GetAllPreferredLanguages()
    {
        return _preferredLanguages;
    }
    public bool GetOnlyUsePreferredLanguages()
    {
        Logger.Trace($"GetOnlyUsePreferredLanguages: {_onlyUsePreferredLanguages}");
        return _onlyUsePreferredLanguages;
    }

    public void SetOnlyUsePreferredLanguages(bool enabled)
    {
        _onlyUsePreferredLanguages = enabled;
        _storage.SetValue("UserLanguages", "onlyUsePreferredLanguagesForLanguageDetection", enabled);
    }

    /// <summary>
    /// Each id is stored with the value true, and the list is then re-read. This filters the cache
    /// down to ids known in Constants.DefaultLanguages while storage keeps every id passed in.
    /// </summary>
    public void SetPreferredLanguages(string[] ids)
    {
        Logger.Trace("SetPreferredLanguages: " + string.Join(",", ids));
        var list = ids.Select(id => new KeyValuePair<string, object>(id, true)).ToList();
        _storage.SetValue("UserLanguages", "preferredLanguages", list);
        _preferredLanguages = ReadPreferredLanguages();
    }

    public Language GetMotherTongue()
    {
        Logger.Trace("GetMotherTongue " + _motherTongue.LanguageId + " / " + _motherTongue.LanguageName);
        return _motherTongue;
    }

    public void SetMotherTongue(string languageId)
    {
        Logger.Trace("SetMotherTongue: " + languageId);
        _storage.SetValue("UserLanguages", "motherTongue", languageId);
        // Re-reading applies ReadMotherTongue's fallback, so an empty id resolves to the OS
        // language or English instead of being cached as empty.
        _motherTongue = ReadMotherTongue();
    }

    public LanguageVariant GetLanguageVariantPortuguese()
    {
        return _languageVariantPortuguese;
    }

    public void SetLanguageVariantPortuguese(string languageId)
    {
        Logger.Trace("SetLanguageVariantPortuguese: " + languageId);
        _storage.SetValue("UserLanguages", "dialectPortuguese", languageId);
        _languageVariantPortuguese = ReadLanguageVariantPortuguese();
    }

    public LanguageVariant GetLanguageVariantCatalan()
    {
        return _languageVariantCatalan;
    }

    public void SetLanguageVariantCatalan(string languageId)
    {
        Logger.Trace("SetLanguageVariantCatalan: " + languageId);
        _storage.SetValue("UserLanguages", "dialectCatalan", languageId);
        _languageVariantCatalan = ReadLanguageVariantCatalan();
    }

    public LanguageVariant GetLanguageVariantGerman()
    {
        return _languageVariantGerman;
    }

    public void SetLanguageVariantGerman(string languageId)
    {
        Logger.Trace("SetLanguageVariantGerman: " + languageId);
        _storage.SetValue("UserLanguages", "dialectGerman", languageId);
        _languageVariantGerman = ReadLanguageVariantGerman();
    }

    public LanguageVariant GetLanguageVariantEnglish()
    {
        return _languageVariantEnglish;
    }

    public void SetLanguageVariantEnglish(string languageId)
    {
        Logger.Trace("SetLanguageVariantEnglish: " + languageId);
        _storage.SetValue("UserLanguages", "dialectEnglish", languageId);
        _languageVariantEnglish = ReadLanguageVariantEnglish();
    }

    public List<SupportedApplication> GetEnabledApps()
    {
        Logger.Trace("GetEnabledApps");
        // Insider mode returns the cached list itself. Otherwise callers get a new list without
        // InsiderOnly apps, whose items are still the cached objects.
        return _insiderModeEnabled ? _enabledApps : _enabledApps.Where(a => !a.InsiderOnly).ToList();
    }

    /// <summary>
    /// Enabling writes the app name as a key with the value true. Disabling removes the key, but
    /// only when it holds true, because key presence alone means enabled when apps are read back.
    /// The null-conditional skips the in-memory update while _enabledApps is still unset during
    /// ReadEnabledApps. The change event is published on every call, including during startup.
    /// </summary>
    public void SetAppEnabledState(string appName, bool isEnabled)
    {
        Logger.Trace($"SetAppEnabledState: {appName} => {isEnabled}");

        _enabledApps?.Find(e => e.Name.Equals(appName))!.CheckingEnabled = isEnabled;

        if (isEnabled)
        {
            _storage.SetValue("EnabledAppsV2", appName, true);
        }
        else if (_storage.GetValue("EnabledAppsV2", appName, false))
        {
            _storage.RemoveValue("EnabledAppsV2", appName);
        }

        _eventAggregator.Publish<EnabledAppsChangedEvent>(new EnabledAppsChangedEvent());
    }

    public bool GetPickyMode()
    {
        Logger.Trace($"GetPickyMode: {_pickyModeEnabled}");
        return _pickyModeEnabled;
    }

    public void SetPickyMode(bool isPickyMode)
    {
        Logger.Trace($"SetPickyMode: {isPickyMode}");
        _pickyModeEnabled = isPickyMode;
        _storage.SetValue("AppSettings", "pickyMode", isPickyMode);
    }

    public LoginUser GetLoginUser()
    {
        Logger.Trace($"GetLoginUser: {_loginUser?.UserId} | premium: {_loginUser?.IsPremium}");
        return _loginUser;
    }

    public bool IsUserLoggedIn()
    {
        Logger.Trace("IsUserLoggedIn");
        // Logged in means a non-empty cached user name and no logout in progress.
        return !_logoutPending && !string.IsNullOrEmpty(_loginUser?.UserName);
    }

    /// <summary>
    /// Steps run in this order. The pending flag is set first so handlers of the logged-out event
    /// already see IsUserLoggedIn as false. The banner values are reset, the event is published,
    /// and then all stored login keys are removed. Re-reading afterwards yields a user with empty
    /// strings and IsPremium false because _premiumState was cleared.
    /// </summary>
    public void DeleteLoginUser()
    {
        Logger.Trace("DeleteLoginUser");
        _logoutPending = true;

        // User might remain logged out without re-authenticating. When they eventually login again,
        // the privacy policy needs to be accepted again.
        ResetPrivacyPolicyBannerAug2026();

        _eventAggregator.Publish<LoginUserChangedEvent>(new LoginUserChangedEvent(false));
        Logger.Trace("ClearLoginUserData");
        _loginUser = new LoginUser();
        _premiumState = false;
        _storage.RemoveValue("LoginUser", "username");
        _storage.RemoveValue("LoginUser", "userId");
        _storage.RemoveValue("LoginUser", "token");
        _storage.RemoveValue("LoginUser", "refreshToken");
        _storage.RemoveValue("LoginUser", "tokenExpiration");
        _storage.RemoveValue("LoginUser", "isPremium");
        _premiumState = false;
        _loginUser = ReadLoginUser();
        _logoutPending = false;
    }

    public void UpdateLoginUser(LoginUser loginUser)
    {
        Logger.Trace($"UpdateLoginUser: UserName:{loginUser.UserName} / UID:{loginUser.UserId}");
        // Checked before _logoutPending is cleared, so a call made while a logout is pending
        // counts as a change from logged out to logged in.
        var wasLoggedIn = IsUserLoggedIn();
        _logoutPending = false;

        // Re-login detected (previously logged out, now logged in): re-prompt for privacy policy
        if (!wasLoggedIn && !string.IsNullOrEmpty(loginUser.UserName))
        {
            ResetPrivacyPolicyBannerAug2026();
        }

        // isPremium is not written here; the re-read user takes IsPremium from the cached
        // _premiumState, which UpdateIsPremium maintains separately.
        _storage.SetValue("LoginUser", "username", loginUser.UserName);
        _storage.SetValue("LoginUser", "userId", loginUser.UserId);
        _storage.SetValue("LoginUser", "token", loginUser.IdToken);
        _storage.SetValue("LoginUser", "refreshToken", loginUser.RefreshToken);
        // The expiration is saved as its tick count in text form, the form ReadLoginUser passes to
        // CommonMethods.ParseTokenExpiration.
        _storage.SetValue("LoginUser", "tokenExpiration", loginUser.IdTokenExpiration.Ticks.ToString());
        _loginUser = ReadLoginUser();

        _eventAggregator.Publish<LoginUserChangedEvent>(new LoginUserChangedEvent(true));
    }

    /// <summary>
    /// Changes the cached LoginUser object in place and publishes LoginUserChangedEvent(true)
    /// whether premium was granted or removed.
    /// </summary>
    public void UpdateIsPremium(bool isPremium)
    {
        Logger.Trace($"UpdateIsPremium: {isPremium}");
        _premiumState = isPremium;
        _loginUser.IsPremium = isPremium;
        _storage.SetValue("LoginUser", "isPremium", isPremium);
        _eventAggregator.Publish<LoginUserChangedEvent>(new LoginUserChangedEvent(true));
    }

    public string GetUid()
    {
        Logger.Trace("GetUid: " + _uid);
        return _uid;
    }

    private bool GetIsPremium()
    {
        Logger.Trace($"GetIsPremium: {_premiumState}");
        return _premiumState;
    }

    public Guid GetTrayIconGuid()
    {
        Logger.Trace($"GetTrayIconGuid: {_trayIconGuid}");
        return _trayIconGuid;
    }

    public HotKey GetEditorShortcutKey()
    {
        Logger.Trace("GetEditorShortcutKey");
        return _hotKey;
    }

    public void SetEditorShortcut(HotKey key)
    {
        Logger.Trace("SetEditorShortcut :" + key.Description);
        _hotKey = key;
        // Saved as JSON so ReadHotKey can deserialise the same HotKey on the next start.
        _storage.SetValue("AppSettings", "customShortcut", JsonConvert.SerializeObject(key));
    }

    public bool GetEditorShortcutEnabled()
    {
        return _hotkeyEnabled;
    }

    public void SetEditorShortcutEnabled(bool value)
    {
        Logger.Trace($"SetEditorShortcutEnabled: {value}");
        _hotkeyEnabled = value;
        _storage.SetValue("AppSettings", "customShortcutEnabled", value);
    }

    public bool GetInsiderMode()
    {
        Logger.Trace($"GetInsiderMode: {_insiderModeEnabled}");
        return _insiderModeEnabled;
    }

    public void SetInsiderMode(bool value)
    {
        _insiderModeEnabled = value;
        _storage.SetValue("AppSettings", "insiderModeEnabled", value);
    }

    public bool BetaHintShown()
    {
        Logger.Trace($"BetaHintShown: {_betaHintShown}");
        return _betaHintShown;
    }

    public void SetBetaHintShown()
    {
        Logger.Trace("SetBetaHintShown");
        _betaHintShown = true;
        _storage.SetValue("AppSettings", "betaHintShown", true);
    }

    public bool GetAppInstalledTracked()
    {
        Logger.Trace($"AppInstalledTracked: {_appInstalledTracked}");
        return _appInstalledTracked;
    }

    public void SetAppInstalledTracked()
    {
        Logger.Trace("SetAppInstalledTracked");
        _appInstalledTracked = true;
        _storage.SetValue("AppSettings", "appInstalledTracked", true);
    }

    public bool GetSuccessAnimationShown()
    {
        Logger.Trace($"SuccessAnimationShown: {_successAnimationShown}");
        return _successAnimationShown;
    }

    public void SetSuccessAnimationShown()
    {
        Logger.Trace("SetSuccessAnimationShown");
        _successAnimationShown = true;
        _storage.SetValue("AppSettings", "successAnimationShown", true);
    }

    public bool GetAuthWallSkipped()
    {
        Logger.Trace($"GetAuthWallSkipped: {_authWallSkipped}");
        return _authWallSkipped;
    }

    public void SetAuthWallSkipped(bool value)
    {
        Logger.Trace($"SetAuthWallSkipped: {value}");
        _authWallSkipped = value;
        _storage.SetValue("AppSettings", "authWallSkipped", value);
    }

    public bool GetAuthWallHasLoggedIn()
    {
        Logger.Trace($"GetAuthWallHasLoggedIn: {_authWallHasLoggedIn}");
        return _authWallHasLoggedIn;
    }

    public void SetAuthWallHasLoggedIn(bool value)
    {
        Logger.Trace($"SetAuthWallHasLoggedIn: {value}");
        _authWallHasLoggedIn = value;
        _storage.SetValue("AppSettings", "authWallHasLoggedIn", value);
    }

    public string GetDeviceId()
    {
        Logger.Trace($"GetDeviceId: {(string.IsNullOrEmpty(_deviceId) ? "(empty)" : _deviceId)}");
        return _deviceId;
    }

    /// <summary>
    /// Blank or whitespace ids are ignored, so once set the id cannot be cleared through this
    /// method. The lock keeps the field and storage write in step with GenerateDeviceId.
    /// </summary>
    public void SetDeviceId(string deviceId)
    {
        if (string.IsNullOrWhiteSpace(deviceId))
        {
            Logger.Warn("SetDeviceId: Attempted to set empty/null Device ID, ignoring");
            return;
        }

        lock (_deviceIdLock)
        {
            _deviceId = deviceId;
            _storage.SetValue("AppSettings", "deviceId", deviceId);
        }
    }


    public bool HasDeviceId()
    {
        var hasId = !string.IsNullOrEmpty(_deviceId);
        Logger.Trace($"HasDeviceId: {hasId}");
        return hasId;
    }

    /// <summary>
    /// Generates a device_id, sets it in memory and persists it into settings, and returns it
    /// </summary>
    public string GenerateDeviceId()
    {
        // Check and create happen under one lock, so two concurrent callers get the same id and
        // only one is generated and stored.
        lock (_deviceIdLock)
        {
            if (HasDeviceId())
            {
                Logger.Trace($"GenerateDeviceId: Device ID already present, keeping existing {_deviceId}");
                return _deviceId;
            }

            var newId = CommonMethods.GetDeviceId();
            // PERF: direct assign to avoid recursive lock reentry on SetDeviceId; it's fine we're holding the lock
            _deviceId = newId;
            _storage.SetValue("AppSettings", "deviceId", newId);
            Logger.Trace($"GenerateDeviceId: Generated and stored {newId}");

            return newId;
        }
    }

    public bool GetWordExtensionDeeplinkTriggered()
    {
        Logger.Trace($"WordExtensionDeeplinkTriggered: {_wordExtenstionDeeplinkTriggered}");
        return _wordExtenstionDeeplinkTriggered;
    }

    public bool GetWebExtensionsBundlingTriggered()
    {
        Logger.Trace($"WebExtensionsBundlingTriggered: {_webExtensionsBundlingTriggered}");
        return _webExtensionsBundlingTriggered;
    }

    public void SetWordExtensionDeeplinkTriggered()
    {
        Logger.Trace("SetWordExtensionDeeplinkTriggered");
        _wordExtenstionDeeplinkTriggered = true;
        _storage.SetValue("AppSettings", "wordExtensionDeeplinkTriggered", true);
    }

    public void SetWebExtensionsBundlingTriggered()
    {
        Logger.Trace("SetWebExtensionsBundlingTriggered");
        _webExtensionsBundlingTriggered = true;
        _storage.SetValue("AppSettings", "webExtensionsBundlingTriggered", true);
    }

    public int GetTestingGroup()
    {
        Logger.Trace($"GetTestingGroup: {_testingGroup}");
        return _testingGroup;
    }

    /// <summary>
    /// Works as a test-and-set. The first call for an app records it in memory and storage and
    /// returns false; every later call returns true. For example, "Slack" returns false once, then
    /// true on each later call and after a restart.
    /// </summary>
    public bool UserExperienceNotifiedPerApp(string appName)
    {
        Logger.Trace("UserExperienceNotifiedPerApp: " + appName);
        if (!_userExperienceNotifiedApp.Contains(appName))
        {
            _userExperienceNotifiedApp.Add(appName);
            _storage.SetValue("UserExperienceEnhancementNotified", appName, true);
            return false;
        }

        return true;
    }

    public bool GetOverlayBordersEnabled()
    {
        Logger.Trace($"GetOverlayBordersEnabled: {_overlayBorderVisible}");
        return _overlayBorderVisible;
    }

    public void SetOverlayBordersEnabled(bool enabled)
    {
        Logger.Trace($"SetOverlayBordersEnabled: {enabled}");
        _overlayBorderVisible = enabled;
        _storage.SetValue("AppSettings", "overlayBorderVisible", enabled);
    }

    public string GetUserCountry()
    {
        return _userCountry;
    }

    /// <summary>
    /// Without GeoIP data the user is treated as outside the EU.
    /// </summary>
    public bool IsUserInEuCountry()
    {
        return _geoIpInfo?.IsEUCountry ?? false;
    }

    public bool GetOpenOnSystemStart()
    {
        return _openOnSystemStart;
    }

    public void SetOpenOnSystemStart(bool enabled)
    {
        Logger.Trace($"SetOpenOnSystemStart: {enabled}");
        _openOnSystemStart = enabled;
        _storage.SetValue("AppSettings", "openOnSystemStart", enabled);
    }

    public void SetWidgetEnabled(bool enabled)
    {
        _widgetEnabled = enabled;
        _storage.SetValue("AppSettings", "widgetEnabled", enabled);
    }

    public bool GetWidgetEnabled()
    {
        return _widgetEnabled;
    }

    /// <summary>
    /// Blank app names are ignored. The alignment is persisted as its int value, which
    /// ReadPerAppWidgetAlignments casts back.
    /// </summary>
    public void SetPerAppWidgetAlignment(string appName, ViewControl.WidgetAlignment alignment)
    {
        if (!string.IsNullOrWhiteSpace(appName))
        {
            _perAppWidgetAlignment[appName] = alignment;
            _storage.SetValue("PerAppWidgetAlignment", appName, (int)alignment);
        }
    }

    public ViewControl.WidgetAlignment GetPerAppWidgetAlignment(string appName)
    {
        // Apps with no stored alignment default to Right.
        return _perAppWidgetAlignment.GetValueOrDefault(appName, ViewControl.WidgetAlignment.Right);
    }

    public bool GetSidePanelEnabled(string appName)
    {
        Logger.Trace($"GetSidePanelEnabled: {appName}");
        // When Flags.IsGalvavio is false the side panel is reported off for every app, whatever is
        // stored.
        if (!Flags.IsGalvavio)
            return false;
        // Defaults to false
        return !string.IsNullOrWhiteSpace(appName)
               && _sidePanelSupportedApps.TryGetValue(appName, out var enabled)
               && enabled;
    }

    public void SetSidePanelEnabled(string appName, bool enabled)
    {
        Logger.Trace($"SetSidePanelEnabled: {appName} => {enabled}");
        // Only names found in Constants.SupportedApplications are accepted, which keeps storage in
        // line with the keys ReadSidePanelSupportedApps builds at startup.
        if (string.IsNullOrWhiteSpace(appName)
            || !Constants.SupportedApplications.Any(app => app.Name == appName))
        {
            return;
        }

        _sidePanelSupportedApps[appName] = enabled;
        _storage.SetValue("SidePanelSupportedApps", appName, enabled);
    }

    public string GetToolboxSelection(CoreServices service)
    {
        Logger.Trace($"GetToolboxSelection: {service}");
        // A service with no selection returns an empty string rather than null.
        return _toolboxSelection.TryGetValue(service, out var value) ? value : string.Empty;
    }

    public void SetToolboxSelection(CoreServices service, string value)
    {
        Logger.Trace($"SetToolboxSelection: {service} => {value}");
        _toolboxSelection[service] = value;
        // The key is the enum name, which ReadToolboxSelection parses back with Enum.TryParse.
        _storage.SetValue("ToolboxSelection", service.ToString(), value);
    }

    public bool NeedToShowOnboardingScreen()
    {
        // True while the tracked onboarding step is still below the InvitationToEnhanceMyHow
        // value. Combined with the next check, the screen is needed only when both hold. This uses
        // the full cached app list, including insider-only apps, whatever the insider mode.
        var hasShownOnboarding = _onboardingStepTracked < ((int)OnboardingMessage.InvitationToEnhanceMyHow);
        var noActiveServices = !_enabledApps.Any(e => e.CheckingEnabled);

        Logger.Trace($"NeedToShowOnboardingScreen: {noActiveServices && hasShownOnboarding} | {_enabledApps.Count}");
        return noActiveServices && hasShownOnboarding;
    }

    /// <summary>
    /// Eight random bytes are each formatted as two uppercase hex digits, so the uid is 16
    /// characters; for example, byte 10 becomes "0A". Storing it and calling GenerateDefaults make
    /// this the first-run setup path.
    /// </summary>
    private string MakeUid()
    {
        var random = new Random();
        var id = new byte[8];
        random.NextBytes(id);
        var newId = string.Concat(Array.ConvertAll(id, x => x.ToString("X2")));
        _storage.SetValue("AppSettings", "uid", newId);

        GenerateDefaults();

        return newId;
    }

    private void GenerateDefaults()
    {
        Logger.Trace("GenerateDefaults");
        // English is always the first preferred language.
        var preferredLangList = new List<string> { Constants.LanguagesIDForVariants.English.ToString() };
        var osLanguage = _ci.TwoLetterISOLanguageName;
        var osLanguageInSupportedLanguages = Constants.DefaultLanguages.Find(x => x.LanguageId == osLanguage);
        // SetMotherTongue both stores and re-reads the value, replacing the _motherTongue cached
        // earlier in ReadAllSettings.
        SetMotherTongue(osLanguageInSupportedLanguages?.LanguageId ?? Constants.LanguagesIDForVariants.English.ToString());


        var osLangInSupportLanguages =
            Constants.DefaultLanguages.Where(x => x.LanguageId == osLanguage);
        // The check is a substring test against each entry already in the list, so the OS language
        // is added only when no existing entry contains its code.
        var alreadyContainsOsLanguageInPreferredLanguages = preferredLangList.Any(x => x.Contains(osLanguage));
        if (osLangInSupportLanguages != null && !alreadyContainsOsLanguageInPreferredLanguages)
        {
            preferredLangList.Add(osLanguage);
        }

        // When at least one GeoIP language is supported, every GeoIP language not yet listed is
        // appended. Unsupported ones are stored but dropped by ReadPreferredLanguages when the
        // list is re-read.
        if (_geoIpInfo != null && _geoIpInfo.GeoIpLanguages != null)
        {
            if (Constants.DefaultLanguages.Any(x => _geoIpInfo.GeoIpLanguages.Contains(x.LanguageId)))
            {
                var notContainedLanguages =
                    _geoIpInfo.GeoIpLanguages.Where(x => !preferredLangList.Contains(x)).ToList();
                preferredLangList.AddRange(notContainedLanguages);
            }
        }

        if (preferredLangList.Count > 0)
        {
            SetPreferredLanguages(preferredLangList.ToArray());
        }

        // Enables every named supported app. Each call writes EnabledAppsV2 and publishes an
        // EnabledAppsChangedEvent.
        Constants.SupportedApplications.ForEach(app =>
        {
            if (app.Name != null)
            {
                SetAppEnabledState(app.Name, true);
            }
        });
    }

    /// <summary>
    /// Steps are treated as ordered integers: storing a step marks it and every lower step as
    /// tracked.
    /// </summary>
    public void SetOnBoardingTracked(int step)
    {
        _onboardingStepTracked = step;
        _storage.SetValue("AppSettings", "onBoardingStepTracked", step);
        Logger.Trace($"SetOnBoardingTracked: {step}");
    }

    public bool GetOnBoardingTracked(int step)
    {
        Logger.Trace($"GetOnBoardingTracked: {step}");
        // For example, with step 3 tracked, asking about step 2 or 3 returns true and asking about
        // step 4 returns false.
        return _onboardingStepTracked >= step;
    }


    public bool GetDoNotShowLaunchWindow()
    {
        Logger.Trace($"GetDoNotShowLaunchWindow: {_doNotShowLaunchWindow}");
        return _doNotShowLaunchWindow;
    }

    public void SetDoNotShowLaunchWindow(bool value)
    {
        _doNotShowLaunchWindow = value;
        _storage.SetValue("AppSettings", "doNotShowLaunchWindow", value);
        Logger.Trace($"SetDoNotShowLaunchWindow: {value}");
    }

    public bool GetHideWindowOnStartup()
    {
        Logger.Trace($"GetHideWindowOnStartup: {_hideWindowOnStartup}");
        return _hideWindowOnStartup;
    }

    public void SetHideWindowOnStartup(bool value)
    {
        _hideWindowOnStartup = value;
        _storage.SetValue("AppSettings", "hideWindowOnStartup", value);
        Logger.Trace($"SetHideWindowOnStartup: {value}");
    }

    private bool ReadTryItBannerShown()
    {
        var value = _storage.GetValue("AppSettings", "tryItBannerShown", false);
        Logger.Trace($"TryItBannerShown (storage): {value}");
        return value;
    }

    /// <summary>
    /// Entries whose key is not a ProductType name are skipped. A value that is not a boxed int
    /// becomes -1, and any number that is not a defined ProductInstallationState member is dropped
    /// rather than cast.
    /// </summary>
    private Dictionary<ProductType, ProductInstallationState> ReadProductInstallationStates()
    {
        Logger.Trace("ReadProductInstallationStates");
        var states = new Dictionary<ProductType, ProductInstallationState>();
        var values = _storage.GetCategoryValues("ProductInstallationStates");

        foreach (var pair in values)
        {
            if (!Enum.TryParse<ProductType>(pair.Key, out var productType))
                continue;

            int stateValue = pair.Value switch
            {
                int i => i,
                _ => -1
            };

            if (Enum.IsDefined(typeof(ProductInstallationState), stateValue))
            {
                var state = (ProductInstallationState)stateValue;
                states[productType] = state;
                Logger.Trace($"Loaded {productType}: {state}");
            }
        }

        return states;
    }

    public bool GetTryItBannerShown()
    {
        Logger.Trace($"GetTryItBannerShown (cached): {_tryItBannerShown}");
        return _tryItBannerShown;
    }

    /// <summary>
    /// Writes and publishes only when the value actually changes, so repeated calls with the same
    /// value raise no event.
    /// </summary>
    public void SetTryItBannerShown(bool value)
    {
        if (_tryItBannerShown == value)
        {
            Logger.Trace($"SetTryItBannerShown: already {_tryItBannerShown}, skipping");
            return;
        }

        Logger.Trace($"SetTryItBannerShown: {value}");
        _tryItBannerShown = value;
        _storage.SetValue("AppSettings", "tryItBannerShown", value);
        _eventAggregator.Publish<TryItBannerShownEvent>(new TryItBannerShownEvent());
    }

    /// <summary>
    /// Returns null when no state was ever stored for the product, which lets callers tell
    /// "unknown" apart from any enum value.
    /// </summary>
    public ProductInstallationState? GetProductInstallationState(ProductType productType)
    {
        if (_productInstallationStates.TryGetValue(productType, out var state))
        {
            Logger.Trace($"GetProductInstallationState({productType}): {state}");
            return state;
        }

        Logger.Trace($"GetProductInstallationState({productType}): null (not stored)");
        return null;
    }

    public void SetProductInstallationState(ProductType productType, ProductInstallationState state)
    {
        Logger.Trace($"SetProductInstallationState: {productType} => {state}");

        _productInstallationStates[productType] = state;
        // Stored as an int so ReadProductInstallationStates can check it against the enum's
        // defined members.
        _storage.SetValue("ProductInstallationStates", productType.ToString(), (int)state);
    }

    /// <summary>
    /// A blank trigger text clears the product's entry; any other text replaces it. The whole map
    /// is saved after each change.
    /// </summary>
    public void SetProductInstallationTriggered(ProductType productType, string? triggerInfo)
    {
        if (string.IsNullOrWhiteSpace(triggerInfo))
        {
            _productInstallationTriggers.TryRemove(productType.ToString(), out _);
        }
        else
        {
            _productInstallationTriggers[productType.ToString()] = triggerInfo;
        }
        SaveProductInstallationTriggers();
    }

    public bool GetProductInstallationTriggered(ProductType productType)
    {
        return _productInstallationTriggers.ContainsKey(productType.ToString());
    }

    public string? GetProductInstallationTriggerInfo(ProductType productType)
    {
        return _productInstallationTriggers.TryGetValue(productType.ToString(), out var info) ? info : null;
    }

    /// <summary>
    /// True if any product has a trigger recorded.
    /// </summary>
    public bool GetProductInstallationTriggered()
    {
        return _productInstallationTriggers.Count > 0;
    }

    public string GetReceivedUtm()
    {
        lock (_deviceIdLock)
        {
            Logger.Trace($"GetReceivedUtm: {(string.IsNullOrEmpty(_receivedUtm) ? "(empty)" : _receivedUtm)}");
            return _receivedUtm;
        }
    }

    public void SetReceivedUtm(string utmData)
    {
        lock (_deviceIdLock)
        {
            Logger.Trace($"SetReceivedUtm: {(string.IsNullOrEmpty(utmData) ? "(clearing)" : utmData)}");
            // Null is stored as an empty string, so GetReceivedUtm never returns null after a set.
            _receivedUtm = utmData ?? string.Empty;
            _storage.SetValue("AppSettings", "receivedUtm", _receivedUtm);
        }
    }

    public bool GetAiChatPrivacyPolicyAccepted()
    {
        Logger.Trace($"GetAiChatPrivacyPolicyAccepted: {_aiChatPrivacyPolicyAccepted}");
        return _aiChatPrivacyPolicyAccepted;
    }

    public void SetAiChatPrivacyPolicyAccepted(bool accepted)
    {
        Logger.Trace($"SetAiChatPrivacyPolicyAccepted: {accepted}");
        _aiChatPrivacyPolicyAccepted = accepted;
        _storage.SetValue("AppSettings", "aiChatPrivacyPolicyAccepted", _aiChatPrivacyPolicyAccepted);
    }

    public AssistantSidebarTab GetAssistantSidebarSelectedTab()
    {
        Logger.Trace($"GetAssistantSidebarSelectedTab: {_assistantSidebarSelectedTab}");
        return _assistantSidebarSelectedTab;
    }

    public void SetAssistantSidebarSelectedTab(AssistantSidebarTab tab)
    {
        Logger.Trace($"SetAssistantSidebarSelectedTab: {tab}");
        _assistantSidebarSelectedTab = tab;
        _storage.SetValue("AppSettings", "assistantSidebarSelectedTab", (int)_assistantSidebarSelectedTab);
    }

    /// <summary>
    /// Read from storage on every call, not cached. Returns null when the key is missing, as after
    /// ResetPrivacyPolicyBannerAug2026, or when the stored text does not parse as a boolean. This
    /// gives three states: unanswered, true, or false.
    /// </summary>
    public bool? GetPrivacyPolicyBannerAug2026Accepted()
    {
        var value = _storage.GetValue("AppSettings", "privacyPolicyBannerAug2026Accepted", string.Empty);
        if (!bool.TryParse(value, out var accepted))
        {
            return null;
        }

        return accepted;
    }

    public void SetPrivacyPolicyBannerAug2026Accepted(bool privacyPolicyBannerAug2026Accepted)
    {
        // The previous value is captured before writing so the event fires only on a real change.
        // A first answer, where the previous value is null, always fires.
        var lastValue = GetPrivacyPolicyBannerAug2026Accepted();
        
        Logger.Trace($"SetPrivacyPolicyBannerAug2026Accepted: {privacyPolicyBannerAug2026Accepted}");
        _storage.SetValue("AppSettings", "privacyPolicyBannerAug2026Accepted",
            privacyPolicyBannerAug2026Accepted);

        // Emit event on change
        if (lastValue == null || lastValue != privacyPolicyBannerAug2026Accepted)
        {
            _eventAggregator.Publish<PrivacyPolicyBannerAug2026AcceptedEvent>(
                new PrivacyPolicyBannerAug2026AcceptedEvent());
        }
    }

    public DateTime? GetPrivacyPolicyBannerAug2026LastShown()
    {
        var value = _storage.GetValue("AppSettings", "privacyPolicyBannerAug2026LastShown", string.Empty);
        return ParseNullableDateTime(value);
    }

    public void SetPrivacyPolicyBannerAug2026LastShown(DateTime privacyPolicyBannerAug2026LastShown)
    {
        Logger.Trace($"SetPrivacyPolicyBannerAug2026LastShown: {privacyPolicyBannerAug2026LastShown}");
        // The "O" round-trip format keeps fractional seconds and the DateTime kind, which
        // ParseNullableDateTime restores through its RoundtripKind attempt.
        _storage.SetValue("AppSettings", "privacyPolicyBannerAug2026LastShown",
            privacyPolicyBannerAug2026LastShown.ToString("O", CultureInfo.InvariantCulture));
    }

    public DateTime? GetPrivacyPolicyBannerAug2026LastAccepted()
    {
        var value = _storage.GetValue("AppSettings", "privacyPolicyBannerAug2026LastAccepted", string.Empty);
        return ParseNullableDateTime(value);
    }

    public void SetPrivacyPolicyBannerAug2026LastAccepted(DateTime privacyPolicyBannerAug2026LastAccepted)
    {
        Logger.Trace($"SetPrivacyPolicyBannerAug2026LastAccepted: {privacyPolicyBannerAug2026LastAccepted}");
        _storage.SetValue("AppSettings", "privacyPolicyBannerAug2026LastAccepted",
            privacyPolicyBannerAug2026LastAccepted.ToString("O", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Should be called when a user logs in: resets all PrivacyPolicyBannerAug2026 properties
    /// to ensure the banner is displayed again on the next launch. The next time it's shown,
    /// lastShown is updated again, the user might again chose a timeout, etc.
    /// </summary>
    private void ResetPrivacyPolicyBannerAug2026()
    {
        Logger.Trace($"ResetPrivacyPolicyBannerAug2026");
        // Removing the keys, rather than writing false or a date, makes the getters return null,
        // which is the "never answered or shown" state. This method is called on logout and again
        // when a login follows a logged-out state.
        _storage.RemoveValue("AppSettings", "privacyPolicyBannerAug2026Accepted");
        _storage.RemoveValue("AppSettings", "privacyPolicyBannerAug2026LastShown");
        _storage.RemoveValue("AppSettings", "privacyPolicyBannerAug2026LastAccepted");
    }

    /// <summary>
    /// Parses stored date strings to DateTime.
    /// Supports ISO 8601 formats with and without timezone, falling back to the current culture.
    /// </summary>
    /// <param name="dateTimeString">The stored date string</param>
    /// <returns>The parsed DateTime, or null if the date string is null/empty or not parseable</returns>
    private static DateTime? ParseNullableDateTime(String dateTimeString)
    {
        // Missing keys come back as an empty string from storage, so this check maps them to null.
        if (string.IsNullOrWhiteSpace(dateTimeString))
        {
            return null;
        }

        // First attempt: Parse format with timezone (ISO 8601)
        // Example: "2026-01-28T15:42:54.3365027+00:00"
        if (DateTime.TryParse(dateTimeString, CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out var parsedDateWithTimezone))
        {
            return parsedDateWithTimezone;
        }

        // Second attempt: Parse with the current culture
        if (DateTime.TryParse(dateTimeString, out var parsedDateWithoutTimezone))
        {
            return parsedDateWithoutTimezone;
        }

        // Unexpected format
        return null;
    }

    #endregion
}
