/*
 * Keeps the floating badge's state in step with the active text field: it places the badge beside
 * that field, shows the issue count or a spinner, and shrinks the badge when the caret comes
 * close. Show stores the field rectangle and app name, then AlignWidget finds the remembered
 * per-app corner, clamps it to the working area and moves the window through JumpToPoint or
 * AnimatePoint. The public update methods can be called from any thread and queue their property
 * changes on the WPF dispatcher. Hover commands share one replaceable cancellation source, so each
 * mouse enter or leave cancels the other's pending one-second wait. SnapPosition stores a dragged
 * position as the new corner for the current app.
 */
using System.Drawing;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.Common.Models.ViewControl;
using DraleDex.LanguageResource;
using DraleDex.PackageUpdater;
using DraleDex.UIAccess.Common.Model;
using DraleDex.ViewModels.FloatingWidget.Helpers;
using DraleDex.WindowsApi;
using NLog;
using Point = System.Windows.Point;

namespace DraleDex.ViewModels.FloatingWidget;

public partial class FloatingWidgetViewModel : ObservableObject, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Read once per process; when there is no entry assembly it stays null and BrandNameTooltip
    /// returns the second name.
    /// </summary>
    private static readonly string? EntryAssemblyFullName = System.Reflection.Assembly.GetEntryAssembly()?.FullName;
    private readonly IAnalytics _analytics;
    private readonly IAppSettings _appSettings;
    private readonly CloseApplication _closeApplicationHandler;
    private readonly OpenSettings _openSettings;
    private readonly OpenHostAppSettings _openHostAppSettings;
    private readonly TriggerToolbox _triggerToolbox;
    private readonly OpenAssistantSidebar _openAssistantSideBar;
    /// <summary>
    /// Replaced on every MouseEnter and MouseLeave, so only the most recent hover wait can
    /// complete.
    /// </summary>
    private CancellationTokenSource _hoverCancellationTokenSource = new();
    /// <summary>
    /// Becomes true only after the cursor stays over the badge for a full second; MouseLeave waits
    /// before clearing it only when it is true.
    /// </summary>
    private bool _hovering;
    /// <summary>
    /// Key for the per-app alignment setting and analytics; Show sets it and Hide clears it.
    /// </summary>
    private string _currentAppName = string.Empty;
    /// <summary>
    /// The text field rectangle last passed to Show, used as the anchor by AlignWidget and
    /// SnapPosition.
    /// </summary>
    private PositionRectangle _textFieldPosition;
    /// <summary>
    /// Weakly held so a closed window can be collected; UpdateCaretPosition checks it again on
    /// every use.
    /// </summary>
    private WeakReference<Window>? _cachedWindow;
    private SendFeedback? _sendFeedbackAction;
    /// <summary>
    /// True between Show and Hide; a queued alignment makes the badge visible only while it is set.
    /// </summary>
    private volatile bool _showRequested;

    #region Observable Properties

    [ObservableProperty] private bool _isDragging;
    [ObservableProperty] private bool _isWidgetAssistantPopupOpen;
    /// <summary>
    /// Works as the visible flag: Hide returns early when it is already 0, and AlignWidget jumps
    /// instead of animating while it is below 1.
    /// </summary>
    [ObservableProperty] private double _widgetOpacity ;
    [ObservableProperty] private string _spinnerImage = AssetsHelper.SpinnerDone;
    /// <summary>
    /// Holds "-1" when there is no count and "overflow" above 99; see UpdateErrorCount.
    /// </summary>
    [ObservableProperty] private string _errorCountString = "-1";

    [ObservableProperty] private bool _isSuggestionPresent;

    [ObservableProperty] private bool _useErrorBackgroundColor;
    
    /// <summary>
    /// Changing this raises change events for the four derived toolbox and brand icon properties
    /// below, so bindings to them refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsToolboxEnabled))]
    [NotifyPropertyChangedFor(nameof(ToolboxTooltipText))]
    [NotifyPropertyChangedFor(nameof(IsBrandIconDisabled))]
    [NotifyPropertyChangedFor(nameof(IsBrandIconVisible))]
    private bool _isProcessing;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSettingsIconVisible))]
    private bool _isExpanded;
    
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBrandIconVisible))]
    [NotifyPropertyChangedFor(nameof(IsBrandIconDisabled))]
    [NotifyPropertyChangedFor(nameof(IsToolboxEnabled))]
    [NotifyPropertyChangedFor(nameof(ToolboxTooltipText))]
    private bool _isLanguageSupported;
    
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBrandIconVisible))]
    [NotifyPropertyChangedFor(nameof(IsBrandIconDisabled))]
    [NotifyPropertyChangedFor(nameof(IsToolboxEnabled))]
    [NotifyPropertyChangedFor(nameof(ToolboxTooltipText))]
    private bool _isTextFieldEmpty = false;

    [ObservableProperty] private bool _isMinimized;
    
    #endregion
    
    #region Properties
    
    public Func<Rectangle>? RequestPopupBoundingRectangle { get; set; }
    public string ExitHeader => LocalizationProvider.GetLocalizedString("Exit");
    public string SettingsTooltip => LocalizationProvider.GetLocalizedString("Settings");
    public string UnsupportedDraleDextip => LocalizationProvider.GetLocalizedString("UnsupportedLanguage");
    public string ToolboxTooltip => LocalizationProvider.GetLocalizedString("Toolbox");
    public string ToolboxStartWritingTooltip => LocalizationProvider.GetLocalizedString("StartWriting");
    public string BrandNameTooltip => EntryAssemblyFullName != null && EntryAssemblyFullName.Contains("DraleDex") ? "DraleDex" : "Galvavio";
    public string HoverUnderlinesText => Flags.IsGalvavio ? LocalizationProvider.GetLocalizedString("HoverUnderlines") : LocalizationProvider.GetLocalizedString("ClickUnderlines");
    public string StartWritingText => LocalizationProvider.GetLocalizedString("StartWritingToGetSuggestions");
    public string NoErrorsText => LocalizationProvider.GetLocalizedString("NoErrors");
    public System.Action? EnsureOverlayIsTopmost { get; set; }
    public event System.Action? TopmostRefreshed;
    public string SettingsIcon => AssetsHelper.WidgetSettingsIcon;
    public string BrandIcon => AssetsHelper.WidgetBrandIcon;
    public string TickIcon => AssetsHelper.TickIcon;
    public string ToolboxIcon => AssetsHelper.ToolboxIcon;
    public string OverflowImage => AssetsHelper.OverflowImage;
    public string PopupBrandIcon => Flags.IsGalvavio ? AssetsHelper.QuillyIcon : AssetsHelper.WidgetBrandIcon;
    public string InfoIcon => AssetsHelper.IconFeedback;
    public string WidgetAnimation => AssetsHelper.WidgetAnimation;
    public string ErrorFreeImage => AssetsHelper.ErrorFreeImage;
    public string? WidgetBorderTooltip => Flags.IsGalvavio ? "Click or hover to expand" : null;

    public System.Action? RequestAnimatedHide { get; set; }

    /// <summary>
    /// Example: text present, language supported, not processing gives an enabled toolbox, a hidden
    /// brand icon and the Toolbox tooltip.
    /// </summary>
    public bool IsToolboxEnabled => !IsTextFieldEmpty && IsLanguageSupported && !IsProcessing;
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so an empty field shows the brand icon even while
    /// processing; otherwise the icon shows only for an unsupported language once processing stops.
    /// </summary>
    public bool IsBrandIconVisible => IsTextFieldEmpty || !IsLanguageSupported && !IsProcessing;
    public bool IsBrandIconDisabled => !IsTextFieldEmpty && !IsLanguageSupported && !IsProcessing;
    /// <summary>
    /// Checks run in order: enabled first, then empty text, and every remaining case gets the
    /// unsupported-language text.
    /// </summary>
    public string ToolboxTooltipText => IsToolboxEnabled ? ToolboxTooltip : IsTextFieldEmpty ? ToolboxStartWritingTooltip : UnsupportedDraleDextip;
    
    public Visibility IsToolboxVisible => Flags.IsGalvavio ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Always visible in one brand; in Galvavio it shows only while the badge is expanded.
    /// </summary>
    public bool IsSettingsIconVisible => !Flags.IsGalvavio || IsExpanded;

    public double ExpandedWidth => Flags.IsGalvavio ? 72 : 48;

    private Point _animatePoint;
    /// <summary>
    /// Hand-written so every assignment raises PropertyChanged, even when the point equals the
    /// current one.
    /// </summary>
    public Point AnimatePoint
    {
        get => _animatePoint;
        set
        {
            _animatePoint = value;
            OnPropertyChanged(nameof(AnimatePoint));
        }
    }

    private Point _jumpToPoint;
    /// <summary>
    /// Set instead of AnimatePoint when the badge is hidden, so it appears at its place rather than
    /// sliding there.
    /// </summary>
    public Point JumpToPoint
    {
        get => _jumpToPoint;
        set
        {
            _jumpToPoint = value;
            OnPropertyChanged(nameof(JumpToPoint));
        }
    }
    
    #endregion
    
    #region Commands
    
    [RelayCommand]
    private void SendFeedback()
    {   
        // The popup is closed before the feedback action runs.
        IsWidgetAssistantPopupOpen = false;
        _sendFeedbackAction?.Invoke();
    }
    
    [RelayCommand]
    private void CloseAssistantPopup()
    {
        if (IsWidgetAssistantPopupOpen)
        {
            IsWidgetAssistantPopupOpen = false;
        }
    }

    [RelayCommand]
    private void WidgetLeftClick()
    {
        // Clicks during a check are ignored; the click source tells the sidebar whether the brand
        // icon or the count was clicked.
        if (IsProcessing) return;
        var clickSource = IsBrandIconVisible
            ? "clicked-quilly"
            : "clicked-error-count";
        _openAssistantSideBar?.Invoke(clickSource);
    }

    [RelayCommand]
    private void SettingsRightClick()
    {
        Logger.Info("Settings right click");
    }

    [RelayCommand]
    private void SettingsLeftClick()
    {
        IsWidgetAssistantPopupOpen = false;
        _openHostAppSettings?.Invoke();
    }
    
    [RelayCommand]
    private async Task MouseEnter()
    {
        // Hover is ignored during a drag so the badge keeps its size while being moved.
        if (IsDragging) return;

        if (!IsExpanded)
        {
            IsExpanded = true;
        }
        
        try
        {
            // Cancels any pending MouseLeave wait; if the cursor leaves within the second, this
            // delay is cancelled and _hovering stays false.
            ResetHoverCancellationToken();
            await Task.Delay(TimeSpan.FromSeconds(1), _hoverCancellationTokenSource.Token);
            _hovering = true;
        }
        catch (TaskCanceledException)
        {
            
        }
        catch (Exception)
        {
            // ignore
        }
    }

    [RelayCommand]
    private async Task MouseLeave()
    {
        // Collapsing is immediate; only the _hovering flag is delayed.
        if (IsDragging) return;

        if (IsExpanded)
        {
            IsExpanded = false;
        }

        try
        {
            // Cancels a pending MouseEnter wait first, then leaves at once when the hover never
            // lasted a full second.
            ResetHoverCancellationToken();
            if (!_hovering) return;
            // A MouseEnter within this second cancels the delay, so _hovering stays true.
            await Task.Delay(TimeSpan.FromSeconds(1), _hoverCancellationTokenSource.Token);
            _hovering = false;
        }
        catch (TaskCanceledException)
        {
            
        }
        catch (Exception)
        {
            // ignore
        }
    }
    
    [RelayCommand]
    private void CloseApplication()
    {
        _closeApplicationHandler();
    }

    [RelayCommand]
    private void TriggerToolbox()
    {
        // Records the toolbox click against the app whose field the badge is attached to.
        _analytics.TrackAction("widget_interaction",
            "opened-toolbox",
            "clicked-toolbox-icon",
            "user",
            _currentAppName);
        _triggerToolbox?.Invoke();
    }

    [RelayCommand]
    private void ExpandWidget()
    {
        IsExpanded = true;
    }
    
    #endregion

    public FloatingWidgetViewModel(IAnalytics analytics,
        IAppSettings appSettings,
        OpenSettings openSettings,
        OpenHostAppSettings openHostAppSettings,
        CloseApplication closeApplicationHandler,
        TriggerToolbox triggerToolbox,
        SendFeedback sendFeedbackAction,
        OpenAssistantSidebar openAssistantSideBar)
    {
        _analytics = analytics;
        _appSettings = appSettings;
        _closeApplicationHandler = closeApplicationHandler;
        _openSettings = openSettings;
        _openHostAppSettings = openHostAppSettings;
        _triggerToolbox = triggerToolbox;
        
        // Keeps SpinnerImage matched to UseErrorBackgroundColor, so every count update that
        // changes the background also changes the spinner.
        PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(UseErrorBackgroundColor))
            {
                SpinnerImage = UseErrorBackgroundColor
                    ? AssetsHelper.SpinnerError
                    : AssetsHelper.SpinnerDone;
            }
        };
        
        _sendFeedbackAction = sendFeedbackAction;
        _openAssistantSideBar = openAssistantSideBar;
    }

    public void Show(PositionRectangle positionRectangle, string appName, bool textEmpty = false, CancellationToken cancellationToken = default)
    {
        // A default rectangle means there is no field to attach to, so the badge is hidden
        // instead.
        if (positionRectangle.Equals(default))
        {
            Hide();
            return;
        }

        _currentAppName = appName;
        _textFieldPosition = positionRectangle;
        _showRequested = true;

        if (textEmpty)
        {
            // Set on the calling thread right away, unlike the other state changes, which are
            // queued on the dispatcher.
            ErrorCountString = "-1";
        }

        // Queued so the topmost refresh runs on the UI thread after any work already queued there.
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            EnsureOverlayIsTopmost?.Invoke();
            TopmostRefreshed?.Invoke();
        });
        
        // Uses the corner stored for this app, which SnapPosition updates after a drag.
        AlignWidget(_appSettings.GetPerAppWidgetAlignment(appName), cancellationToken);
    }

    public void Hide()
    {
        _showRequested = false;
        // Already hidden, so nothing is queued and the app name is kept.
        if (WidgetOpacity <= 0)
        {
            return;
        }

        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            WidgetOpacity = 0;
            // Reset so the badge is full size the next time it appears.
            IsMinimized = false;
        });
        
        _currentAppName = string.Empty;
    }
    
    public void AnimateProgress()
    {
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            // Checked on the dispatcher so repeated calls change the value only once and raise the
            // derived notifications once.
            if (IsProcessing) return;
            IsProcessing = true;
        });
    }

    public void ResetForNewTextField(bool textEmpty)
    {
        Application.Current.Dispatcher.BeginInvoke(() =>
        { 
            ErrorCountString = "-1";
            UseErrorBackgroundColor = false;
            IsSuggestionPresent = false;
            IsTextFieldEmpty = textEmpty;
            // A field with text is checked at once, so the spinner starts; an empty field shows
            // the idle brand icon.
            IsProcessing = !textEmpty; // when text isn't empty, start processing
            IsExpanded = false;
        });
    }

    /// <summary>
    /// Example: count 150 gives "overflow" and the error background; 0 gives "0" with no error
    /// background; -3 gives "-1". With processingFinished false, IsProcessing keeps its value, so a
    /// running check keeps IsSuggestionPresent false.
    /// </summary>
    public void UpdateErrorCount(int count, bool processingFinished = true)
    {
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            if (processingFinished)
            {
                IsProcessing = false;
            }
            
            ErrorCountString = count < 0 ? "-1" : count > 99 ? "overflow" : count.ToString();
            UseErrorBackgroundColor = count > 0;
            IsSuggestionPresent = count > 0 && !IsProcessing;
        });

    }

    public PositionRectangle GetTextFieldPosition()
    {
        return _textFieldPosition;
    }

    public void SnapPosition(Point widgetTopLeft, Rect? workingArea = null)
    {
        // Finds the corner nearest to the dropped position relative to the stored field rectangle,
        // optionally limited to the given working area.
        var alignment = SnapPointHelper.GetClosestAlignment(widgetTopLeft, _textFieldPosition,
            WidgetAnchorHelper.CollapsedWidth, WidgetAnchorHelper.Height, workingArea);

        // Stored before realigning so the next Show for the same app uses this corner.
        _appSettings.SetPerAppWidgetAlignment(_currentAppName, alignment);
        AlignWidget(alignment);
    }

    /// <summary>
    /// The working area is fetched on the thread pool; the continuation clamps the position there
    /// and queues only the final move on the dispatcher. A cancelled token stops the continuation,
    /// so the badge is not moved.
    /// </summary>
    private void AlignWidget(WidgetAlignment alignment, CancellationToken cancellationToken = default)
    {
        var position = WidgetAnchorHelper.CalculateWidgetPosition(_textFieldPosition, alignment, WidgetAnchorHelper.CollapsedWidth);
        var newTopPosition = position.Y;
        var newLeftPosition = position.X;

        // Clamp widget within the working area
        Task.Run(WindowTools.GetWorkingArea, cancellationToken)
            .ContinueWith(t =>
            {
                var workingAreaRect = ScreenHelper.ScaleToScreenDpi(t.Result.ToRectangle());
                // The top edge keeps one widget height of room inside the working area, and each
                // side keeps OverlappingWindowWidth plus 5.
                const int topMarginForWidget = (int) WidgetAnchorHelper.Height;
                const double screenHorizontalMargins = WidgetAnchorHelper.CollapsedWidth + 5;
                
                var topMost = workingAreaRect.Top + topMarginForWidget;
                var bottomMost = workingAreaRect.Bottom;
                var leftMost = workingAreaRect.Left + screenHorizontalMargins;
                var rightMost = workingAreaRect.Right - screenHorizontalMargins;
                
                // Example: a computed top above topMost is raised to topMost, one below bottomMost
                // is lowered to it, and anything in between is kept.
                newTopPosition = newTopPosition > bottomMost ? bottomMost : newTopPosition < topMost ? topMost : newTopPosition;
                newLeftPosition = newLeftPosition > rightMost ? rightMost : newLeftPosition < leftMost ? leftMost : newLeftPosition;

                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    // A hidden badge is placed at once and then made visible; a visible one slides
                    // to the new point.
                    if (WidgetOpacity < 1)
                    {
                        if (!_showRequested) return;
                        JumpToPoint = new Point(newLeftPosition, newTopPosition);
                        WidgetOpacity = 1;
                    }
                    else
                    {
                        AnimatePoint = new Point(newLeftPosition, newTopPosition);
                    }
                });
                
            }, cancellationToken);
    }

    private void ResetHoverCancellationToken()
    {
        // Cancelled before disposal so an awaiting Task.Delay ends with TaskCanceledException,
        // which both hover commands catch.
        _hoverCancellationTokenSource.Cancel();
        _hoverCancellationTokenSource.Dispose();
        _hoverCancellationTokenSource = new();
    }

    public void UpdateCaretPosition(PositionRectangle caretPosition)
    {
        // A zero-size caret gives no usable bounds, so the minimized state is left unchanged.
        if (caretPosition.Width == 0 && caretPosition.Height == 0)
        {
            Logger.Trace($"Degenerate caret at ({caretPosition.X}, {caretPosition.Y}) - skipped");
            return;
        }
        
        Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            Window? floatingWindow = null;

            // The cached window is used only while it is loaded and still bound to this view
            // model; otherwise the cache is cleared and the open windows are searched.
            if (_cachedWindow != null && _cachedWindow.TryGetTarget(out var cached))
            {
                if (cached.IsLoaded && cached.DataContext == this) floatingWindow = cached;
                else _cachedWindow = null;
            }

            floatingWindow ??= Application.Current?.Windows.OfType<Window>()
                .FirstOrDefault(w => w.DataContext == this);

            if (floatingWindow == null)
            {
                Logger.Debug("UpdateCaretPosition - FloatingWidget window not found");
                return;
            }

            _cachedWindow = new WeakReference<Window>(floatingWindow);
            
            var widgetWidth = floatingWindow.ActualWidth;
            var widgetHeight = floatingWindow.ActualHeight;

            // Scaled with ScreenHelper.ScaleToScreenDpi before it is compared with the window's
            // Left and Top.
            var currentCaretPosition = ScreenHelper.ScaleToScreenDpi(caretPosition);

            var caretCaretLeft = currentCaretPosition.X;
            var caretCaretTop = currentCaretPosition.Y;
            var caretCaretRight = currentCaretPosition.X + currentCaretPosition.Width;
            var caretCaretBottom = currentCaretPosition.Y + currentCaretPosition.Height;

            var widgetLeft = floatingWindow.Left;
            var widgetTop = floatingWindow.Top;
            var widgetRight = floatingWindow.Left + widgetWidth;
            var widgetBottom = floatingWindow.Top + widgetHeight;

            // Gap between the two rectangles on each axis, or 0 where they overlap. Example: caret
            // spanning x 100 to 102 and widget spanning x 110 to 150 gives 8; with vertical
            // overlap the distance is 8, below WidgetHeight, so the badge minimizes.
            var horizontalDistance = Math.Max(0,
                Math.Max(caretCaretLeft, widgetLeft) - Math.Min(caretCaretRight, widgetRight));

            var verticalDistance = Math.Max(0,
                Math.Max(caretCaretTop, widgetTop) - Math.Min(caretCaretBottom, widgetBottom));

            var distance = Math.Sqrt(Math.Pow(horizontalDistance, 2) + Math.Pow(verticalDistance, 2));
        
            var minimize = distance < WidgetAnchorHelper.Height;
            
            // Logs only on a state change or near the threshold, which keeps routine caret moves
            // out of the log.
            if (IsMinimized != minimize || distance < WidgetAnchorHelper.Height + 10)
            {
                Logger.Debug($"Caret distance: H:{horizontalDistance:F1}px V:{verticalDistance:F1}px D:{distance:F1}px Minimize:{minimize}");
            }
            
            // Assigned only on change so bindings do not see repeated notifications for every
            // caret move.
            if (IsMinimized != minimize)
                IsMinimized = minimize;
        });
    }
    
    public void Dispose()
    {
        // Releases the current hover source.
        _hoverCancellationTokenSource?.Dispose();
    }

}
