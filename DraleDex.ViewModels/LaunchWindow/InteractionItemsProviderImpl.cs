/*
 * Builds the launch window's menu of interaction items: settings, feedback, premium upgrade,
 * account and personal dictionary. Each item pairs an icon and a localized label with a click
 * action that calls one of the injected action objects. Some items also carry conditions that read
 * the app settings when they are evaluated, not when the list is built. The premium entry hides
 * for a logged-in premium user, and the account and dictionary entries are locked while no user is
 * logged in.
 */
namespace DraleDex.ViewModels.LaunchWindow;

using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models.ViewControl;
using DraleDex.LanguageResource;

public class InteractionItemsProviderImpl : IInteractionItemsProvider
{
    private readonly IAppSettings _appSettings;
    private readonly OpenSettings _openSettings;
    private readonly SendFeedback _sendFeedback;
    private readonly OpenAccountDetails _openAccountDetails;
    private readonly OpenDictionary _openDictionary;
    private readonly OpenPremiumAction _openPremiumUpgradeAction;

    public InteractionItemsProviderImpl(
        IAppSettings appSettings,
        OpenSettings openSettings,
        SendFeedback sendFeedback,
        OpenAccountDetails openAccountDetails,
        OpenDictionary openDictionary,
        OpenPremiumAction openPremiumUpgradeAction
    )
    {
        _appSettings = appSettings;
        _openSettings = openSettings;
        _sendFeedback = sendFeedback;
        _openAccountDetails = openAccountDetails;
        _openDictionary = openDictionary;
        _openPremiumUpgradeAction = openPremiumUpgradeAction;
    }

    /// <summary>
    /// Returns a new list on every call, in fixed display order. Labels are fetched once per call,
    /// not on each click.
    /// </summary>
    public List<InteractionItem> GetInteractionItems()
    {
        // HideCondition and LockedCondition are lambdas, so login state is re-read whenever the
        // consumer checks them. Because && short-circuits, GetLoginUser is only called once
        // IsUserLoggedIn has returned true.
        return
        [
            new()
            {
                // Name is a fixed identifier kept separate from the translated ItemText, so it
                // does not change with the UI language.
                Name = "preferences",
                ItemIcon = AssetsHelper.IconSetting,
                ItemText = DraleDex.LanguageResource.LocalizationProvider.GetLocalizedString(
                    "Settings"
                ),
                ClickAction = () => _openSettings.Invoke(),
            },
            new()
            {
                Name = "feedback",
                ItemIcon = AssetsHelper.IconFeedback,
                ItemText = DraleDex.LanguageResource.LocalizationProvider.GetLocalizedString(
                    "Feedback"
                ),
                ClickAction = () => _sendFeedback.Invoke(),
            },
            new()
            {
                Name = "premium-upgrade",
                ItemIcon = AssetsHelper.UpgradeToPremiumIcon,
                ItemText = DraleDex.LanguageResource.LocalizationProvider.GetLocalizedString(
                    "UpgradeToPremium"
                ),
                HideCondition = () =>
                    _appSettings.IsUserLoggedIn() && _appSettings.GetLoginUser().IsPremium,
                ClickAction = () => _openPremiumUpgradeAction.Invoke("launch-window"),
            },
            new()
            {
                Name = "profile",
                ItemIcon = AssetsHelper.AccountTabIcon,
                ItemText = DraleDex.LanguageResource.LocalizationProvider.GetLocalizedString(
                    "Account"
                ),
                LockedCondition = () => !_appSettings.IsUserLoggedIn(),
                ClickAction = () => _openAccountDetails.Invoke(),
            },
            new()
            {
                Name = "dictionary",
                ItemIcon = AssetsHelper.IconDictionary,
                ItemText =
                    DraleDex.LanguageResource.LocalizationProvider.GetLocalizedString(
                        "PersonalDictionary"
                    ),
                LockedCondition = () => !_appSettings.IsUserLoggedIn(),
                ClickAction = () => _openDictionary.Invoke(),
            },
        ];
    }
}
