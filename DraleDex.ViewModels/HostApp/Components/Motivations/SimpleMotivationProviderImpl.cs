/*
 * Picks the one motivation card for the app home screen. GetMotivation rebuilds six candidates on
 * each call, orders them by Priority and returns the first whose ShowCondition holds. The
 * conditions and actions read and write app settings, so acting on a card, such as accepting the
 * terms banner or dismissing try-it, changes what the next call returns. The terms banner combines
 * brand-specific date windows, a local acceptance flag and, for logged-in users, a blocking server
 * check.
 */
using DraleDex.AppSettings;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.Common.Models;
using DraleDex.LanguageResource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;

namespace DraleDex.ViewModels.HostApp.Components.Motivations;

/// <summary>
/// Provides a single actionable item to motivate user to perform some action
/// </summary>
public class SimpleMotivationProviderImpl : ISimpleMotivationProvider
{
    private readonly IAppSettings _appSettings;
    private readonly IAnalytics _analytics;
    private readonly IBrandSpecificConstants _brandSpecificConstants;
    private readonly IBrandSpecificMethods _brandSpecificMethods;
    /// <summary>
    /// These three are delegates, called directly from the card actions.
    /// </summary>
    private readonly OpenLoginPage _openLoginPage;
    private readonly OpenPremiumAction _openPremiumUpgradeAction;
    private readonly OpenTryItAppAction _openTryItAppAction;

    public SimpleMotivationProviderImpl(
        IAppSettings appSettings,
        IAnalytics analytics,
        IBrandSpecificConstants brandSpecificConstants,
        IBrandSpecificMethods brandSpecificMethods,
        OpenLoginPage openLoginPage,
        OpenPremiumAction openPremiumUpgradeAction,
        OpenTryItAppAction openTryItAppAction)
    {
        _appSettings = appSettings;
        _analytics = analytics;
        _brandSpecificConstants = brandSpecificConstants;
        _brandSpecificMethods = brandSpecificMethods;
        _openLoginPage = openLoginPage;
        _openPremiumUpgradeAction = openPremiumUpgradeAction;
        _openTryItAppAction = openTryItAppAction;
    }

