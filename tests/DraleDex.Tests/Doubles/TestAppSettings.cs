// Internal: xunit reflects over the public classes of the test assembly, and this one names WPF types (HotKey), which don't load here.
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.Models;
using DraleDex.Common.Models.InterProductCommunication;
using DraleDex.Common.Models.ViewControl;

namespace DraleDex.Tests.Doubles;

/// <summary>In-memory IAppSettings: every setting is a settable property; nothing is persisted and no event is published.</summary>
internal class TestAppSettings : IAppSettings
{
    public List<Language> PreferredLanguages { get; set; } = [];
    public bool OnlyUsePreferredLanguages { get; set; }
    public Language MotherTongue { get; set; }
    public LanguageVariant LanguageVariantPortuguese { get; set; }
    public LanguageVariant LanguageVariantCatalan { get; set; }
    public LanguageVariant LanguageVariantGerman { get; set; }
    public LanguageVariant LanguageVariantEnglish { get; set; }
    public List<SupportedApplication> EnabledApps { get; set; } = [];
    public bool PickyMode { get; set; }
    public LoginUser LoginUser { get; set; } = new();
    public string Uid { get; set; } = "";
    public Guid TrayIconGuid { get; set; }
    public HotKey EditorShortcutKey { get; set; }
    public bool EditorShortcutEnabled { get; set; }
    public bool InsiderMode { get; set; }
    public bool AppInstalledTracked { get; set; }
    public bool SuccessAnimationShown { get; set; }
    public bool AuthWallSkipped { get; set; }
    public bool AuthWallHasLoggedIn { get; set; }
    public string DeviceId { get; set; } = "";
    public bool WordExtensionDeeplinkTriggered { get; set; }
    public bool WebExtensionsBundlingTriggered { get; set; }
    public int TestingGroup { get; set; } = 1;
    public bool OverlayBordersEnabled { get; set; }
    public string UserCountry { get; set; } = "N/A";
    public bool UserInEuCountry { get; set; }
    public bool OpenOnSystemStart { get; set; }
    public bool WidgetEnabled { get; set; }
    public Dictionary<string, WidgetAlignment> WidgetAlignments { get; } = [];
    public Dictionary<string, bool> SidePanelEnabled { get; } = [];
    public Dictionary<CoreServices, string> ToolboxSelection { get; } = [];
    public int OnBoardingStepTracked { get; set; }
    public bool DoNotShowLaunchWindow { get; set; }
    public bool HideWindowOnStartup { get; set; }
    public bool TryItBannerShown { get; set; }
    public Dictionary<ProductType, ProductInstallationState> ProductInstallationStates { get; } = [];
    public Dictionary<ProductType, string> ProductInstallationTriggers { get; } = [];
    public string ReceivedUtm { get; set; } = "";
    public bool AiChatPrivacyPolicyAccepted { get; set; }
    public AssistantSidebarTab AssistantSidebarSelectedTab { get; set; }
    public bool? PrivacyPolicyBannerAug2026Accepted { get; set; }
    public DateTime? PrivacyPolicyBannerAug2026LastShown { get; set; }
    public DateTime? PrivacyPolicyBannerAug2026LastAccepted { get; set; }

