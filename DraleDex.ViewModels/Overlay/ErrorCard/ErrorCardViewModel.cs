/*
 * Shows a floating card with the details and suggested fixes for an underlined error the user
 * clicked. ShowErrorCard finds the error by id in ErrorsToShow. On the UI thread it then places
 * the card over the highlight, sets which buttons are visible, builds the diffed suggestion and
 * opens the card. Each button command records an analytics event, closes the card and passes the
 * error's CoreError to a delegate the owner assigns. Each opening gets a new grammarSuggestionId,
 * and every event sent until the next opening carries that same id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.ErrorCard;
using DraleDex.LanguageResource;
using DraleDex.ViewModels.Overlay.Helpers;
using NLog;

namespace DraleDex.ViewModels.Overlay.ErrorCard
{
    public partial class ErrorCardViewModel : ObservableObject, IDisposable, IErrorCardOps
    {
        #region Parameters

        private readonly IAnalytics _analytics;
        private readonly PromptLogin _promptLogin;
        private readonly IAppSettings _appSettingsContext;
        private readonly OpenAssistantSidebar _openAssistantSidebar;
        /// <summary>
        /// Called with (true, errorId) when a card opens and (false, null) when it closes. It may
        /// be null, so it is always invoked with ?.
        /// </summary>
        private readonly UpdateRedLineAreaVisibility _updateRedLineAreaVisibility;

        /// <summary>
        /// CloseErrorCard reads this flag, so closing an already closed card does nothing.
        /// </summary>
        [ObservableProperty] private bool _errorCardIsOpen;
        [ObservableProperty] private Visibility _dictionaryVisibility;
        [ObservableProperty] private Visibility _doMoreVisibility;
        [ObservableProperty] private Visibility _turnOffSuggestionsVisibility;
        [ObservableProperty] private MainError _selectedError;
        [ObservableProperty] private SuggestionDisplay _suggestion;
        [ObservableProperty] private string _errorPhrase;
        [ObservableProperty] private Rect _errorCardPlacementRectangle;
        /// <summary>
        /// ShowErrorCard looks up errors only in this list, matching on CoreError.Id. An id that is
        /// not in the list opens no card.
        /// </summary>
        public List<MainError> ErrorsToShow
        {
            get => _errorsToShow;
            set => SetProperty(ref _errorsToShow, value);
        }

        public string DoMoreInButtonText => BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("DoMoreIn"));
        public string IconMute => AssetsHelper.IconMute;
        public string IconDictionary => AssetsHelper.IconDictionary;
        public string BrandIcon => AssetsHelper.BrandIcon;
        public string TurnOffIcon => AssetsHelper.TurnOffIcon;

        /// <summary>
        /// These four callbacks are assigned by the owner. If one is still null when its command
        /// runs, the call throws inside the command's try block and the exception is only logged.
        /// </summary>
        public Action<Error> AddErrorToDictionary { get; set; }
        public Action<Error> TurnOffSuggestions { get; set; }
        public Action<Error, string> FixError { get; set; }
        public Action<Error> IgnoreError { get; set; }


        [RelayCommand]
        private void OpenParaphraser()
        {
            // The card is closed before the sidebar opens. The sidebar receives the
            // "clicked-do-more" source and the Paraphraser tab.
            CloseErrorCard(true);
            _openAssistantSidebar("clicked-do-more", AssistantSidebarTab.Paraphraser);
        }

        [RelayCommand]
        private void FixSuggestion(object obj)
        {
            try
            {
                // The command parameter is the chosen replacement text. Any non-string parameter
                // returns at once, with no analytics event and the card left open.
                if (obj is not string) return;
                TrackErrorCardAnalitics(SelectedError, "accepted", "accept_individual_expanded");

            
                var suggestion = (string)obj;
                // BeginInvoke queues the fix on the calling thread's dispatcher, so the fix runs
                // after CloseErrorCard below. The lambda reads SelectedError when it runs, not
                // when it is queued.
                Dispatcher.CurrentDispatcher.BeginInvoke(() => { FixError(SelectedError.CoreError, suggestion); });

                CloseErrorCard(true);
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Cant Fix Suggestion error");
            }
        }

        [RelayCommand]
        private void IgnoreSuggestion()
        {
            try
            {
                TrackErrorCardAnalitics(SelectedError, "ignored", "ignored_individual_expanded");
                // The card closes before IgnoreError runs. If the delegate throws, the card stays
                // closed and the exception is logged.
                CloseErrorCard(true);
                IgnoreError(SelectedError.CoreError);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Can not Ignore Suggestion error");
            }
        }

        [RelayCommand]
        private void TurnOffCurrentSuggestion()
        {
            try
            {
                TrackErrorCardAnalitics(SelectedError, "turn-off-suggestions", "clicked-turn-off-suggestion");
                CloseErrorCard(true);
                TurnOffSuggestions(SelectedError.CoreError);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Can not turn off suggestions");
            }
        }

        [RelayCommand]
        private void AddErrToDictionary()
        {
            try
            {
                // Only logged-in users can add words to the dictionary. Otherwise the login prompt
                // is shown and the card closes, and no analytics event is sent.
                if (_appSettingsContext.IsUserLoggedIn())
                {
                    TrackErrorCardAnalitics(SelectedError, "add-to-dictionary", "clicked-add-to-dictionary");
                    AddErrorToDictionary(SelectedError.CoreError);
                    CloseErrorCard(true);
                }
                else
                {
                    _promptLogin();
                    CloseErrorCard(false);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Can not add error to dictionary");
            }
        }

        #endregion

        #region Constructor

        public ErrorCardViewModel(IAnalytics analytics, IAppSettings appSettingsContext, PromptLogin promptLogin,
            UpdateRedLineAreaVisibility updateRedLineAreaVisibility, OpenAssistantSidebar openAssistantSidebar)
        {
            _analytics = analytics;
            _appSettingsContext = appSettingsContext;
            _promptLogin = promptLogin;
            _updateRedLineAreaVisibility = updateRedLineAreaVisibility;
            _openAssistantSidebar = openAssistantSidebar;

            // The buttons start collapsed. A placeholder error and an empty suggestion give the
            // bindings and commands non-null values before any card has been shown.
            DictionaryVisibility = Visibility.Collapsed;
            DoMoreVisibility = Visibility.Collapsed;
            TurnOffSuggestionsVisibility = Visibility.Collapsed;
            SelectedError = new MainError(new Error());
            Suggestion = new SuggestionDisplay();
        }

        #endregion

        #region Public Methods

        private List<MainError> _errorsToShow = [];
        private string _grammarSuggestionId = string.Empty;

        public string CurrentActiveApplication { get; set; } = string.Empty;

        public void ShowErrorCard(string errorId, Rectangle clickedHighlightPosition, double leftPosition,
            double topPosition)
        {
            // The list is searched through a ToList copy, and the first error with a matching id
            // is used.
            var error = ErrorsToShow.ToList()
                .FirstOrDefault(x => x.CoreError.Id == errorId);

            // An unknown id returns before any analytics event, id change or UI update.
            if (error == null)
                return;

            // A new id per opening, so every event sent from this card shares one
            // grammarSuggestionId.
            _grammarSuggestionId = Guid.NewGuid().ToString();

            TrackErrorCardAnalitics(error, "opened", "underline-click");
            Logger.Debug($"ShowErrorCard, Left: {leftPosition}, Top: {topPosition}");

            // Invoke runs synchronously on the UI thread, so all bound properties are set before
            // ShowErrorCard returns.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Converts the highlight into coordinates relative to the overlay origin. The card
                // is widened by 2 and shortened by 10% of the height, with a minimum of 2. For
                // example, Left 100, Top 50, Width 40, Height 30, leftPosition 10 and topPosition
                // 20 give X 88, Y 30, Width 42 and Height 27.
                ErrorCardPlacementRectangle = new Rect()
                {
                    Width = clickedHighlightPosition.Width + 2,
                    Height = clickedHighlightPosition.Height - Math.Max(2f, (float)(clickedHighlightPosition.Height * 0.1)),
                    X = clickedHighlightPosition.Left - 2 - leftPosition,
                    Y = clickedHighlightPosition.Top - topPosition
                };


                ErrorPhrase = error.CoreError.OriginalPhrase ?? string.Empty;

                // With Galvavio on, the Dictionary button shows only for the SPELLING_RULE rule.
                // With it off, it shows for spelling errors that are not picky.
                DictionaryVisibility = Flags.IsGalvavio && error.CoreError.Rule.Id == "SPELLING_RULE" ||
                                       !Flags.IsGalvavio && !error.CoreError.IsPicky && error.CoreError.IsSpellingError
                    ? Visibility.Visible
                    : Visibility.Collapsed;

                DoMoreVisibility = Flags.IsGalvavio ? Visibility.Visible : Visibility.Collapsed;

                // Turn off shows only when Galvavio is on and the rule id is listed in
                // SuggestionTypesForTurnOff.
                TurnOffSuggestionsVisibility = Flags.IsGalvavio &&
                                               Constants.SuggestionTypesForTurnOff.Contains(error.CoreError.Rule.Id)
                    ? Visibility.Visible
                    : Visibility.Collapsed;

                SelectedError = error;
                // The suggestion is computed from SelectedError, so SelectedError has to be
                // assigned first.
                Suggestion =
                    SuggestionDiffHelper.DiffAndClassifySuggestions(SelectedError);

                
                _updateRedLineAreaVisibility?.Invoke(true, errorId);
                
                // The card opens last, after its position, content and button visibility are set.
                ErrorCardIsOpen = true;
            });
        }

        public void CloseErrorCard(bool ignoreCloseActionTracking)
        {
            // Returning early when the card is already closed keeps the red-line callback to one
            // close call per opening.
            if (!ErrorCardIsOpen) 
                return;

            ErrorCardIsOpen = false;
            _updateRedLineAreaVisibility?.Invoke(false, null); 
        }
        private void TrackErrorCardAnalitics(MainError error, string action, string actionSource)
        {
            var coreError = error.CoreError;
            var coreRule = coreError.Rule;
            // An error counts as a recommendation when IssueType contains "RECOMMENDATION" in an
            // ordinal, case-sensitive match. A null IssueType counts as a plain error.
            var isPicky = coreRule.IssueType?.Contains("RECOMMENDATION", StringComparison.Ordinal) ?? false;
            // The category comes from the first non-null of the card's short description, the core
            // error's short description and the rule's category name, then an empty string.
            var category =
                error.ShortDescription ?? coreError.ShortDescription ?? coreRule.Category.Name ?? string.Empty;
            _analytics.TrackCustom(
                "grmr/card_interaction",
                new Dictionary<string, object>
                {
                    { "action", action },
                    { "actionSource", actionSource },
                    { "active_app", CurrentActiveApplication },
                    { "productSource", "windows-app-active" },
                    { "errorCategory", category.ToLowerInvariant() },
                    { "superCategory", !isPicky ? "grammar" : coreRule.Category.Name?.ToLowerInvariant() ?? string.Empty },
                    { "internalErrorCategory", !isPicky ? null : coreRule.Category.Id?.ToLowerInvariant() ?? string.Empty },
                    { "grammarSuggestionId", _grammarSuggestionId },
                    { "type", isPicky ? "recommendation" : "error" },
                    { "modelId", coreRule.ModelId ?? string.Empty },
                    { "gcLanguage", coreError.Language?.Code ?? string.Empty }
                }
            );
        }

        public void Dispose()
        {
        }
        
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion
    }
}