    private List<SimpleMotivation> GetMotivations()
    {
        // Built fresh on each call, so localized text and link segments are recomputed every time;
        // priorities run from 0 to 5 without repeats.
        return new List<SimpleMotivation>
        {
            new()
            {
                Priority = 0,
                MotivationName = "terms-update",
                IconPath = AssetsHelper.DocBotIcon,
                Title = LocalizationProvider.GetLocalizedString("TermsAndPrivacyUpdate"),
                Description = LocalizationProvider.GetLocalizedString("TermsAndPrivacyUpdateDescription"),
                DescriptionSegments = CreatePrivacyPolicyBannerDescriptionSegments(),
                ShowCondition = () =>
                {
                    var now = DateTime.Now;

                    if (!ShouldShowPrivacyPolicyBanner(now))
                    {
                        return false;
                    }

                    return true;
                },
                PrimaryActionTitle = LocalizationProvider.GetLocalizedString("Continue"),
                PrimaryAction = () =>
                {
                    // Accepting first hides this banner on the next GetMotivation call; the view
                    // model records its own tap event before this action runs.
                    AcceptPrivacyPolicyBanner();

                    _analytics.TrackEvent("tapped_ui_element", "app-home", "user", properties: new()
                    {
                        { "element", "accept-pp-banner" }
                    });
                }
            },
            new()
            {
                Priority = 1,
                MotivationName = "enable-all",
                IconPath = AssetsHelper.LockBW,
                Title = LocalizationProvider
                    .GetLocalizedString("MotivationEnableAppsTitle")
                    .InsertBrandName(),
                Description = LocalizationProvider
                    .GetLocalizedString("MotivationEnableAppsDescription")
                    .InsertBrandName(),
                ShowCondition = () =>
                    !_appSettings.GetEnabledApps().Any(x => x.CheckingEnabled),
                PrimaryActionTitle = LocalizationProvider.GetLocalizedString("EnableAll"),
                PrimaryAction = () => _appSettings.GetEnabledApps()
                    .ForEach(app =>
                    {
                        // Switches on every app that GetEnabledApps returns, passing an empty name
                        // for a null one. The condition holds when no listed app has
                        // CheckingEnabled, which includes an empty list. Only a Later title is
                        // set, and the view model bases secondary visibility on SecondaryAction,
                        // so no second button shows.
                        _appSettings.SetAppEnabledState(app.Name ?? string.Empty, true);
                    }),
                SecondaryActionTitle = LocalizationProvider.GetLocalizedString("Later")
            },
            new()
            {
                Priority = 2,
                MotivationName = "try-app",
                IconPath = AssetsHelper.FeatherBW,
                Title = LocalizationProvider
                    .GetLocalizedString("MotivationTryAppTitle")
                    .InsertBrandName(),
                Description = LocalizationProvider
                    .GetLocalizedString("MotivationTryAppDescription")
                    .InsertBrandName(),
                ShowCondition = () =>
                    !_appSettings.GetTryItBannerShown() && (!_appSettings.IsUserLoggedIn() ||
                                                            !_appSettings.GetLoginUser().IsPremium),
                PrimaryActionTitle = LocalizationProvider.GetLocalizedString("TryApp"),
                PrimaryAction = () =>
                {
                    // Eligible while the try-it flag is unset and the user is logged out or not
                    // premium; GetLoginUser is read only when the user is logged in.
                    _appSettings.SetAppEnabledState("Notepad", true);

                    _openTryItAppAction(LocalizationProvider.GetLocalizedString("TryItText")
                        .InsertBrandName());
                    // Setting the flag, here or in the secondary action, drops this card on later
                    // calls.
                    _appSettings.SetTryItBannerShown(true);
                },
                SecondaryActionTitle = LocalizationProvider.GetLocalizedString("NoThanks"),
                SecondaryAction = () => _appSettings.SetTryItBannerShown(true)
            },
            new()
            {
                Priority = 3,
                MotivationName = "login",
                IconPath = AssetsHelper.LockBW,
                Title = LocalizationProvider.GetLocalizedString("MotivationLoginTitle"),
                Description = LocalizationProvider
                    .GetLocalizedString("MotivationLoginDescription")
                    .InsertBrandName(),
                ShowCondition = () => !_appSettings.IsUserLoggedIn(),
                PrimaryActionTitle = LocalizationProvider.GetLocalizedString("LogIn"),
                PrimaryAction = () =>
                {
                    // Shown only to logged-out users; both buttons open the login page and track
                    // the same event.
                    _openLoginPage();
                    _analytics.TrackEvent("tapped_login_button", "app-home", "user");
                },
                SecondaryActionTitle = LocalizationProvider.GetLocalizedString("SignUpButton"),
                SecondaryAction = () =>
                {
                    _openLoginPage();
                    _analytics.TrackEvent("tapped_login_button", "app-home", "user");
                }
            },
            new()
            {
                Priority = 4,
                MotivationName = "premium",
                IconPath = AssetsHelper.UpgradeBW,
                Title = LocalizationProvider
                    .GetLocalizedString("MotivationUpgradeToPremiumTitle")
                    .InsertBrandName(),
                Description = LocalizationProvider
                    .GetLocalizedString("MotivationUpgradeToPremiumDescription")
                    .InsertBrandName(),
                ShowCondition = () => !_appSettings.GetLoginUser().IsPremium,
                PrimaryActionTitle = LocalizationProvider.GetLocalizedString("UpgradeToPremium"),
                PrimaryAction = () => _openPremiumUpgradeAction("app-home-nudge"),
                SecondaryActionTitle = LocalizationProvider.GetLocalizedString("Later"),
            },
            new()
            {
                Priority = 5,
                MotivationName = "default-try-app",
                IconPath = AssetsHelper.FeatherBW,
                Title = LocalizationProvider
                    .GetLocalizedString("MotivationTryAppTitle")
                    .InsertBrandName(),
                Description = LocalizationProvider
                    .GetLocalizedString("MotivationTryAppDescription")
                    .InsertBrandName(),
                PrimaryActionTitle = LocalizationProvider.GetLocalizedString("TryApp"),
                PrimaryAction = () =>
                {
                    // Fallback card with the default always-true condition. Unlike try-app it sets
                    // no flag and has no secondary action, so it keeps showing when nothing
                    // earlier matches.
                    _appSettings.SetAppEnabledState("Notepad", true);

                    _openTryItAppAction(LocalizationProvider.GetLocalizedString("TryItText")
                        .InsertBrandName());
                }
            }
        };
    }

