/*
 * Named delegate signatures for navigation, window, sidebar, account, premium and text-service
 * actions that one component hands to another to invoke. Nearly all return void;
 * GetCurrentWebViewOwnerName, JsonParse and JsonStringify return values, and
 * LoadPremiumStateAction returns a Task of bool to await. Several carry optional parameters whose
 * defaults are filled in at each call site, so a changed default only reaches callers once they
 * are rebuilt.
 */
using System.Threading;
using System.Threading.Tasks;
using DraleDex.Common.Models;
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.InterProductCommunication;

namespace DraleDex.Common;

public delegate void AppNavigation(string url);

public delegate void ApplyMouseHoverThresholds(int mouseThrottleMs, int hoverStartDelayMs, int hoverEndDelayMs);

public delegate void ApplyUpdate();

public delegate void ClearSentenceHighlights();

public delegate void CloseApplication();

public delegate void CloseErrorCard(bool ignoreCloseActionTracking);

public delegate void EditorNavigation(string destination);

public delegate void EnabledAppsChanged();

public delegate void EnhanceUserExperienceEvent(string appName);

public delegate string GetCurrentWebViewOwnerName();

public delegate void GoToEditor();

public delegate void HideAssistantSidebar();

public delegate void InstallWordExtension();

public delegate object JsonParse(string content);

public delegate string JsonStringify(object content);

public delegate Task<bool> LoadPremiumStateAction();

public delegate void OpenAccountDetails();

/// <summary>
/// targetTab is nullable and defaults to null; note that GrammarChecker, Commands and AiChatHistory
/// share one AssistantSidebarTab value.
/// </summary>
public delegate void OpenAssistantSidebar(string actionSource, AssistantSidebarTab? targetTab = null);

public delegate void OpenDictionary();

/// <summary>
/// trackActionSource defaults to "-" and topmost to false; OpenHostAppBypassingAuthWall and
/// OpenLaunchWindow repeat the same defaults.
/// </summary>
public delegate void OpenHostApp(string trackActionSource = "-", bool topmost = false);

public delegate void OpenHostAppBypassingAuthWall(string trackActionSource = "-", bool topmost = false);

public delegate void OpenHostAppChat(string prompt);

public delegate void OpenHostAppSettings();

public delegate void OpenLaunchWindow(string trackActionSource = "-", bool topmost = false);

public delegate void OpenLoginPage();

public delegate void OpenPremiumAction(string referrer);

public delegate void OpenPremiumUpgradeWithAppAction(string referrer, string activeApp);

public delegate void OpenSettings();

public delegate void OpenSettingsAccountTab();

public delegate void OpenSignUpPage();

public delegate void OpenTryItAppAction(string tryText);

public delegate void OpenUpgradeAction(string referrer);

public delegate void PrepareUtmData(ProductType productType, string campaign, string content);

public delegate void PromptLogin();

public delegate void ReplaceMainSentence(MainSentence mainSentence, string replacementText);

public delegate void RestoreAssistantSidebar(bool repositionNearOwner = false);

public delegate void ScrollAndHighlightErrorInText(MainError error);

public delegate void SendFeedback();

public delegate void SendSessionInvalidatedNotification();

public delegate void TriggerInsiderMode(bool enabled);

/// <summary>
/// The token and fromOptionChange flag are only passed through to the handler;
/// TriggerTranslationService has the same shape with a target language.
/// </summary>
public delegate void TriggerParaphrasingService(MainSentence mainSentence, ParaphrasingMode mode, bool fromOptionChange, CancellationToken token);

/// <summary>
/// anchorErrorId defaults to null, so callers may trigger the toolbox without naming an error.
/// </summary>
public delegate void TriggerToolbox(string anchorErrorId = null);

public delegate void TriggerTranslationService(MainSentence mainSentence, TranslationLanguage targetLanguage, bool fromOptionChange, CancellationToken token);

public delegate void UpToDateEvent(bool upToDate);

/// <summary>
/// errorId defaults to null, letting callers change visibility without naming an error.
/// </summary>
public delegate void UpdateRedLineAreaVisibility(bool visible, string errorId = null);
