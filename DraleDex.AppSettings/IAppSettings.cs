using System;
using System.Collections.Generic;
using DraleDex.Common;
using DraleDex.Common.Models;
using DraleDex.Common.Models.InterProductCommunication;
using ViewControl = DraleDex.Common.Models.ViewControl;

namespace DraleDex.AppSettings;

/// <summary>
/// User and app settings, kept in memory and persisted through <see cref="Storage.IStorage"/>.
/// Implemented by <see cref="AppSettingsStorage"/>.
/// </summary>
public interface IAppSettings
{
    delegate void EventHandler();

    List<Language> GetAllPreferredLanguages();
    bool GetOnlyUsePreferredLanguages();
    void SetOnlyUsePreferredLanguages(bool enabled);
    void SetPreferredLanguages(string[] ids);
    Language GetMotherTongue();
    void SetMotherTongue(string languageId);
    LanguageVariant GetLanguageVariantPortuguese();
    void SetLanguageVariantPortuguese(string languageId);
    LanguageVariant GetLanguageVariantCatalan();
    void SetLanguageVariantCatalan(string languageId);
    LanguageVariant GetLanguageVariantGerman();
    void SetLanguageVariantGerman(string languageId);
    LanguageVariant GetLanguageVariantEnglish();
    void SetLanguageVariantEnglish(string languageId);
    List<SupportedApplication> GetEnabledApps();
    void SetAppEnabledState(string appName, bool isEnabled);
    bool GetPickyMode();
    void SetPickyMode(bool isPickyMode);
    LoginUser GetLoginUser();
    bool IsUserLoggedIn();
    void DeleteLoginUser();
    void UpdateLoginUser(LoginUser loginUser);
    void UpdateIsPremium(bool isPremium);
    string GetUid();
    Guid GetTrayIconGuid();
    HotKey GetEditorShortcutKey();
    void SetEditorShortcut(HotKey key);
    bool GetEditorShortcutEnabled();
    void SetEditorShortcutEnabled(bool value);
    bool GetInsiderMode();
    void SetInsiderMode(bool value);
    bool GetAppInstalledTracked();
    void SetAppInstalledTracked();
    bool GetSuccessAnimationShown();
    void SetSuccessAnimationShown();
    bool GetAuthWallSkipped();
    void SetAuthWallSkipped(bool value);
    bool GetAuthWallHasLoggedIn();
    void SetAuthWallHasLoggedIn(bool value);
    string GetDeviceId();
    void SetDeviceId(string deviceId);
    bool HasDeviceId();
    string GenerateDeviceId();
    bool GetWordExtensionDeeplinkTriggered();
    bool GetWebExtensionsBundlingTriggered();
    void SetWebExtensionsBundlingTriggered();
    int GetTestingGroup();
    bool UserExperienceNotifiedPerApp(string appName);
    bool GetOverlayBordersEnabled();
    void SetOverlayBordersEnabled(bool enabled);
    string GetUserCountry();
    bool IsUserInEuCountry();
    bool GetOpenOnSystemStart();
    void SetOpenOnSystemStart(bool enabled);
    bool GetWidgetEnabled();
    void SetPerAppWidgetAlignment(string appName, ViewControl.WidgetAlignment alignment);
    ViewControl.WidgetAlignment GetPerAppWidgetAlignment(string appName);
    bool GetSidePanelEnabled(string appName);
    void SetSidePanelEnabled(string appName, bool enabled);
    string GetToolboxSelection(CoreServices service);
    void SetToolboxSelection(CoreServices service, string value);
    void SetOnBoardingTracked(int step);
    bool GetOnBoardingTracked(int step);
    bool GetDoNotShowLaunchWindow();
    void SetDoNotShowLaunchWindow(bool value);
    bool GetHideWindowOnStartup();
    void SetHideWindowOnStartup(bool value);
    bool GetTryItBannerShown();
    void SetTryItBannerShown(bool value);
    ProductInstallationState? GetProductInstallationState(ProductType productType);
    void SetProductInstallationState(ProductType productType, ProductInstallationState state);
    void SetProductInstallationTriggered(ProductType productType, string? triggerInfo);
    bool GetProductInstallationTriggered(ProductType productType);
    string? GetProductInstallationTriggerInfo(ProductType productType);
    string GetReceivedUtm();
    void SetReceivedUtm(string utmData);
    bool GetAiChatPrivacyPolicyAccepted();
    void SetAiChatPrivacyPolicyAccepted(bool accepted);
    AssistantSidebarTab GetAssistantSidebarSelectedTab();
    void SetAssistantSidebarSelectedTab(AssistantSidebarTab tab);
    bool? GetPrivacyPolicyBannerAug2026Accepted();
    void SetPrivacyPolicyBannerAug2026Accepted(bool privacyPolicyBannerAug2026Accepted);
    DateTime? GetPrivacyPolicyBannerAug2026LastShown();
    void SetPrivacyPolicyBannerAug2026LastShown(DateTime privacyPolicyBannerAug2026LastShown);
    void SetPrivacyPolicyBannerAug2026LastAccepted(DateTime privacyPolicyBannerAug2026LastAccepted);
}
