/*
 * Turns grammar errors and recommendations into an ordered list of cards for a sidebar tab, and
 * tracks which card is selected and what the tab should show. UpdateCards builds the sorted list
 * on the caller's thread, then hands it to the UI dispatcher, which holds it until the view is
 * visible and then publishes it through ApplyLatestCards. Before a command runs an externally
 * assigned callback that may remove the selected card, the selected card's key is saved as an
 * anchor. The next refresh then selects the card that follows it. UpdateCheckingState merges
 * partial flag updates on the UI thread, and UpdateGCState turns the flags into one display state.
 */
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.AppSettings;
using DraleDex.Common;
using static DraleDex.Common.Constants;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.Common.Models.AssistantSidebar;
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.ViewModels.Overlay.Helpers;
using NLog;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;

namespace DraleDex.ViewModels.AssistantSidebar.Components.TabsContent;

public partial class GrammarCheckerTabContentViewModel : SidebarTabViewModelBase, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Identifies a card by rule id and text span; record struct equality compares all three
    /// values, so it drives both de-duplication and matching the selection across refreshes.
    /// </summary>
    private readonly record struct CardKey(string Id, int Start, int End);

    private bool _isCheckingInProgress;

    private bool _underlinesPresent;

    private bool _hasCheckResult;

    /// <summary>
    /// Set just before an action that may remove the selected card; ApplyLatestCards reads it to
    /// move the selection to the card that followed the removed one.
    /// </summary>
    private CardKey? _pendingSelectionAnchor;

    /// <summary>
    /// While false, UpdateCards only stores the new list in _latestCards, and Cards is left
    /// unchanged until the view is shown.
    /// </summary>
    private bool _isViewVisible;
    private readonly ScrollAndHighlightErrorInText _scrollAndHighlightErrorInText;
    private readonly IAppSettings _appSettingsContext;
    private readonly PromptLogin _promptLogin;
    private readonly IEventAggregator _eventAggregator;

    public override AssistantSidebarTab Tab => AssistantSidebarTab.GrammarChecker;

    public override int Order => 0;

    public override string AutomationId => "Grammar Checker";

    protected override string DisplayNameKey => "SidebarTabGrammarChecker";

    public override string IconPath => AssetsHelper.IconGrammarChecker;

    public string QuillyBigIcon => AssetsHelper.QuillyBigIcon;

    public string ChatBotIcon => AssetsHelper.ChatBotIcon;

    public string SearchBotIcon => AssetsHelper.SearchBotIcon;

    public string StarBotIcon => AssetsHelper.StartBotIcon;

    public string LoadingStripAnimation => AssetsHelper.LoadingStripAnimation;

    public string CheckIcon => AssetsHelper.TickIcon;

    public string MuteIcon => AssetsHelper.IconMute;

    public string IconDictionary => AssetsHelper.IconDictionary;

    public string TurnOffIcon => AssetsHelper.TurnOffIcon;

    /// <summary>
    /// Read from settings on every get, and no change notification is raised for it here.
    /// </summary>
    public bool IsInsiderMode => _appSettingsContext.GetInsiderMode();

    /// <summary>
    /// These callbacks are assigned from outside; the commands below call them inside try blocks
    /// that log any exception.
    /// </summary>
    public Action<Error>? AddErrorToDictionary { get; set; }

    public Action<Error>? TurnOffSuggestions { get; set; }

    public Action<Error, string>? FixError { get; set; }

    public Action<Error> IgnoreError { get; set; }

    public Action<Error, string> ApplyRecommendation { get; set; }

    public Action<Error> IgnoreRecommendation { get; set; }

    [RelayCommand]
    private void ApplySuggestion()
    {
        try
        {
            // Cards without fixes are ignored, and only the first fix is ever applied.
            if (SelectedCard?.CoreError?.Fixes is not { Count: > 0 })
            {
                return;
            }

            var error = SelectedCard.CoreError;
            var fixValue = error.Fixes[0].Value ?? string.Empty;
            // The anchor is taken before the callback is queued, since the callback may change the
            // card list and SelectedCard.
            PreserveNextCardSelection();
            if (error.IsRecommendation)
            {
                // Queued on the current thread's dispatcher, so it runs after this command
                // returns; error and fixValue are captured now, so a later selection change cannot
                // alter what gets fixed.
                Dispatcher.CurrentDispatcher.BeginInvoke(() => ApplyRecommendation(error, fixValue));
            }
            else
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(() => FixError(error, fixValue));
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Cant Fix Suggestion error");
        }
    }

    [RelayCommand]
    private void IgnoreSuggestion()
    {
        try
        {
            // Anchoring here lets the following card take the selection once the ignored card
            // disappears from the list.
            PreserveNextCardSelection();
            if (SelectedCard.CoreError.IsRecommendation)
            {
                IgnoreRecommendation(SelectedCard.CoreError);
            }
            else
            {
                IgnoreError(SelectedCard.CoreError);
            }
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
            PreserveNextCardSelection();
            TurnOffSuggestions(SelectedCard.CoreError);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Can not turn off suggestions");
        }
    }

    [RelayCommand]
    private void AddToDictionary()
    {
        try
        {
            // A logged-out user gets the login prompt instead, and no anchor is recorded in that
            // case.
            if (_appSettingsContext.IsUserLoggedIn())
            {
                PreserveNextCardSelection();
                AddErrorToDictionary(SelectedCard.CoreError);
            }
            else
            {
                _promptLogin.Invoke();
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Can not add error to dictionary");
        }
    }

    [RelayCommand]
    private void OpenAiChatTab()
    {
        // The tab does not switch itself; it publishes a request that the sidebar handles.
        _eventAggregator.Publish(new SwitchAssistantSidebarRequestedTabEvent
        {
            TargetTab = AssistantSidebarTab.AiChatbot,
        });
    }

    public GrammarCheckerTabContentViewModel(
        ScrollAndHighlightErrorInText scrollAndHighlightErrorInText,
        IAppSettings appSettingsContext,
        PromptLogin promptLogin,
        IEventAggregator eventAggregator)
    {
        _scrollAndHighlightErrorInText = scrollAndHighlightErrorInText;
        _appSettingsContext = appSettingsContext;
        _promptLogin = promptLogin;
        _eventAggregator = eventAggregator;
        // With _isTextEmpty starting true, the initial state is NoText.
        UpdateGCState();
    }

    public void UpdateCards(IEnumerable<MainError> errors, IEnumerable<MainError> recommendations)
    {
        // Null inputs count as empty, and entries with no CoreError or an empty Id are dropped.
        // Duplicates with the same id and span keep their first occurrence, so an error wins over
        // an identical recommendation. The result is sorted by start, end, then id. Example:
        // errors A(5,9) and A(5,9), recommendation B(2,4) gives [B, A].
        var orderedCards = (errors ?? Array.Empty<MainError>())
            .Concat(recommendations ?? Array.Empty<MainError>())
            .Where(item => item?.CoreError is { Id: { Length: > 0 } })
            .GroupBy(GetCardKey)
            .Select(group => group.First())
            .OrderBy(item => item.CoreError.Start)
            .ThenBy(item => item.CoreError.End)
            .ThenBy(item => item.CoreError.Id)
            .ToList();

        // Only the assignment and the UI update move to the UI thread, so _latestCards is read and
        // written there alone.
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            _latestCards = orderedCards;
            if (_isViewVisible)
            {
                ApplyLatestCards();
            }
        });
    }

    public void SetViewVisible(bool isVisible)
    {
        // Calls from other threads re-post themselves to the UI dispatcher and return at once.
        if (!Application.Current.Dispatcher.CheckAccess())
        {
            Application.Current.Dispatcher.BeginInvoke(() => SetViewVisible(isVisible));
            return;
        }

        // Repeating the same value does nothing, so showing an already visible view does not
        // re-apply cards or scroll the document again.
        if (_isViewVisible == isVisible)
        {
            return;
        }

        _isViewVisible = isVisible;
        if (_isViewVisible)
        {
            // Publishes cards that arrived while hidden, then scrolls the document to the
            // resulting selection.
            ApplyLatestCards();
            FocusSelectedCardInDocument();
        }
    }

    private void ApplyLatestCards()
    {
        var pendingSelectionAnchor = _pendingSelectionAnchor;
        // The previous selection's key is captured before Cards is replaced, so the old selection
        // can be found again in the new list.
        var selectedKey = SelectedCard?.CoreError != null ? GetCardKey(SelectedCard) : (CardKey?)null;
        var cards = new ObservableCollection<MainError>(_latestCards);

        Cards = cards;

        // The anchor takes priority only when its card is gone. In that case the first card
        // sorting after it is selected, or the first card overall if none does, and the document
        // scrolls to it. Example: anchor (X,10,14) with cards at (3,5) and (20,22) selects
        // (20,22). If the anchored card is still present, the anchor stays set and the normal
        // retention below applies.
        if (pendingSelectionAnchor.HasValue)
        {
            var anchor = pendingSelectionAnchor.Value;
            if (!cards.Any(card => GetCardKey(card) == anchor))
            {
                _pendingSelectionAnchor = null;
                var nextCard = cards.FirstOrDefault(card => CompareCardKeys(GetCardKey(card), anchor) > 0)
                                ?? cards.FirstOrDefault();
                if (nextCard is not null)
                {
                    SelectCard(nextCard);
                    return;
                }
            }
        }

        // Without an anchor, the same card stays selected if it is still present; otherwise the
        // next card after its position is chosen. In both cases the document does not scroll.
        if (selectedKey.HasValue)
        {
            var sameCard = cards.FirstOrDefault(card => GetCardKey(card) == selectedKey.Value);
            if (sameCard is not null)
            {
                SelectCard(sameCard, focusInDocument: false);
                return;
            }

            var nextCardAfterRetainedSelection =
                cards.FirstOrDefault(card => CompareCardKeys(GetCardKey(card), selectedKey.Value) > 0);
            if (nextCardAfterRetainedSelection is not null)
            {
                SelectCard(nextCardAfterRetainedSelection, focusInDocument: false);
                return;
            }
        }

        // Falls back to the first card; an empty list sets the selection to null, which clears the
        // details panel.
        SelectCard(cards.FirstOrDefault(), focusInDocument: false);
    }

    /// <summary>
    /// Each null argument leaves that flag unchanged, and the values are applied on the UI thread.
    /// Empty text overrides the rest, so UpdateCheckingState(isTextEmpty: true, errorCount: 4) ends
    /// with ErrorCount 0 and state NoText.
    /// </summary>
    public void UpdateCheckingState(
        bool? isTextEmpty = null,
        bool? isCheckingInProgress = null,
        bool? underlinesPresent = null,
        int? errorCount = null,
        bool? hasCheckResult = null)
    {
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            if (isTextEmpty.HasValue)
            {
                _isTextEmpty = isTextEmpty.Value;
            }

            if (isCheckingInProgress.HasValue)
            {
                _isCheckingInProgress = isCheckingInProgress.Value;
            }

            if (underlinesPresent.HasValue)
            {
                _underlinesPresent = underlinesPresent.Value;
            }

            if (errorCount.HasValue)
            {
                ErrorCount = errorCount.Value;
            }

            if (hasCheckResult.HasValue)
            {
                _hasCheckResult = hasCheckResult.Value;
            }

            if (_isTextEmpty)
            {
                ErrorCount = 0;
                _underlinesPresent = false;
                _isCheckingInProgress = false;
                _hasCheckResult = false;
            }

            UpdateGCState();
        });
    }

    public void FocusSelectedCardInDocument()
    {
        if (SelectedCard?.CoreError is null)
        {
            return;
        }

        // The injected delegate receives the whole card and performs the scrolling and
        // highlighting.
        _scrollAndHighlightErrorInText(SelectedCard);
    }

    public void SelectCard(MainError card, bool focusInDocument = true)
    {
        // The assignment is skipped for the same instance, but focusing still happens when
        // requested, so re-clicking a card scrolls to it again.
        if (!ReferenceEquals(SelectedCard, card))
        {
            SelectedCard = card;
        }

        if (focusInDocument)
        {
            FocusSelectedCardInDocument();
        }
    }

    private void PreserveNextCardSelection()
    {
        // With nothing selected, any older anchor is cleared so it cannot redirect a later
        // refresh.
        if (SelectedCard?.CoreError is null)
        {
            _pendingSelectionAnchor = null;
            return;
        }

        _pendingSelectionAnchor = GetCardKey(SelectedCard);
    }

    private static CardKey GetCardKey(MainError error)
    {
        return new CardKey(error.CoreError.Id, error.CoreError.Start, error.CoreError.End);
    }

    /// <summary>
    /// Orders keys by start, then end, then id compared ordinally; ApplyLatestCards uses a positive
    /// result to find the first card past a given key.
    /// </summary>
    private static int CompareCardKeys(CardKey left, CardKey right)
    {
        var startComparison = left.Start.CompareTo(right.Start);
        if (startComparison != 0)
        {
            return startComparison;
        }

        var endComparison = left.End.CompareTo(right.End);
        if (endComparison != 0)
        {
            return endComparison;
        }

        return string.CompareOrdinal(left.Id, right.Id);
    }

    private void UpdateGCState()
    {
        // The checks run in order of precedence: empty text first, then errors or leftover
        // underlines, even during a check. Next comes a running check with no result yet. Example:
        // checking, no result, ErrorCount 0 gives CheckInProgress; once hasCheckResult is true
        // with no errors, the state is NoMistakesFound.
        CurrentGCState =
            _isTextEmpty ? GrammarCheckerState.NoText :
            ErrorCount > 0 || _underlinesPresent ? GrammarCheckerState.HasErrors :
            _isCheckingInProgress && !_hasCheckResult ? GrammarCheckerState.CheckInProgress :
            GrammarCheckerState.NoMistakesFound;
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Two parallel lists of resource keys: background brushes first, semantic foreground brushes
    /// second.
    /// </summary>
    public override SidebarTabAccent Accent { get; } = new SidebarTabAccent(
        new List<string> { "BackgroundErrorSubtle", "BackgroundInfoSubtle" },
        new List<string> { "SemanticErrorDefault", "SemanticInfoDefault" }
    );

    public override SidebarTabAnalytics Analytics { get; } = new SidebarTabAnalytics("assistant_interaction", "opened-grammar-assistant", "clicked-grammar");

    [ObservableProperty]
    private SidebarSuggestionDisplay _selectedCardSuggestion = new();

    [ObservableProperty]
    private int _errorCount;

    [ObservableProperty]
    private string _errorCategoryName = string.Empty;

    [ObservableProperty]
    private GrammarCheckerState _currentGCState = GrammarCheckerState.NoText;

    private bool _isTextEmpty = true;
    /// <summary>
    /// Latest sorted list from UpdateCards, kept even while the view is hidden so it can be
    /// published on show.
    /// </summary>
    private List<MainError> _latestCards = new();

    [ObservableProperty]
    private ObservableCollection<MainError> _cards = new();

    [ObservableProperty]
    private MainError _selectedCard;

    [ObservableProperty]
    private Visibility _selectedCardDictionaryVisibility = Visibility.Collapsed;

    [ObservableProperty]
    private Visibility _selectedCardTurnOffSuggestionsVisibility = Visibility.Collapsed;

    partial void OnSelectedCardChanged(MainError? oldValue, MainError newValue)
    {
        // A card without a core error or rule id resets the details panel to an empty suggestion
        // with both action buttons hidden.
        if (newValue?.CoreError == null || newValue.CoreError.Rule.Id == null)
        {
            SelectedCardSuggestion = new SidebarSuggestionDisplay();
            SelectedCardDictionaryVisibility = Visibility.Collapsed;
            SelectedCardTurnOffSuggestionsVisibility = Visibility.Collapsed;
            ErrorCategoryName = string.Empty;
            return;
        }

        var coreError = newValue.CoreError;
        // The dictionary button appears for the SPELLING_RULE rule or for spelling errors not
        // marked picky; the turn-off button appears only for rule ids listed in
        // SuggestionTypesForTurnOff.
        SelectedCardDictionaryVisibility = (coreError.Rule.Id == "SPELLING_RULE" || (!coreError.IsPicky && coreError.IsSpellingError)) ? Visibility.Visible : Visibility.Collapsed;
        SelectedCardTurnOffSuggestionsVisibility = SuggestionTypesForTurnOff.Contains(coreError.Rule.Id) ? Visibility.Visible : Visibility.Collapsed;
        SelectedCardSuggestion = SuggestionDiffHelper.DiffAndClassifySidebarGCSuggestions(newValue, true, true);

        // A null category name is shown as an empty string.
        ErrorCategoryName = coreError.Rule.Category.Name ?? string.Empty;
    }
}