    /// <summary>
    /// OrderBy is stable and FirstOrDefault stops at the first match, so only the conditions up to
    /// the winner run, and a condition that throws propagates. Logged-out users stop at the login
    /// card, so the premium card is reached only by logged-in users. Example: a logged-in
    /// non-premium user who accepted the terms, has an app with checking enabled and already saw
    /// try-it fails priorities 0 to 3 and gets premium.
    /// </summary>
    public SimpleMotivation? GetMotivation()
    {
        return GetMotivations()
            .OrderBy(m => m.Priority)
            .FirstOrDefault(m => m.ShowCondition());
    }

    /// <summary>
    /// Builds the terms description as segments with three localized brand-specific links, each a
    /// text and url pair. All links share one callback, so tapping any of them also accepts the
    /// banner. The view model falls back to the plain Description if this list is empty.
    /// </summary>
    private List<FormattedTextSegment> CreatePrivacyPolicyBannerDescriptionSegments()
    {
        var text = LocalizationProvider.GetLocalizedString("TermsAndPrivacyUpdateDescription");

        var links = new List<IDictionary<string, string>>
        {
            new Dictionary<string, string>
            {
                ["text"] = LocalizationProvider.GetLocalizedString("QuavizoTermsOfService"),
                ["url"] = _brandSpecificConstants.QuavizoTermsOfServiceLocalized.GetLocalizedLink()
            },
            new Dictionary<string, string>
            {
                ["text"] = LocalizationProvider.GetLocalizedString("ServiceTerms"),
                ["url"] = _brandSpecificConstants.ServiceTermsLocalized.GetLocalizedLink()
            },
            new Dictionary<string, string>
            {
                ["text"] = LocalizationProvider.GetLocalizedString("PrivacyPolicyLinkText"),
                ["url"] = _brandSpecificConstants.PrivacyPolicyLocalized.GetLocalizedLink()
            }
        };

        return TextSegmentWithLinkBuilder.CreateFormattedSegments(
            text,
            links,
            AcceptAndOpenPrivacyPolicyBannerLink);
    }

    private void AcceptAndOpenPrivacyPolicyBannerLink(string url)
    {
        // Acceptance is saved before the browser opens, so it stands even if opening throws.
        AcceptPrivacyPolicyBanner();
        CommonMethods.OpenUrl(url);
    }

    private void AcceptPrivacyPolicyBanner()
    {
        _appSettings.SetPrivacyPolicyBannerAug2026Accepted(true);
        _appSettings.SetPrivacyPolicyBannerAug2026LastAccepted(DateTime.UtcNow);
    }

    /// <summary>
    /// Hidden before the notice start or after the grace end, when accepted locally, or for
    /// logged-in users when accepted on the server. Otherwise it shows up to and including the
    /// effective date, and afterwards only while no last-shown time is stored. Example: a
    /// logged-out user who never accepted, on a date past the effective date but before the grace
    /// end, sees it only if that setting has no value.
    /// </summary>
    private bool ShouldShowPrivacyPolicyBanner(DateTime currentDate)
    {
        if (currentDate < _brandSpecificConstants.NoticePeriodStart)
        {
            return false;
        }

        if (currentDate > _brandSpecificConstants.GracePeriodEnd)
        {
            return false;
        }

        if (_appSettings.GetPrivacyPolicyBannerAug2026Accepted() == true)
        {
            return false;
        }

        // The && skips the blocking server call for logged-out users.
        if (_appSettings.IsUserLoggedIn() && IsPrivacyBannerAcceptedForLoggedInUser())
        {
            return false;
        }

        if (currentDate <= _brandSpecificConstants.PolicyEffectiveDate)
        {
            return true;
        }

        return !_appSettings.GetPrivacyPolicyBannerAug2026LastShown().HasValue;
    }

    private bool IsPrivacyBannerAcceptedForLoggedInUser()
    {
        try
        {
            // Task.Run runs the async call on the thread pool while this thread blocks for its
            // result, so its continuations need no caller synchronization context. Any exception
            // counts as not accepted, leaving the banner eligible.
            return Task.Run(() => _brandSpecificMethods.GetIsPrivacyBannerAccepted()).GetAwaiter().GetResult();
        }
        catch
        {
            return false;
        }
    }
}