    public List<Language> GetAllPreferredLanguages() => PreferredLanguages;
    public bool GetOnlyUsePreferredLanguages() => OnlyUsePreferredLanguages;
    public void SetOnlyUsePreferredLanguages(bool enabled) => OnlyUsePreferredLanguages = enabled;
    public void SetPreferredLanguages(string[] ids) => PreferredLanguages = ids.Select(id => new Language { LanguageId = id }).ToList();
    public Language GetMotherTongue() => MotherTongue;
    public void SetMotherTongue(string languageId) => MotherTongue = new Language { LanguageId = languageId };
    public LanguageVariant GetLanguageVariantPortuguese() => LanguageVariantPortuguese;
    public void SetLanguageVariantPortuguese(string languageId) => LanguageVariantPortuguese = new LanguageVariant { LanguageVariantId = languageId };
    public LanguageVariant GetLanguageVariantCatalan() => LanguageVariantCatalan;
    public void SetLanguageVariantCatalan(string languageId) => LanguageVariantCatalan = new LanguageVariant { LanguageVariantId = languageId };
    public LanguageVariant GetLanguageVariantGerman() => LanguageVariantGerman;
    public void SetLanguageVariantGerman(string languageId) => LanguageVariantGerman = new LanguageVariant { LanguageVariantId = languageId };
    public LanguageVariant GetLanguageVariantEnglish() => LanguageVariantEnglish;
    public void SetLanguageVariantEnglish(string languageId) => LanguageVariantEnglish = new LanguageVariant { LanguageVariantId = languageId };
    public List<SupportedApplication> GetEnabledApps() => EnabledApps;
    public void SetAppEnabledState(string appName, bool isEnabled) => EnabledApps.Where(a => a.Name == appName).ToList().ForEach(a => a.CheckingEnabled = isEnabled);
    public bool GetPickyMode() => PickyMode;
    public void SetPickyMode(bool isPickyMode) => PickyMode = isPickyMode;
    public LoginUser GetLoginUser() => LoginUser;
    public bool IsUserLoggedIn() => !string.IsNullOrEmpty(LoginUser?.UserName);
    public void DeleteLoginUser() => LoginUser = new LoginUser();
    public void UpdateLoginUser(LoginUser loginUser) => LoginUser = loginUser;
    public void UpdateIsPremium(bool isPremium) => LoginUser.IsPremium = isPremium;
    public string GetUid() => Uid;
    public Guid GetTrayIconGuid() => TrayIconGuid;
    public HotKey GetEditorShortcutKey() => EditorShortcutKey;
    public void SetEditorShortcut(HotKey key) => EditorShortcutKey = key;
    public bool GetEditorShortcutEnabled() => EditorShortcutEnabled;
    public void SetEditorShortcutEnabled(bool value) => EditorShortcutEnabled = value;
    public bool GetInsiderMode() => InsiderMode;
    public void SetInsiderMode(bool value) => InsiderMode = value;
    public bool GetAppInstalledTracked() => AppInstalledTracked;
    public void SetAppInstalledTracked() => AppInstalledTracked = true;
    public bool GetSuccessAnimationShown() => SuccessAnimationShown;
    public void SetSuccessAnimationShown() => SuccessAnimationShown = true;
    public bool GetAuthWallSkipped() => AuthWallSkipped;
    public void SetAuthWallSkipped(bool value) => AuthWallSkipped = value;
    public bool GetAuthWallHasLoggedIn() => AuthWallHasLoggedIn;
    public void SetAuthWallHasLoggedIn(bool value) => AuthWallHasLoggedIn = value;
    public string GetDeviceId() => DeviceId;
    public void SetDeviceId(string deviceId) => DeviceId = deviceId;
    public bool HasDeviceId() => !string.IsNullOrEmpty(DeviceId);
    public string GenerateDeviceId() => HasDeviceId() ? DeviceId : DeviceId = Guid.NewGuid().ToString();
    public bool GetWordExtensionDeeplinkTriggered() => WordExtensionDeeplinkTriggered;
    public bool GetWebExtensionsBundlingTriggered() => WebExtensionsBundlingTriggered;
    public void SetWebExtensionsBundlingTriggered() => WebExtensionsBundlingTriggered = true;
    public int GetTestingGroup() => TestingGroup;
    public bool UserExperienceNotifiedPerApp(string appName) => true;
    public bool GetOverlayBordersEnabled() => OverlayBordersEnabled;
    public void SetOverlayBordersEnabled(bool enabled) => OverlayBordersEnabled = enabled;
    public string GetUserCountry() => UserCountry;
    public bool IsUserInEuCountry() => UserInEuCountry;
    public bool GetOpenOnSystemStart() => OpenOnSystemStart;
    public void SetOpenOnSystemStart(bool enabled) => OpenOnSystemStart = enabled;
    public bool GetWidgetEnabled() => WidgetEnabled;
    public void SetPerAppWidgetAlignment(string appName, WidgetAlignment alignment) => WidgetAlignments[appName] = alignment;
    public WidgetAlignment GetPerAppWidgetAlignment(string appName) => WidgetAlignments.GetValueOrDefault(appName, WidgetAlignment.BottomRight);
    public bool GetSidePanelEnabled(string appName) => SidePanelEnabled.GetValueOrDefault(appName);
    public void SetSidePanelEnabled(string appName, bool enabled) => SidePanelEnabled[appName] = enabled;
    public string GetToolboxSelection(CoreServices service) => ToolboxSelection.GetValueOrDefault(service, "");
    public void SetToolboxSelection(CoreServices service, string value) => ToolboxSelection[service] = value;
    public void SetOnBoardingTracked(int step) => OnBoardingStepTracked = step;
    public bool GetOnBoardingTracked(int step) => OnBoardingStepTracked >= step;
    public bool GetDoNotShowLaunchWindow() => DoNotShowLaunchWindow;
    public void SetDoNotShowLaunchWindow(bool value) => DoNotShowLaunchWindow = value;
    public bool GetHideWindowOnStartup() => HideWindowOnStartup;
    public void SetHideWindowOnStartup(bool value) => HideWindowOnStartup = value;
    public bool GetTryItBannerShown() => TryItBannerShown;
    public void SetTryItBannerShown(bool value) => TryItBannerShown = value;
    public ProductInstallationState? GetProductInstallationState(ProductType productType) => ProductInstallationStates.TryGetValue(productType, out var state) ? state : null;
    public void SetProductInstallationState(ProductType productType, ProductInstallationState state) => ProductInstallationStates[productType] = state;
    public void SetProductInstallationTriggered(ProductType productType, string? triggerInfo)
    {
        if (string.IsNullOrWhiteSpace(triggerInfo)) ProductInstallationTriggers.Remove(productType);
        else ProductInstallationTriggers[productType] = triggerInfo;
    }
    public bool GetProductInstallationTriggered(ProductType productType) => ProductInstallationTriggers.ContainsKey(productType);
    public string? GetProductInstallationTriggerInfo(ProductType productType) => ProductInstallationTriggers.GetValueOrDefault(productType);
    public string GetReceivedUtm() => ReceivedUtm;
    public void SetReceivedUtm(string utmData) => ReceivedUtm = utmData ?? "";
    public bool GetAiChatPrivacyPolicyAccepted() => AiChatPrivacyPolicyAccepted;
    public void SetAiChatPrivacyPolicyAccepted(bool accepted) => AiChatPrivacyPolicyAccepted = accepted;
    public AssistantSidebarTab GetAssistantSidebarSelectedTab() => AssistantSidebarSelectedTab;
    public void SetAssistantSidebarSelectedTab(AssistantSidebarTab tab) => AssistantSidebarSelectedTab = tab;
    public bool? GetPrivacyPolicyBannerAug2026Accepted() => PrivacyPolicyBannerAug2026Accepted;
    public void SetPrivacyPolicyBannerAug2026Accepted(bool privacyPolicyBannerAug2026Accepted) => PrivacyPolicyBannerAug2026Accepted = privacyPolicyBannerAug2026Accepted;
    public DateTime? GetPrivacyPolicyBannerAug2026LastShown() => PrivacyPolicyBannerAug2026LastShown;
    public void SetPrivacyPolicyBannerAug2026LastShown(DateTime privacyPolicyBannerAug2026LastShown) => PrivacyPolicyBannerAug2026LastShown = privacyPolicyBannerAug2026LastShown;
    public void SetPrivacyPolicyBannerAug2026LastAccepted(DateTime privacyPolicyBannerAug2026LastAccepted) => PrivacyPolicyBannerAug2026LastAccepted = privacyPolicyBannerAug2026LastAccepted;
}
