/*
 * Builds the account menu entries: feedback, account management, personal dictionary and premium
 * upgrade. The constructor only stores the injected settings and navigation delegates. The entries
 * capture them in lambdas, so login and premium state is read each time a condition is evaluated,
 * not when the list is built.
 */
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models.ViewControl;
using DraleDex.LanguageResource;
using System.Collections.Generic;

namespace DraleDex.ViewModels.HostApp.Components.Helpers;

public class AccountSettingsProviderImpl : IAccountSettingsProvider
{
    private readonly IAppSettings _appSettings;
    private readonly SendFeedback _sendFeedback;
    private readonly OpenAccountDetails _openAccountDetails;
    private readonly OpenDictionary _openDictionary;
    private readonly OpenPremiumAction _openPremiumUpgradeAction;


    public AccountSettingsProviderImpl(IAppSettings appSettings,
                                        SendFeedback sendFeedback,
                                        OpenAccountDetails openAccountDetails,
                                        OpenDictionary openDictionary,
                                        OpenPremiumAction openPremiumUpgradeAction)
    {
        _appSettings = appSettings;
        _sendFeedback = sendFeedback;
        _openAccountDetails = openAccountDetails;
        _openDictionary = openDictionary;
        _openPremiumUpgradeAction = openPremiumUpgradeAction;
    }

    /// <summary>
    /// Returns a new list on each call, with localized texts resolved at that moment. The caller
    /// decides when to evaluate the conditions and when to run each ClickAction.
    /// </summary>
    public List<InteractionItem> GetAccountSettingItems()
    {
        // Account management and dictionary are locked while no user is logged in. The premium
        // entry is hidden only for a logged-in premium user: logged out yields false, so it is
        // shown, and logged in yields IsPremium, so a free user still sees it.
        return new List<InteractionItem>
        {
            new()
            {
                // Name is a fixed key separate from the localized ItemText, and the premium entry
                // passes "app-accounts" to the upgrade action.
                Name = "feedback",
                ItemIcon = AssetsHelper.IconFeedback,
                ItemText = LocalizationProvider.GetLocalizedString("SendFeedback"),
                ClickAction = () => _sendFeedback()
            },
            new()
            {
                Name = "manage-account",
                ItemIcon = AssetsHelper.IconSetting,
                ItemText = LocalizationProvider.GetLocalizedString("ManageAccount"),
                LockedCondition = () => !_appSettings.IsUserLoggedIn(),
                ClickAction = () => _openAccountDetails()
            },
            new()
            {
                Name = "dictionary",
                ItemIcon = AssetsHelper.PersonalDictionary1,
                ItemText = LocalizationProvider.GetLocalizedString("PersonalDictionary"),
                LockedCondition = () => !_appSettings.IsUserLoggedIn(),
                ClickAction = () => _openDictionary()
            },
            new()
            {
                Name = "premium-upgrade",
                ItemIcon = AssetsHelper.UpgradeToPremiumIcon,
                ItemText = LocalizationProvider.GetLocalizedString("UpgradeToPremium"),
                HideCondition = () => !_appSettings.IsUserLoggedIn() ? false : _appSettings.GetLoginUser().IsPremium,
                ClickAction = () => _openPremiumUpgradeAction("app-accounts")
            }
        };
    }
}
