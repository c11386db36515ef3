/*
 * View model for an overlay card that offers paraphrasing or translation of one sentence, shows
 * the result and lets the user apply it. A service pick builds the tab and combo lists of modes or
 * languages, restores the last saved choice and starts a background request through an injected
 * delegate. Later tab or combo picks flow through ToolboxSelectedValue, which starts a new request
 * and cancels the previous one via the shared _cts. Results and failures come back through the
 * public Update/Set methods. The ToolboxCardState setter is the single place that maps each state
 * onto the grid and button visibility flags the view binds to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.AppSettings;
using DraleDex.Analytics;
using DraleDex.ViewModels.Common.ViewModels;
using DraleDex.Common;
using static DraleDex.Common.Constants;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.Common.Models.Controller;
using NLog;
using DraleDex.LanguageResource;

namespace DraleDex.ViewModels.Overlay.ToolboxCardViewModel
{
    public partial class ToolboxCardViewModel : ObservableObject, IDisposable, IToolboxCardOps
    {
        /// <summary>
        /// Icon paths read from AssetsHelper on each get; the view binds to these.
        /// </summary>
        public string IconParaphrase => AssetsHelper.ParaphraseIcon;
        public string IconTranslate => AssetsHelper.TranslateIcon;
        public string IconSummarize => AssetsHelper.SummarizeIcon;
        public string IconError => AssetsHelper.ErrorIcon;
        public string IconChevron => AssetsHelper.ChevronIcon;
        public string IconLoading => AssetsHelper.LoadingIcon;
        public string IconReport => AssetsHelper.ReportIcon;
        public string IconErrorQuilly => AssetsHelper.ErrorQuillyIcon;

        /// <summary>
        /// Left at the WPF default, which is Visibility.Visible, so the service picker shows before
        /// any state is set; every other grid starts Collapsed.
        /// </summary>
        [ObservableProperty] private Visibility _toolboxCardServicesGridVisibility;
        [ObservableProperty] private Visibility _toolboxCardLoadingGridVisibility = Visibility.Collapsed;
        [ObservableProperty] private Visibility _toolboxCardLoadedGridVisibility = Visibility.Collapsed;
        [ObservableProperty] private Visibility _toolboxCardApiErrorGridVisibility = Visibility.Collapsed;
        [ObservableProperty] private Visibility _toolboxCardSelectedServiceGridVisibility = Visibility.Collapsed;
        [ObservableProperty] private Visibility _toolboxCardModeNotAvailableVisibility = Visibility.Collapsed;
        [ObservableProperty] private Visibility _toolboxCardWordCountExceededVisibility = Visibility.Collapsed;
        [ObservableProperty] private Visibility _getPremiumButtonVisibility = Visibility.Collapsed;
        /// <summary>
        /// Text of the latest paraphrase or translation, passed on to the replace delegate when the
        /// user applies it.
        /// </summary>
        [ObservableProperty] private string _toolboxLoadedReplacementOption = string.Empty;
        public string UpgradeToPremiumIcon => AssetsHelper.UpgradeToPremiumIcon;

        /// <summary>
        /// Tab entries for the current service; for both services the first entry is _dummyOption.
        /// </summary>
        [ObservableProperty] private List<ToolboxOption> _toolboxTabsOptions;
        /// <summary>
        /// Overflow entries behind the "More" indicator; null for paraphrasing when three or fewer
        /// modes qualify.
        /// </summary>
        [ObservableProperty] private List<ToolboxOption> _toolboxComboBoxOptions;
        [ObservableProperty] private Rect _toolboxCardPlacementRectangle;
        [ObservableProperty] private bool _toolboxTabsShowRoundedIcons = true;
        /// <summary>
        /// Default error text, restored by SetToolboxCardError whenever it is given no custom
        /// message.
        /// </summary>
        [ObservableProperty] private string _toolboxErrorText = LocalizationProvider.GetLocalizedString("ToolboxError");
        [ObservableProperty] private List<ToolboxOption> _serviceSelectionOptions;
        [ObservableProperty] private bool _toolboxCardIsOpen;
        [ObservableProperty] private bool _isDropDownOpen;
        [ObservableProperty] private Visibility _loginButtonVisibility = Visibility.Collapsed;
        [ObservableProperty] private bool _errorQuillyVisible;
        /// <summary>
        /// Compared by exact string equality against each mode's AvailableLanguages in
        /// SetParaphrasingTabs, and sent as the source language in translation analytics.
        /// </summary>
        [ObservableProperty] private string _detectedSourceLanguage = string.Empty;

        /// <summary>
        /// Replaced before each new request and in the mode-not-available and word-limit paths;
        /// cancelling it signals the token held by the previous background call.
        /// </summary>
        private CancellationTokenSource _cts = new();
        /// <summary>
        /// Backing field for ToolboxCardState; it starts at the enum's default value, and the
        /// setter skips any assignment equal to the current value.
        /// </summary>
        private ToolboxCardStates _toolboxCardState;
        private readonly IAppSettings _appSettingsContext;
        private readonly TriggerTranslationService _triggerTranslationService;
        private readonly TriggerParaphrasingService _triggerParaphrasingService;
        /// <summary>
        /// Placeholder put at index 0 of every tab list; the tab setter matches it by reference and
        /// refuses to store it.
        /// </summary>
        private readonly ToolboxOption _dummyOption = new ToolboxOption { EnglishName = "Dummy", IsDummy = true };
        /// <summary>
        /// Head entry of every combo list; matched by reference in the combo setter and by the name
        /// "More" in ToolboxSelectedValue, so choosing it never starts a request.
        /// </summary>
        private readonly ToolboxOption _moreIndicator = new ToolboxOption(){EnglishName = "More"};
        /// <summary>
        /// Set only while TriggerSelectedService restores the saved choice, so the restoration does
        /// not start a request; TriggerSelectedService then starts one itself.
        /// </summary>
        private bool _serviceSelectionFlag;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Sentence context for the current request and for apply; ShowToolboxCard,
        /// UpdateToolboxCardFromService and HideToolboxCard replace it.
        /// </summary>
        private MainSentence _currentMainSentence = new MainSentence();
        private readonly OpenPremiumAction _openPremiumUpgradeAction;
        private readonly OpenLoginPage _openLoginPage;
        private readonly ReplaceMainSentence _replaceMainSentence;
        private readonly IAnalytics _analytics;
        private readonly ClearSentenceHighlights _clearSentenceHighlights;
        private readonly CloseErrorCard _closeErrorCard;
        private readonly SendFeedback _sendFeedback;
        /// <summary>
        /// Passed as the application context to every analytics call in this class.
        /// </summary>
        public string CurrentActiveApplication { get; set; } = string.Empty;
        public ParaphrasingWordLimitCardViewModel WordLimitCard { get; } = new ParaphrasingWordLimitCardViewModel();
        public ParaphrasingModeNotAvailableCardViewModel ModeNotAvailableCard { get; } = new ParaphrasingModeNotAvailableCardViewModel();
        
        /// <summary>
        /// Service labels take the localized word followed by " ...".
        /// </summary>
        public string LabelTranslate => LocalizationProvider.GetLocalizedString("Translate") + " ...";
        public string LabelParaphrase => LocalizationProvider.GetLocalizedString("Paraphrase") + " ...";
        public string LabelSummarize => LocalizationProvider.GetLocalizedString("Summarize") + " ...";
        public string BackButtonText => "🡠 " + LocalizationProvider.GetLocalizedString("Back");
        public string ApplyButtonText => LocalizationProvider.GetLocalizedString("Apply");
        public string RetryButtonText => LocalizationProvider.GetLocalizedString("Retry");
        public string LoginButtonText => LocalizationProvider.GetLocalizedString("LogIn");
        public string GetPremiumButtonText => LocalizationProvider.GetLocalizedString("UpgradeToPremium");
        public string LabelReportContent => LocalizationProvider.GetLocalizedString("ReportContent");
        public ToolboxCardViewModel(IAppSettings appSettingsContext, TriggerTranslationService triggerTranslationService, TriggerParaphrasingService triggerParaphrasingService, OpenPremiumAction openPremiumUpgradeAction,OpenLoginPage openLoginPage, ReplaceMainSentence replaceMainSentence, IAnalytics analytics, ClearSentenceHighlights clearSentenceHighlights, CloseErrorCard closeErrorCard, SendFeedback sendFeedback)
        {
            _appSettingsContext = appSettingsContext;
            _triggerTranslationService = triggerTranslationService;
            _triggerParaphrasingService = triggerParaphrasingService;
            _openPremiumUpgradeAction = openPremiumUpgradeAction;
            // The EnglishName values "Paraphrase" and "Translate" must match the strings that
            // SelectService and SelectedServiceOption switch on, or a service pick does nothing.
            ServiceSelectionOptions = new List<ToolboxOption>
            {
                new ToolboxOption { EnglishName = "Paraphrase", Icon = IconParaphrase },
                new ToolboxOption { EnglishName = "Translate", Icon = IconTranslate }
            };
            _openLoginPage = openLoginPage;
            _replaceMainSentence = replaceMainSentence;
            _analytics = analytics;
            _clearSentenceHighlights = clearSentenceHighlights;
            _closeErrorCard = closeErrorCard;
            _sendFeedback = sendFeedback;
        }
        
        [RelayCommand]
        private void ReplaceMainSentence()
        {
            // Analytics payload depends on the runtime type of the chosen option; any other type
            // sends no event but still replaces the sentence.
            if (_currentMainSentence.SelectedOption is ParaphrasingMode paraphrasingMode)
            {
                var parms = new Dictionary<string, object>
                {
                    { "submissionId", _currentMainSentence.SubmissionId },
                    { "modelId", _currentMainSentence.ModelId },
                    { "strength", paraphrasingMode.Id },
                    { "mode", paraphrasingMode.EnglishName.ToUpper() },
                    { "sentenceStartIndex", _currentMainSentence.Properties.SentenceStartIndex },
                    { "sentenceEndIndex", _currentMainSentence.Properties.SentenceEndIndex },
                    { "selectedSentenceCount", _currentMainSentence.Properties.SelectedSentenceCount },
                    { "totalSentences", _currentMainSentence.Properties.TotalSentences }
                };
                _analytics.TrackAction("pphr_interaction", "selected-sentence-from-beam", "clicked-apply", "user", CurrentActiveApplication, parms);
            }
            else if (_currentMainSentence.SelectedOption is TranslationLanguage translationLanguage)
            {
                var parms = new Dictionary<string, object>
                {
                    { "submissionId", _currentMainSentence.SubmissionId },
                    { "modelId", _currentMainSentence.ModelId },
                    { "sourceLanguage", DetectedSourceLanguage },
                    { "destinationLanguage", translationLanguage.EnglishName },
                    { "sentenceStartIndex", _currentMainSentence.Properties.SentenceStartIndex },
                    { "sentenceEndIndex", _currentMainSentence.Properties.SentenceEndIndex },
                    { "selectedSentenceCount", _currentMainSentence.Properties.SelectedSentenceCount },
                    { "totalSentences", _currentMainSentence.Properties.TotalSentences }
                };
                _analytics.TrackAction("tltr_interaction", "selected-sentence-from-beam", "clicked-apply", "user", CurrentActiveApplication, parms);
            }
            // Must run before HideToolboxCard, which swaps _currentMainSentence for an empty one;
            // the replace delegate gets the sentence and the shown result text.
            _replaceMainSentence?.Invoke(_currentMainSentence, ToolboxLoadedReplacementOption);
            // Highlights are cleared after the replacement and before the card closes.
            _clearSentenceHighlights?.Invoke();
            HideToolboxCard();
        }

        [RelayCommand]
        private void ReportContent()
        {
            _sendFeedback?.Invoke();
        }

        [RelayCommand]
        private void Login()
        {
            // Closes the error card first and then opens the login page; unlike the other
            // delegates, _openLoginPage is called without a null check.
            _closeErrorCard?.Invoke(true);
            _analytics.TrackEvent("tapped_login_button", "paraphraser-mode", "user");
            _openLoginPage();
        }

        [RelayCommand]
        private void GetPremium()
        {
            _closeErrorCard?.Invoke(true);
            // The "paraphraser-mode" argument tells the upgrade action where it was opened from;
            // the same source string is used in the login event.
            _openPremiumUpgradeAction("paraphraser-mode");
        }

        [RelayCommand]
        private void BackToServiceSelection()
        {
            
            // Only the state changes; the request in flight is not cancelled, but its reply is
            // dropped by UpdateToolboxCardFromService because the selected-service grid is now
            // collapsed.
            _analytics.TrackAction("toolbox_interaction", "opened-toolbox", "clicked-back", "user", CurrentActiveApplication);
            ToolboxCardState = ToolboxCardStates.ServiceSelection;
        }

        [RelayCommand]
        private void SelectService(object obj)
        {
            // The command parameter's string form is parsed as a CoreServices name; a numeric
            // string also parses, and any value that fails to parse shows the API error state.
            if (Enum.TryParse(obj?.ToString(), out CoreServices service))
            {
                // Enum values other than Paraphrasing and Translation fall through and do nothing.
                switch (service)
                {
                    case CoreServices.Paraphrasing:
                        // Assigning SelectedServiceOption is what starts the service; its setter
                        // has no equality check, so picking the same service again reloads it.
                        SelectedServiceOption = ServiceSelectionOptions?.FirstOrDefault(x => x.EnglishName.Equals("Paraphrase"));
                        break;
                    case CoreServices.Translation:
                        SelectedServiceOption = ServiceSelectionOptions?.FirstOrDefault(x => x.EnglishName.Equals("Translate"));
                        break;
                }
            }
            else
            {
                ToolboxCardState = ToolboxCardStates.ApiError;
            }
        }

        [RelayCommand]
        private void RetryService()
        {
            // Reruns the request for the option already chosen, with the change flag false, so no
            // change-analytics event is sent.
            if (ToolboxSelectedValue is ParaphrasingMode mode)
            {
                ParaphraseSentence(mode);
            }
            else if (ToolboxSelectedValue is TranslationLanguage language)
            {
                TranslateToSelectedLanguage(language);
            }
        }

        /// <summary>
        /// Every assignment raises PropertyChanged and, for a known name, starts the service; null
        /// only notifies.
        /// </summary>
        public ToolboxOption SelectedServiceOption
        {
            get => _selectedServiceOption;
            set
            {
                _selectedServiceOption = value;
                OnPropertyChanged(nameof(SelectedServiceOption));
                if (value != null)
                {
                    switch (value.EnglishName)
                    {
                        case "Paraphrase":
                            TriggerSelectedService(CoreServices.Paraphrasing);
                            break;
                        case "Translate":
                            TriggerSelectedService(CoreServices.Translation);
                            break;
                    }
                }
            }
        }

        private ToolboxOption _selectedServiceOption;

        /// <summary>
        /// Central selection point fed by the tab and combo setters. A new value starts a
        /// paraphrase or translation unless it is null, the "More" entry, or the restoration step
        /// guarded by _serviceSelectionFlag.
        /// </summary>
        public ToolboxOption ToolboxSelectedValue
        {
            get => _toolboxSelectedValue;
            set
            {
                // Setting the same option again is ignored, so a second click on the current tab
                // does not resend.
                if(_toolboxSelectedValue != value)
                {
                    _toolboxSelectedValue = value;
                    // The flag is consumed by the first value change, so it can suppress only one
                    // change per service switch.
                    if (_serviceSelectionFlag)
                    {
                        _serviceSelectionFlag = false;
                        return;
                    }

                    if (value == null || value.EnglishName.Equals("More", StringComparison.OrdinalIgnoreCase))
                        return;

                    switch (value)
                    {
                        case ParaphrasingMode mode:
                            // fromModeChange true marks this as a user pick, which lets
                            // ParaphraseSentence send the mode-changed event.
                            ParaphraseSentence(mode, true);
                            LoginButtonVisibility = Visibility.Collapsed;
                            GetPremiumButtonVisibility = Visibility.Collapsed;
                            break;

                        case TranslationLanguage language:
                            TranslateToSelectedLanguage(language, true);
                            break;
                    }
                }
            }
        }
        
        private ToolboxOption _toolboxSelectedValue;
        private ToolboxOption _toolboxSelectedTabValue;
        private ToolboxOption _toolboxSelectedComboValue;
        /// <summary>
        /// Bound to the tab strip; a real tab pick also moves the combo back to its "More" head, so
        /// only one of the two controls shows a choice.
        /// </summary>
        public ToolboxOption ToolboxSelectedTabValue
        {
            get => _toolboxSelectedTabValue;
            set
            {
                // Picking the placeholder is not stored; raising PropertyChanged makes the view
                // re-read the kept value.
                if (value == _dummyOption)
                {
                    OnPropertyChanged(nameof(ToolboxSelectedTabValue));
                    return;
                }
                if (_toolboxSelectedTabValue != value)
                {
                    _toolboxSelectedTabValue = value;
                    OnPropertyChanged(nameof(ToolboxSelectedTabValue));

                    // A null value clears the tab without touching ToolboxSelectedValue; the combo
                    // setter relies on this when it resets the tabs.
                    if (value != null)
                    {
                        ToolboxSelectedValue = value;
                        ToolboxSelectedComboValue = _moreIndicator;
                    }
                }
            }
        }

        /// <summary>
        /// Bound to the overflow combo; a real pick becomes the selected value and clears the tab
        /// choice.
        /// </summary>
        public ToolboxOption ToolboxSelectedComboValue
        {
            get => _toolboxSelectedComboValue;
            set
            {
                if (_toolboxSelectedComboValue != value)
                {
                    _toolboxSelectedComboValue = value;
                    OnPropertyChanged(nameof(ToolboxSelectedComboValue));

                    // The "More" head is stored so the combo shows it, but it never becomes the
                    // selected value.
                    if (value != null && value != _moreIndicator)
                    {
                        ToolboxSelectedValue = value;
                        ToolboxSelectedTabValue = null;
                    }
                }
            }
        }

        /// <summary>
        /// Maps each state onto the visibility flags. The selected-service grid is Visible in every
        /// state except ServiceSelection, which only shows the service picker.
        /// </summary>
        public ToolboxCardStates ToolboxCardState
        {
            get => _toolboxCardState;
            set
            {
                // Because equal states are skipped, the login and premium buttons in
                // ModeNotAvailable and WordCountExceeded are decided only on entering those
                // states, not when login status changes later.
                if (_toolboxCardState == value)
                    return;
                _toolboxCardState = value;
                switch (value)
                {
                    case ToolboxCardStates.ServiceSelection:
                        if (ToolboxCardServicesGridVisibility != Visibility.Visible)
                            ToolboxCardServicesGridVisibility = Visibility.Visible;
                        if (ToolboxCardLoadingGridVisibility != Visibility.Collapsed)
                            ToolboxCardLoadingGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardLoadedGridVisibility != Visibility.Collapsed)
                            ToolboxCardLoadedGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardApiErrorGridVisibility != Visibility.Collapsed)
                            ToolboxCardApiErrorGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardSelectedServiceGridVisibility != Visibility.Collapsed)
                            ToolboxCardSelectedServiceGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardModeNotAvailableVisibility != Visibility.Collapsed)
                            ToolboxCardModeNotAvailableVisibility = Visibility.Collapsed;
                        if (ToolboxCardWordCountExceededVisibility != Visibility.Collapsed)
                            ToolboxCardWordCountExceededVisibility = Visibility.Collapsed;
                        if (LoginButtonVisibility != Visibility.Collapsed)
                            LoginButtonVisibility = Visibility.Collapsed;
                        if (GetPremiumButtonVisibility != Visibility.Collapsed)
                            GetPremiumButtonVisibility = Visibility.Collapsed;
                        break;

                    case ToolboxCardStates.Loading:
                        if (ToolboxCardServicesGridVisibility != Visibility.Collapsed)
                            ToolboxCardServicesGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardLoadingGridVisibility != Visibility.Visible)
                            ToolboxCardLoadingGridVisibility = Visibility.Visible;
                        if (ToolboxCardLoadedGridVisibility != Visibility.Collapsed)
                            ToolboxCardLoadedGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardApiErrorGridVisibility != Visibility.Collapsed)
                            ToolboxCardApiErrorGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardSelectedServiceGridVisibility != Visibility.Visible)
                            ToolboxCardSelectedServiceGridVisibility = Visibility.Visible;
                        if (ToolboxCardModeNotAvailableVisibility != Visibility.Collapsed)
                            ToolboxCardModeNotAvailableVisibility = Visibility.Collapsed;
                        if (ToolboxCardWordCountExceededVisibility != Visibility.Collapsed)
                            ToolboxCardWordCountExceededVisibility = Visibility.Collapsed;
                        if (LoginButtonVisibility != Visibility.Collapsed)
                            LoginButtonVisibility = Visibility.Collapsed;
                        if (GetPremiumButtonVisibility != Visibility.Collapsed)
                            GetPremiumButtonVisibility = Visibility.Collapsed;
                        break;

                    case ToolboxCardStates.Loaded:
                        if (ToolboxCardServicesGridVisibility != Visibility.Collapsed)
                            ToolboxCardServicesGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardLoadingGridVisibility != Visibility.Collapsed)
                            ToolboxCardLoadingGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardLoadedGridVisibility != Visibility.Visible)
                            ToolboxCardLoadedGridVisibility = Visibility.Visible;
                        if (ToolboxCardApiErrorGridVisibility != Visibility.Collapsed)
                            ToolboxCardApiErrorGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardSelectedServiceGridVisibility != Visibility.Visible)
                            ToolboxCardSelectedServiceGridVisibility = Visibility.Visible;
                        if (ToolboxCardModeNotAvailableVisibility != Visibility.Collapsed)
                            ToolboxCardModeNotAvailableVisibility = Visibility.Collapsed;
                        if (ToolboxCardWordCountExceededVisibility != Visibility.Collapsed)
                            ToolboxCardWordCountExceededVisibility = Visibility.Collapsed;
                        if (LoginButtonVisibility != Visibility.Collapsed)
                            LoginButtonVisibility = Visibility.Collapsed;
                        if (GetPremiumButtonVisibility != Visibility.Collapsed) 
                            GetPremiumButtonVisibility = Visibility.Collapsed;
                        break;

                    case ToolboxCardStates.ApiError:
                        if (ToolboxCardServicesGridVisibility != Visibility.Collapsed)
                            ToolboxCardServicesGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardLoadingGridVisibility != Visibility.Collapsed)
                            ToolboxCardLoadingGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardLoadedGridVisibility != Visibility.Collapsed)
                            ToolboxCardLoadedGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardApiErrorGridVisibility != Visibility.Visible)
                            ToolboxCardApiErrorGridVisibility = Visibility.Visible;
                        if (ToolboxCardSelectedServiceGridVisibility != Visibility.Visible)
                            ToolboxCardSelectedServiceGridVisibility = Visibility.Visible;
                        if (ToolboxCardModeNotAvailableVisibility != Visibility.Collapsed)
                            ToolboxCardModeNotAvailableVisibility = Visibility.Collapsed;
                        if (ToolboxCardWordCountExceededVisibility != Visibility.Collapsed)
                            ToolboxCardWordCountExceededVisibility = Visibility.Collapsed;
                        if (LoginButtonVisibility != Visibility.Collapsed)
                            LoginButtonVisibility = Visibility.Collapsed;
                        if (GetPremiumButtonVisibility != Visibility.Collapsed) 
                            GetPremiumButtonVisibility = Visibility.Collapsed;
                        break;
                    
                    case ToolboxCardStates.ModeNotAvailable:
                        if (ToolboxCardServicesGridVisibility != Visibility.Collapsed)
                            ToolboxCardServicesGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardLoadingGridVisibility != Visibility.Collapsed)
                            ToolboxCardLoadingGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardLoadedGridVisibility != Visibility.Collapsed)
                            ToolboxCardLoadedGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardApiErrorGridVisibility != Visibility.Collapsed)
                            ToolboxCardApiErrorGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardSelectedServiceGridVisibility != Visibility.Visible)
                            ToolboxCardSelectedServiceGridVisibility = Visibility.Visible;
                        if (ToolboxCardModeNotAvailableVisibility != Visibility.Visible)
                            ToolboxCardModeNotAvailableVisibility = Visibility.Visible;
                        if (ToolboxCardWordCountExceededVisibility != Visibility.Collapsed)
                            ToolboxCardWordCountExceededVisibility = Visibility.Collapsed;
                        
                        // A logged-in user gets the upgrade button and a logged-out user the login
                        // button; the word-limit state below uses the same rule.
                        if (_appSettingsContext.IsUserLoggedIn())
                        {
                            if (GetPremiumButtonVisibility != Visibility.Visible)
                                GetPremiumButtonVisibility = Visibility.Visible;
                            if (LoginButtonVisibility != Visibility.Collapsed)
                                LoginButtonVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            if (GetPremiumButtonVisibility != Visibility.Collapsed)
                                GetPremiumButtonVisibility = Visibility.Collapsed;
                            if (LoginButtonVisibility != Visibility.Visible)
                                LoginButtonVisibility = Visibility.Visible;
                        }
                        break;
                    
                    case ToolboxCardStates.WordCountExceeded:
                        if (ToolboxCardServicesGridVisibility != Visibility.Collapsed)
                            ToolboxCardServicesGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardLoadingGridVisibility != Visibility.Collapsed)
                            ToolboxCardLoadingGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardLoadedGridVisibility != Visibility.Collapsed)
                            ToolboxCardLoadedGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardApiErrorGridVisibility != Visibility.Collapsed)
                            ToolboxCardApiErrorGridVisibility = Visibility.Collapsed;
                        if (ToolboxCardSelectedServiceGridVisibility != Visibility.Visible)
                            ToolboxCardSelectedServiceGridVisibility = Visibility.Visible;
                        if (ToolboxCardModeNotAvailableVisibility != Visibility.Collapsed)
                            ToolboxCardModeNotAvailableVisibility = Visibility.Collapsed;
                        if (ToolboxCardWordCountExceededVisibility != Visibility.Visible)
                            ToolboxCardWordCountExceededVisibility = Visibility.Visible;

                        if (_appSettingsContext.IsUserLoggedIn())
                        {
                            if (GetPremiumButtonVisibility != Visibility.Visible)
                                GetPremiumButtonVisibility = Visibility.Visible;
                            if (LoginButtonVisibility != Visibility.Collapsed)
                                LoginButtonVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            if (GetPremiumButtonVisibility != Visibility.Collapsed)
                                GetPremiumButtonVisibility = Visibility.Collapsed;
                            if (LoginButtonVisibility != Visibility.Visible)
                                LoginButtonVisibility = Visibility.Visible;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the option lists for the chosen service and starts the first request itself.
        /// The flag is raised before the saved choice is restored so the selection setters do not
        /// start a second one. The flag is cleared at the end in case restoration never changed the
        /// value.
        /// </summary>
        private void TriggerSelectedService(CoreServices service)
        {
            ToolboxCardState = ToolboxCardStates.Loading;
            _serviceSelectionFlag = true;
            switch(service)
                    
            {
                case CoreServices.Paraphrasing:
                    _analytics.TrackAction("toolbox_interaction", "opened-paraphraser", "clicked-paraphraser", "user", CurrentActiveApplication);
                    ToolboxTabsShowRoundedIcons = false;
                    SetParaphrasingTabs();
                    LoadLastSelectedToolboxOption(CoreServices.Paraphrasing);
                    // Uses whatever ToolboxSelectedValue now holds; if it is not a
                    // ParaphrasingMode, ParaphraseSentence returns at once and the card stays in
                    // Loading.
                    ParaphraseSentence(ToolboxSelectedValue as ParaphrasingMode);
                    break;
                case CoreServices.Translation:
                    _analytics.TrackAction("toolbox_interaction", "opened-translator", "clicked-translator", "user", CurrentActiveApplication);
                    ToolboxTabsShowRoundedIcons = true;

                    // Tabs keep the order of TranslationLanguageHelper.Languages and take only
                    // names found in DefaultLanguages, compared without case.
                    var tabLanguages = TranslationLanguageHelper.Languages
                        .Where(defaultLanguages =>
                            TranslationLanguageHelper.DefaultLanguages.Contains(defaultLanguages.EnglishName, StringComparer.OrdinalIgnoreCase)).ToList();

                    tabLanguages.Insert(0, _dummyOption);

                    // Remaining languages go to combobox
                    var comboLanguages = TranslationLanguageHelper.Languages
                        .Where(defaultLanguages =>
                            !TranslationLanguageHelper.DefaultLanguages.Contains(defaultLanguages.EnglishName, StringComparer.OrdinalIgnoreCase))
                        .OrderBy(language => language.EnglishName)
                        .ToList();
                    // The combo is always set for translation, even when it holds only the "More"
                    // head.
                    comboLanguages.Insert(0, _moreIndicator);
                    // Both lists are assigned before the saved choice is restored, because
                    // LoadLastSelectedToolboxOption searches them.
                    ToolboxComboBoxOptions = comboLanguages;
                    ToolboxTabsOptions = tabLanguages;
                    LoadLastSelectedToolboxOption(CoreServices.Translation);
                    TranslateToSelectedLanguage(ToolboxSelectedValue as TranslationLanguage);
                    break;
            }
            _serviceSelectionFlag = false;
        }

        /// <summary>
        /// Replies are ignored unless the selected-service grid is visible, so a reply that arrives
        /// after Back or before any service pick is dropped. Dispatcher.Invoke runs the update on
        /// the UI thread and blocks the caller until it finishes.
        /// </summary>
        public void UpdateToolboxCardFromService(string response, MainSentence mainSentence)
        {
            if (ToolboxCardSelectedServiceGridVisibility != Visibility.Visible)
                return;
            _currentMainSentence = mainSentence;
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Update suggestions
                ToolboxLoadedReplacementOption = response;

                // Update the state
                ToolboxCardState = ToolboxCardStates.Loaded;
            });
        }



        /// <summary>
        /// The error text and Quilly flag are updated even when the card is not showing a service,
        /// so they are ready if the error state is entered later.
        /// </summary>
        public void SetToolboxCardError(string customMessage = "", bool showQuilly = false)
        {
            ErrorQuillyVisible = showQuilly;
            // Localize and set the message text, with fallback
            if (string.IsNullOrWhiteSpace(customMessage))
            {
                ToolboxErrorText = LocalizationProvider.GetLocalizedString("ToolboxError");
            }
            else
            {
                ToolboxErrorText = customMessage;
            }

            // Return early if the toolbox is not visible
            if (ToolboxCardSelectedServiceGridVisibility != Visibility.Visible)
                return;

            // Marshal UI updates to the dispatcher thread
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Update the UI to reflect the error state
                ToolboxCardState = ToolboxCardStates.ApiError;
            });
        }
        
        /// <summary>
        /// Each open returns the card to the service picker and moves it to the given rectangle
        /// before it becomes visible.
        /// </summary>
        public void ShowToolboxCard(MainSentence mainSentence, Rect placement)
        {
            _currentMainSentence = mainSentence;
            Application.Current.Dispatcher.Invoke(() =>
            {
                ToolboxCardState = ToolboxCardStates.ServiceSelection;
                ToolboxCardPlacementRectangle = placement;
                if (!ToolboxCardIsOpen)
                    ToolboxCardIsOpen = true;
            });
            
        }

        /// <summary>
        /// Only the open flag and sentence are reset; the state and any running request stay as
        /// they were until the next ShowToolboxCard.
        /// </summary>
        public void HideToolboxCard()
        {
            _currentMainSentence = new MainSentence();
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (ToolboxCardIsOpen)
                    ToolboxCardIsOpen = false;
            });
        }

        /// <summary>
        /// Cancels the running request before switching, so an earlier token sees cancellation,
        /// then fills the sub-card with the mode's own header and message.
        /// </summary>
        public void SetToolboxCardModeNotAvailable(ParaphrasingMode paraphrasingMode)
        {
            _cts.Cancel();
            _cts = new CancellationTokenSource();
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The text is set before the state change, so the card shows the new content when
                // it becomes visible.
                ModeNotAvailableCard.SetContent(paraphrasingMode.NotAvailableHeader, paraphrasingMode.NotAvailableMessage);
                ToolboxCardState = ToolboxCardStates.ModeNotAvailable;
            });
        }
        
        /// <summary>
        /// Cancels the running request and shows the word-limit panel; the button choice follows
        /// the login rule in the state setter.
        /// </summary>
        public void SetToolboxCardWordCountExceeded()
        {
            _cts.Cancel();
            _cts = new CancellationTokenSource();
            Application.Current.Dispatcher.Invoke(() =>
            {
                ToolboxCardState = ToolboxCardStates.WordCountExceeded;;
            });
        }
        
        /// <summary>
        /// Cancels the previous request, stores the language as the translation choice, shows
        /// Loading and runs the translation delegate on a thread-pool thread with the new token.
        /// </summary>
        private void TranslateToSelectedLanguage(TranslationLanguage? targetLanguage, bool fromLanguageChange = false)
        {
            if(targetLanguage == null) return;

            _cts.Cancel();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            
            var previousLanguage = _appSettingsContext.GetToolboxSelection(CoreServices.Translation);
            // The change event is sent only for a user pick whose name differs from the stored
            // one, ignoring case; the stored value is read before it is overwritten below.
            if (fromLanguageChange && !previousLanguage.Equals(targetLanguage.EnglishName, StringComparison.OrdinalIgnoreCase))
            {
                var parms = new Dictionary<string, object>
                {
                    { "sourceLanguage", DetectedSourceLanguage },
                    { "destinationLanguage", targetLanguage.EnglishName },
                    { "previousDestinationLanguage", previousLanguage }
                };
                _analytics.TrackAction("tltr_interaction", "changed-destination-language", "clicked-tltr-language", "user", CurrentActiveApplication, parms);
            }
            _appSettingsContext.SetToolboxSelection(CoreServices.Translation, targetLanguage.EnglishName);
            
            ToolboxCardState = ToolboxCardStates.Loading;
            Logger.Info("Language selected: " + targetLanguage.EnglishName);
            // The task is not awaited, so this method returns while the card shows Loading; only
            // faults reach the continuation, and they are logged at Trace level.
            Task.Run(() => _triggerTranslationService?.Invoke(_currentMainSentence, targetLanguage, fromLanguageChange, token))
                .ContinueWith(t =>
                {
                    if (t.Exception is not null)
                        Logger.Trace(t.Exception, "Task.Run Exception");
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Same flow as TranslateToSelectedLanguage for paraphrasing: cancel, optional change
        /// event, persist the mode, show Loading, run the delegate.
        /// </summary>
        private void ParaphraseSentence(ParaphrasingMode? mode, bool fromModeChange = false)
        {
            if (mode == null) return;
            _cts.Cancel();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            
            var previousMode = _appSettingsContext.GetToolboxSelection(CoreServices.Paraphrasing);
            // Compares with the stored mode before saving. For example, with "Standard" stored and
            // a user pick of "standard", no event is sent because the match ignores case.
            if (fromModeChange && !previousMode.Equals(mode.EnglishName, StringComparison.OrdinalIgnoreCase))
            {
                var parms = new Dictionary<string, object>
                {
                    { "mode", mode.EnglishName.ToUpper() },
                    { "strength", mode.Id },
                    { "previousMode", previousMode.ToUpper() }
                };
                _analytics.TrackAction("pphr_interaction", "opened-new-mode", "clicked-pphr-mode", "user", CurrentActiveApplication, parms);
            }

            _appSettingsContext.SetToolboxSelection(CoreServices.Paraphrasing, mode.EnglishName);
            ToolboxCardState = ToolboxCardStates.Loading;
            Logger.Info("Mode selected: " + mode.EnglishName);
            // Captures the sentence field when the lambda runs, not when the task is queued.
            Task.Run(() => _triggerParaphrasingService?.Invoke(_currentMainSentence, mode, fromModeChange, token))
                .ContinueWith(t =>
                {
                    if (t.Exception is not null)
                        Logger.Trace(t.Exception, "Task.Run Exception");
                }, TaskContinuationOptions.OnlyOnFaulted);
        }
        
        /// <summary>
        /// Restores the saved choice for a service: tabs are checked first, then the combo, and
        /// otherwise the first real tab is used. A combo match goes through the combo setter, which
        /// also clears the tab choice.
        /// </summary>
        private void LoadLastSelectedToolboxOption(CoreServices service)
        {
            var storedValue = _appSettingsContext.GetToolboxSelection(service);
            if (string.IsNullOrWhiteSpace(storedValue))
            {
                // Skips the placeholder at index 0, so with no saved value the first real option
                // is chosen.
                ToolboxSelectedTabValue = ToolboxTabsOptions.FirstOrDefault(option => option != _dummyOption);
                return;
            }

            if (ToolboxTabsOptions?.Any(option => option.EnglishName.Equals(storedValue, StringComparison.OrdinalIgnoreCase)) == true)
            {
                ToolboxSelectedTabValue = ToolboxTabsOptions
                    .FirstOrDefault(option => option.EnglishName.Equals(storedValue, StringComparison.OrdinalIgnoreCase));
                return;
            }

            if (ToolboxComboBoxOptions?.Any(option => option.EnglishName.Equals(storedValue, StringComparison.OrdinalIgnoreCase)) == true)
            {
                ToolboxSelectedComboValue = ToolboxComboBoxOptions
                    .FirstOrDefault(option => option.EnglishName.Equals(storedValue, StringComparison.OrdinalIgnoreCase));
                return;
            }
            
            // Also used when the saved name is in neither list, for example a mode that the
            // source-language filter removed.
            ToolboxSelectedTabValue = ToolboxTabsOptions.FirstOrDefault(option => option != _dummyOption);
        }

        /// <summary>
        /// Keeps modes with no language list or one that lists the detected source language. The
        /// first three become tabs and the rest go behind "More". For example, five qualifying
        /// modes give tabs of placeholder plus three modes and a combo of "More" plus two.
        /// </summary>
        private void SetParaphrasingTabs()
        {
                var listModes = ParaphrasingModeHelper.Modes
                    .Where(mode => 
                        mode.AvailableLanguages.Count == 0 || mode.AvailableLanguages.Any(e => e.Equals(DetectedSourceLanguage)))
                    .ToList();
                var tabModes = listModes
                    .Take(3)
                    .ToList();
                var comboModes = listModes
                    .Skip(3)
                    .ToList();
                // With three or fewer modes the combo is set to null rather than to a list holding
                // only the "More" head.
                if (comboModes.Count > 0)
                {
                    comboModes.Insert(0, _moreIndicator);
                    ToolboxComboBoxOptions = comboModes;
                }
                else
                {
                    ToolboxComboBoxOptions = null;
                }

                // The placeholder is added after Take(3), so it does not take the place of a real
                // mode tab.
                tabModes.Insert(0, _dummyOption);
                ToolboxTabsOptions = tabModes;
        }

        public void Dispose()
        {
            
        }
    }
}
