/*
 * Decides which gate panel, if any, covers the AI chat. Privacy-policy acceptance is checked
 * first, then login. UpdateLoginWall rebuilds CurrentPanel from app settings at construction, on
 * every LoginUserChangedEvent, and after the primary button runs. A null panel means the chat is
 * open. Each panel carries its own texts and button actions, and the relay commands run whichever
 * panel is current.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.LanguageResource;
using DraleDex.ViewModels.Common.Models;

namespace DraleDex.ViewModels.Common.ViewModels
{
    public partial class AIChatLoginWallViewModel : ObservableObject
    {
        private readonly IAppSettings _appSettings;
        private readonly IEventAggregator _eventAggregator;
        private readonly IBrandSpecificConstants _brandSpecificConstants;
        private readonly OpenLoginPage _openLoginPage;
        /// <summary>
        /// Becomes the privacy panel's secondary action, so quitting is left to the owner of this
        /// view model.
        /// </summary>
        private readonly Action _onQuitChat;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ShouldShowLoginWall))]
        private AIChatLoginWallPanel? _currentPanel;

        /// <summary>
        /// Raised together with CurrentPanel through NotifyPropertyChangedFor, so bindings to this
        /// flag update whenever the panel is replaced or cleared.
        /// </summary>
        public bool ShouldShowLoginWall => CurrentPanel != null;

        public AIChatLoginWallViewModel(IAppSettings appSettings,
            IEventAggregator eventAggregator,
            IBrandSpecificConstants brandSpecificConstants,
            OpenLoginPage openLoginPage,
            Action onQuitChat)
        {
            _appSettings = appSettings;
            _eventAggregator = eventAggregator;
            _brandSpecificConstants = brandSpecificConstants;
            _openLoginPage = openLoginPage;
            _onQuitChat = onQuitChat;

            // Computes the wall once up front so it is correct before any login event arrives.
            UpdateLoginWall();

            _eventAggregator.Subscribe<LoginUserChangedEvent>(_ => UpdateLoginWall());
        }

        public void UpdateLoginWall()
        {
            // Read once so the chosen panel's wording and its primary action agree on the same
            // login state.
            bool isUserLoggedIn = _appSettings.IsUserLoggedIn();

            // The policy gate wins over login. For example, not accepted and logged out gives the
            // privacy panel with the agree-and-login wording, and the login panel appears only
            // once acceptance is stored.
            if (!_appSettings.GetAiChatPrivacyPolicyAccepted())
            {
                CurrentPanel = CreatePrivacyPolicyPanel(isUserLoggedIn);
                return;
            }

            if (!isUserLoggedIn)
            {
                CurrentPanel = CreateLoginPanel();
                return;
            }

            CurrentPanel = null;
        }

        private AIChatLoginWallPanel CreateLoginPanel()
        {
            return new AIChatLoginWallPanel
            {
                Image = AssetsHelper.LockBW,
                Header = LocalizationProvider.GetLocalizedString("LoginToTheChat"),
                Text = LocalizationProvider.GetLocalizedString("LoginToUseTheChatText"),
                PrimaryButtonText = LocalizationProvider.GetLocalizedString("LogIn"),
                PrimaryAction = () => _openLoginPage.Invoke(),
                SecondaryButtonText = LocalizationProvider.GetLocalizedString("SignInForFree"),
                SecondaryAction = () => CommonMethods.OpenUrl(_brandSpecificConstants.SignUpUrl),
            };
        }

        private AIChatLoginWallPanel CreatePrivacyPolicyPanel(bool isUserLoggedIn)
        {
            return new AIChatLoginWallPanel
            {
                Image = AssetsHelper.ShieldBotIcon,
                Header = LocalizationProvider.GetLocalizedString("BeforeStartChatting"),
                Text = LocalizationProvider.GetLocalizedString(
                    isUserLoggedIn
                        ? "AcceptStoreChatHistoryText"
                        : "AcceptStoreChatHistoryAndLoginText"),
                LinkText = LocalizationProvider.GetLocalizedString("PrivacyPolicy"),
                PrimaryButtonText = LocalizationProvider.GetLocalizedString(
                    isUserLoggedIn
                        ? "AggreeAndStartChatting"
                        : "AggreeAndLogin"),
                PrimaryAction = () =>
                {
                    // Acceptance is stored before the login page opens, so the next
                    // UpdateLoginWall moves past the privacy panel.
                    _appSettings.SetAiChatPrivacyPolicyAccepted(true);
                    if (!isUserLoggedIn)
                        _openLoginPage.Invoke();
                },
                SecondaryButtonText = LocalizationProvider.GetLocalizedString("QuitChat"),
                SecondaryAction = _onQuitChat,
            };
        }

        [RelayCommand]
        private void Primary()
        {
            CurrentPanel?.PrimaryAction?.Invoke();
            // Recomputing here clears the wall as soon as a logged-in user accepts. A logged-out
            // user sees the login panel until a LoginUserChangedEvent triggers another update.
            UpdateLoginWall();
        }

        /// <summary>
        /// Unlike Primary, this does not recompute the wall afterwards.
        /// </summary>
        [RelayCommand]
        private void Secondary() => CurrentPanel?.SecondaryAction?.Invoke();

        [RelayCommand]
        private void FollowPolicyLink()
            => CommonMethods.OpenUrl(_brandSpecificConstants.PrivacyPolicyUrl);
    }
}
