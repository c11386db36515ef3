/*
 * Keeps a transparent overlay of underlines in step with a collection of detected text errors, and
 * turns clicks on those underlines into a suggestion popup whose actions are handed back through
 * delegates. Adding an entry with positions to ErrorsToShow restarts a 500 ms timer, and each tick
 * rebuilds RedLineErrorList from every entry. Removing an entry drops its underlines at once.
 * Global left-button presses from the mouse hook are hit-tested against the overlay bounds and the
 * error positions to choose which error opens. Open, close, fix, ignore and dictionary actions all
 * pass through IsOpen and CloseErrorPopup, which decide whether OpenCloseAction is raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DesktopErrorFinder.Analysis;
using DesktopErrorFinder.AppSettings;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.Common.Models;
using DesktopErrorFinder.UIOverlay.Commands;
using DesktopErrorFinder.UIOverlay.CustomWindow;
using DesktopErrorFinder.UIOverlay.Helpers;
using DraleDex.Analytics;
using DraleDex.Hooks;
using DraleDex.Threading;
using NLog;

namespace DesktopErrorFinder.UIOverlay.ViewModels
{
public class OverlayViewModel : ViewModelBase, IDisposable, IMouseHookListener
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Set by CloseErrorPopup and read by the IsOpen setter, so the next close does not raise
    /// OpenCloseAction; it is reset once used.
    /// </summary>
    private bool _ignoreCloseActionTracking;
    private Visibility _overlayVisibility;
    private Visibility _dictionaryVisibility;
    private double _width;
    private double _height;
    private double _left;
    private double _top;
    private ObservableCollection<RedLineError> _redLineErrorList;
    private CoreMatch _selectedError;
    private bool _isOpen;
    private string _errorPhrase;
    /// <summary>
    /// Gates redrawing and showing: while false, redraws do nothing and Show leaves the overlay as
    /// it is.
    /// </summary>
    public bool isFocused = false;

    /*Fields for commands*/
    private ICommand _onFixSuggestion;
    private ICommand _onIgnoreSuggestion;
    private ICommand _onAddToDictionary;

    public SupportedProcess currentProcess;
    public DispatcherTimer RedrawTimer;

    /*Properties*/
    public string IconMute => IconHelper.IconMute;
    public string IconDictionary => IconHelper.IconDictionary;

    public Visibility OverlayVisibility
    {
        get => _overlayVisibility;
        set
        {
            _overlayVisibility = value;
            OnPropertyChanged("OverlayVisibility");
        }
    }
    public Visibility DictionaryVisibility
    {
        get => _dictionaryVisibility;
        set
        {
            _dictionaryVisibility = value;
            OnPropertyChanged("DictionaryVisibility");
        }
    }

    public double Width
    {
        get => _width;
        set
        {
            _width = value;
            OnPropertyChanged("Width");
        }
    }
    public double Height
    {
        get => _height;
        set
        {
            _height = value;
            OnPropertyChanged("Height");
        }
    }
    public double Left
    {
        get => _left;
        set
        {
            _left = value;
            OnPropertyChanged("Left");
        }
    }

    public double Top
    {
        get => _top;
        set
        {
            _top = value;
            OnPropertyChanged("Top");
        }
    }
    public string WinTitle => "OverlayWindow";

    public ObservableCollection<RedLineError> RedLineErrorList
    {
        get => _redLineErrorList;
        set
        {
            _redLineErrorList = value;
            OnPropertyChanged("RedLineErrorList");
        }
    }
    public CoreMatch SelectedError
    {
        get => _selectedError;
        set
        {
            _selectedError = value;
            OnPropertyChanged("SelectedError");
        }
    }

    public bool IsOpen
    {
        get => _isOpen;
        set
        {
            if (_isOpen == value) return;
            _isOpen = value;
            OnPropertyChanged("IsOpen");
            // A close after CloseErrorPopup(true) resets the flag and skips the callback. An open
            // always raises it, and so does a close when the flag is clear.
            if (!_isOpen && _ignoreCloseActionTracking)
            {
                _ignoreCloseActionTracking = false;
                return;
            }

            OpenCloseAction?.Invoke(IsOpen);
        }
    }

    public string ErrorPhrase
    {
        get => _errorPhrase;
        set
        {
            _errorPhrase = value;
            OnPropertyChanged("ErrorPhrase");
        }
    }

    /*Commands*/
    public ICommand OnFixSuggestion => _onFixSuggestion ??= new ParameterCommandHandler(FixSuggestion);
    public ICommand OnIgnoreSuggestion => _onIgnoreSuggestion ??= new ParameterCommandHandler(IgnoreSuggestion);
    public ICommand OnAddToDictionary => _onAddToDictionary ??= new CommandHandler(AddErrToDictionary, true);

    /*Delegates*/
    public Action<CoreMatch, string> FixError { get; set; }
    public Action<CoreMatch> IgnoreError { get; set; }
    public Action<CoreMatch> AddErrorToDictionary { get; set; }
    public Action<bool> OpenCloseAction { get; set; }

    /// <summary>
    /// Holds every error to draw. Its CollectionChanged handler starts redraws on Add and removes
    /// underlines on Remove; Clear raises Reset, which that handler ignores.
    /// </summary>
    public ObservableCollection<ErrorToShow> ErrorsToShow = new();

    private readonly IAnalyzer _analyzer;
    private readonly IAnalytics _analytics;
    private readonly NotifyIconHelper _notifyIconHelper;
    /// <summary>
    /// Compared as substrings of the rule id by SetErrorColorAsErrorType, so an id that only
    /// contains one of these names still counts as spelling.
    /// </summary>
    private readonly List<RuleId> _spellingRules = new()
    {
        RuleId.SPELLER_RULE,
        RuleId.MORFOLOGIK_RULE,
        RuleId.HUNSPELL,
        RuleId.SPELLING_RULE,
        RuleId.ORTHOGRAPHY
    };
    /// <summary>
    /// Compared for exact equality with the rule's issueType.
    /// </summary>
    private readonly List<string> _styleIssueTypes = new()
    {
        "style",
        "locale-violation",
        "register"
    };

    private readonly IAppSettings _appSettingsContext;
    private CancellationTokenSource _redrawCancellationTokenSource = new();
    private readonly MouseHook _mouseHook;
    private readonly MouseListenerImpl _mouseListener;

    public Overlay overlay;

    public OverlayViewModel(IAnalyzer analyzer, IAppSettings appSettingsContext,
        NotifyIconHelper notifyIconHelper, MouseHook mouseHook, IAnalytics analytics)
    {
        _analyzer = analyzer;
        _analytics = analytics;
        _appSettingsContext = appSettingsContext;
        OverlayVisibility = Visibility.Visible;
        DictionaryVisibility = Visibility.Collapsed;

        // Starts the bounds small until UpdateOverlayPosition supplies the real rectangle.
        Width = 10;
        Height = 10;

        RedrawTimer = new DispatcherTimer();
        RedrawTimer.Tick += RedrawTimer_Tick;
        RedrawTimer.Interval = TimeSpan.FromMilliseconds(500);
        // A default match keeps SelectedError non-null before any click.
        SelectedError = new CoreMatch();
        _mouseHook = mouseHook;
        // Dispatcher.CurrentDispatcher is read when the hook calls the listener, so the event is
        // posted to that calling thread's dispatcher and not handled inline.
        _mouseListener = new MouseListenerImpl((int message, System.Drawing.Point point) =>
            Dispatcher.CurrentDispatcher.BeginInvoke(() => { OnMouseEvent(message, point); }));
        mouseHook.Listener = _mouseListener;
        ErrorsToShow.CollectionChanged += ErrorsToShow_CollectionChanged;
        _notifyIconHelper = notifyIconHelper;
    }

    /// <summary>
    /// Turns one error into underline entries, one per position, in coordinates relative to the
    /// overlay's Left and Top. It also fills a missing short description from the rule category
    /// name.
    /// </summary>
    private void AddErrorToView(ErrorToShow item)
    {
        if (string.IsNullOrEmpty(item.CoreError.shortDescription))
        {
            item.CoreError.shortDescription = item.CoreError.rule.category.name;
        }

        foreach (var errorViewModel in item.Positions.Select(pos =>
                     new RedLineError
                     {
                         Width = pos.Width + 2,
                         Height = pos.Height - Math.Max(2, pos.Height * 0.1),
                         Left = pos.Left - 2 - Left,
                         Top = pos.Top - Top,
                         LineHeight = Math.Max(2, pos.Height * 0.1),
                         Id = item.CoreError.id
                     }))
        {
            // Each position gets the same color, which is also stored on the match so other views
            // can read it.
            item.CoreError.ErrorColor = errorViewModel.ErrorColor = SetErrorColorAsErrorType(item.CoreError);
            // The add is queued and reads RedLineErrorList only when it runs. When
            // ReDrawErrorOnCanvas runs on the application dispatcher, it therefore adds to the
            // fresh list that ReDrawErrorOnCanvas assigns afterwards.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                if (!RedLineErrorList.Contains(errorViewModel))
                {
                    RedLineErrorList.Add(errorViewModel);
                }
            });
        }
    }

    public void OnMouseEvent(int msg, System.Drawing.Point pointerLocation)
    {
        if (msg == 0x201)//WM_LBUTTONDOWN
        {
            // The raw hook point is scaled for DPI first so it can be compared with the overlay's
            // coordinates.
            var pt = pointerLocation.ScaleForDpi();

            if (RedLineErrorList == null || RedLineErrorList.Count <= 0) return;

            if (IsOpen)
            {
                // Shrinking by 10 on each side means clicks well inside an open popup are left to
                // the popup, while clicks near its edge still count as overlay clicks.
                var rect = overlay.GetSuggPopupRect();
                rect.Inflate(-10, -10);
                var scaledRect = rect.ScaleToScreenDpi();
                if (scaledRect.Contains(pt.X, pt.Y)) return;
            }

            var rationalRect = new Rectangle(Left.ToInt(), Top.ToInt(), Width.ToInt(), Height.ToInt());
            if (!rationalRect.Contains(pt)) return;

            // Keeps every error that has at least one position containing the point. An error with
            // two overlapping positions there appears twice.
            var positions = ErrorsToShow.SelectMany(errorToShow => errorToShow.Positions,
                    (errorToShow, pos) => new
                    {
                        errorToShow,
                        pos
                    })
                .Where(c => c.pos.Contains(pt))
                .Select(c => c.errorToShow);
            var matchingItems = positions.ToList();

            // Any open popup is closed with tracking on, so OpenCloseAction(false) fires before
            // the next error opens.
            if (IsOpen) CloseErrorPopup(false);
            switch (matchingItems.Count)
            {
                case 0:
                    break;
                case 1:
                    ErrorLineClick(matchingItems[0].CoreError.id);
                    break;
                default:
                {
                    // When matches overlap, the shortest one wins. Example: lengths 12 and 5 open
                    // the 5. OrderBy is stable, so ties keep their ErrorsToShow order.
                    var item = matchingItems.OrderBy(e => e.CoreError.length).ToList();
                    ErrorLineClick(item[0].CoreError.id);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Fills the popup from the first error with this id and reveals the highlight area of every
    /// underline that has the id.
    /// </summary>
    private void ErrorLineClick(string errorId)
    {
        var errors = ErrorsToShow.Where(x => x.CoreError.id.Equals(errorId));
        if (!errors.Any())
            return;
        ErrorPhrase = errors.First().CoreError.originalPhrase;
        // The dictionary button is offered only for spelling errors that are not marked picky.
        DictionaryVisibility = errors.First().CoreError.isSpellingError && !errors.First().CoreError.isPicky ? Visibility.Visible : Visibility.Collapsed;
        // Opening is queued, so SelectedError and the highlight areas below are set before IsOpen
        // turns true and OpenCloseAction runs.
        Dispatcher.CurrentDispatcher.BeginInvoke(() => IsOpen = true);
        SelectedError = errors.First().CoreError;

        foreach (var errorViewModel in RedLineErrorList.Where(e => e.Id == errorId))
        {
            errorViewModel.AreaVisibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Only string parameters are taken as the replacement. The fix is queued and the popup closes
    /// without raising OpenCloseAction.
    /// </summary>
    private void FixSuggestion(object obj)
    {
        try
        {
            if (!(obj is string)) return;
            var newPhrase = (string)obj;
            Dispatcher.CurrentDispatcher.BeginInvoke(() => FixError.Invoke(SelectedError, newPhrase));
            CloseErrorPopup(true);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Cant Fix Suggestion error");
        }
    }
    
    /// <summary>
    /// Cancels whatever token the previous redraw holds and hands out a new one, so only the newest
    /// redraw runs to the end.
    /// </summary>
    private CancellationToken RefreshRedrawCancellationToken()
    {
        _redrawCancellationTokenSource.Cancel();
        _redrawCancellationTokenSource = new CancellationTokenSource();
        return _redrawCancellationTokenSource.Token;
    }

    public void ReDraw() => ReDrawErrorOnCanvas(RefreshRedrawCancellationToken());

    /// <summary>
    /// The token is checked only between items, and a cancelled redraw returns before swapping the
    /// list or showing the overlay.
    /// </summary>
    private void ReDrawErrorOnCanvas(CancellationToken token)
    {
        if (!isFocused) return;
        var errors = new ObservableCollection<RedLineError>();
        foreach (var item in ErrorsToShow)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }
            if(item is null)
                continue;
            if (item.Positions == null) continue;
            AddErrorToView(item);
        }

        // Checked again because focus may have been lost while the items were processed.
        if (isFocused == false) return;
        RedLineErrorList = errors;
        if (OverlayVisibility == Visibility.Hidden) Show();
    }

    /// <summary>
    /// Spelling takes precedence over style, and everything else gets the third color. The
    /// ErrorViewModel is only used to hold the chosen value.
    /// </summary>
    public string SetErrorColorAsErrorType(CoreMatch error)
    {
        var viewModel = new ErrorViewModel();
        if (_spellingRules.Any(e => error.rule.id.Contains(e.ToString())))
        {
            viewModel.ErrorColor = "#D01941";
        }
        else if (_styleIssueTypes.Any(e => e.Equals(error.rule.issueType)))
        {
            viewModel.ErrorColor = "#5C4CFF";
        }
        else
        {
            viewModel.ErrorColor = "#CE9604";
        }

        return viewModel.ErrorColor;
    }

    /// <summary>
    /// Clearing raises Reset, which ErrorsToShow_CollectionChanged does not handle, so drawn
    /// underlines stay until ClearErrors or the next redraw.
    /// </summary>
    public void HandleCancellationRequested()
    {
        _notifyIconHelper.StopAnimationIcon();
        ErrorsToShow.Clear();
    }

    public void ClearErrors()
    {
        try
        {
            RedLineErrorList = new ObservableCollection<RedLineError>();
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to clear errors in overlay");
        }
    }
    /// <summary>
    /// These bounds are also the origin for underline coordinates and the rectangle that clicks are
    /// tested against.
    /// </summary>
    public void UpdateOverlayPosition(Rectangle rec)
    {
        Left = rec.Left;
        Top = rec.Top;
        var widthInt = rec.Width;
        var heightInt = rec.Height;
        Width = widthInt;
        Height = heightInt;
    }

    public void Hide()
    {
        Logger.Trace("Hide Overlay");
        OverlayVisibility = Visibility.Hidden;
    }
    /// <summary>
    /// The flag is stored even when the popup is already closed, so it then applies to the next
    /// time IsOpen turns false.
    /// </summary>
    public void CloseErrorPopup(bool ignoreCloseActionTracking)
    {
        _ignoreCloseActionTracking = ignoreCloseActionTracking;
        if (!IsOpen) return;
        IsOpen = false;
        HideRedLineArea();
    }
    private void Show()
    {
        Logger.Trace("Show Overlay");
        if (isFocused) OverlayVisibility = Visibility.Visible;
    }
    /// <summary>
    /// Stopping first makes the timer fire once per StartRedrawTimer call.
    /// </summary>
    private void RedrawTimer_Tick(object sender, EventArgs e)
    {
        RedrawTimer.Stop();
        ReDrawErrorOnCanvas(RefreshRedrawCancellationToken());
    }
    /// <summary>
    /// Restarting on each call debounces redraws. Example: adds at 0, 200 and 400 ms give one
    /// redraw at about 900 ms.
    /// </summary>
    public void StartRedrawTimer()
    {
        RedrawTimer.Stop();
        RedrawTimer.Start();
    }

    private void ErrorsToShow_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
            {
                if (args.NewItems != null)
                {
                    // Only the first new item is checked, so a multi-item add depends on that item
                    // alone.
                    if ((args.NewItems[0] as ErrorToShow)?.Positions != null)
                    {
                        StartRedrawTimer();
                    }
                    else
                    {
                        Logger.Info($"Postition null");
                    }
                }

                break;
            }
            case NotifyCollectionChangedAction.Remove:
                if (args.OldItems != null)
                {
#pragma warning disable 8602
                    var item = args.OldItems[0] as ErrorToShow;
#pragma warning restore 8602
                    // Runs synchronously on the UI dispatcher and repeats until no underline with
                    // the removed id is left, since one error can have several.
                    Application.Current.Dispatcher.Invoke(()=>
                    {
                        try
                        {
                            while (RedLineErrorList.Any(e => e.Id == item.CoreError.id))
                            {
                                RedLineErrorList.Remove(
#pragma warning disable 8598
                                    RedLineErrorList.First(e => e.Id == item?.CoreError.id));
#pragma warning restore 8598
                            }
                        }
                        catch (Exception)
                        {
                            Logger.Error("unable to remove " + item?.CoreError.id + " element from list " +  item?.CoreError.originalPhrase);
                        }
                    });
                }

                break;
        }
    }

    /// <summary>
    /// The popup is closed before the callback runs, so OpenCloseAction is not raised for this
    /// close.
    /// </summary>
    private void IgnoreSuggestion(object obj)
    {
        try
        {
            CloseErrorPopup(true);
            IgnoreError.Invoke(SelectedError);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Can not Ignore Suggestion error");
        }
    }

    /// <summary>
    /// Reuses an open login window or creates a new one. A signed-in user's phrase is added
    /// straight away; otherwise the popup closes with tracking on and the login window is brought
    /// forward.
    /// </summary>
    private void AddErrToDictionary()
    {
        try
        {
            var window = Application.Current.Windows.OfType<LoginSignUp>().Any() ? 
                Application.Current.Windows.OfType<LoginSignUp>().First() : new LoginSignUp(_appSettingsContext, _analyzer, _analytics);
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var loginViewModel = window.DataContext as LoginSignUpViewModel;
            if (loginViewModel.IsUserLogin())
            {
                AddErrorToDictionary.Invoke(SelectedError);
                CloseErrorPopup(true);
            }
            else
            {
                CloseErrorPopup(false);
                window.Activate();
                window.Show();
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Can not add error to dictionary");
        }
    }
    private void HideRedLineArea()
    {
        var errorList = RedLineErrorList;
        if (errorList == null) return;
        // The matches are copied to a list before their visibility changes.
        errorList.Where(e => e.AreaVisibility == Visibility.Visible).ToList().
            ForEach(x => x.AreaVisibility = Visibility.Hidden);
    }

    /// <summary>
    /// Detaches the timer and collection handlers. The hook's listener is cleared only if it is
    /// still this instance's, so a listener installed later is left alone.
    /// </summary>
    public void Dispose()
    {
        RedrawTimer.Stop();
        RedrawTimer.Tick -= RedrawTimer_Tick;
        ErrorsToShow.CollectionChanged -= ErrorsToShow_CollectionChanged;
        if (ReferenceEquals(_mouseHook.Listener, _mouseListener))
        {
            _mouseHook.Listener = null;
        }
    }

    /// <summary>
    /// The names matter: their ToString values are what _spellingRules looks for inside rule ids.
    /// </summary>
    private enum RuleId
    {
        SPELLER_RULE,
        MORFOLOGIK_RULE,
        HUNSPELL,
        SPELLING_RULE,
        ORTHOGRAPHY
    }
}
}
