/*
 * Shows a small caret overlay window whose position, visibility, dot placement and pill hover
 * state all follow a view model. The view model's PropertyChanged events are marshalled onto the
 * UI thread and routed to repositioning, show/hide, pill width animation or a dot-scale reset.
 * Hiding never collapses the window: it parks it fully transparent at -10000,-10000 and clears
 * _hasBeenPositioned, so the next show must position it again. Showing scales the visible dot from
 * 0 to 1, and hiding shrinks it to 0 before parking. All storyboard starts and stops share
 * _animationLock, and the window registers with the z-order manager on construction and
 * unregisters on close.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using NLog;
using System.ComponentModel;
using DraleDex.Common;
using DraleDex.ViewModels.AICursor;
using DraleDex.WindowsApi;
using DraleDex.WindowsApi.ZOrderManager;

namespace DraleDex.View.AICursor;

/// <summary>
/// A small bar cursor window that shows a vertical thin bar with an Icon as a dot
/// positioned at the caret location.
/// </summary>
public partial class AICursorWindow : Window, IManagedOverlay
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Source of caret coordinates, bar sizes, visibility, hover and dot placement; the window only
    /// reacts to its changes when it implements INotifyPropertyChanged.
    /// </summary>
    private readonly IAICursor _viewModel;
    private readonly IZOrderManager _zOrderManager;

    /// <summary>
    /// Gets the window handle for Z-Order management.
    /// </summary>
    public IntPtr WindowHandle => new WindowInteropHelper(this).Handle;

    /// <summary>
    /// Gets the overlay identifier.
    /// </summary>
    public string OverlayId => "AiCursor";

    /// <summary>
    /// Tracks whether the cursor window has been positioned at least once.
    /// </summary>
    private bool _hasBeenPositioned = false;

    /// <summary>
    /// Storyboards for expanding and collapsing the icon pill width.
    /// </summary>
    private Storyboard? _expandStoryboard;
    /// <summary>
    /// Animates the icon pill's Width back down to 22; its From is filled with the pill's current
    /// ActualWidth just before each run.
    /// </summary>
    private Storyboard? _collapseStoryboard;
    /// <summary>
    /// Grows the visible dot from scale 0 to 1; StartDotAppearStoryboard relies on child 0
    /// animating ScaleX and child 1 animating ScaleY.
    /// </summary>
    private Storyboard? _dotAppearStoryboard;

    /// <summary>
    /// Extra width added to the measured icon width.
    /// </summary>
    private const double PillWidthSlackPx = 4;

    /// <summary>Duration of the dot appear animation.</summary>
    private const int DotAppearDurationMs = 90;

    /// <summary>
    /// Shrink time in milliseconds, shorter than the 90 ms appear time, so hiding finishes before a
    /// typical appear would.
    /// </summary>
    private const int DotHideDurationMs = 50;

    /// <summary>
    /// Shrinks the visible dot to 0; its Completed handler parks the window unless the view model
    /// has become visible again.
    /// </summary>
    private Storyboard? _dotHideStoryboard;

    /// <summary>
    /// Lock object for synchronizing storyboard operations.
    /// </summary>
    private readonly object _animationLock = new();

    public AICursorWindow(IAICursor viewModel, IZOrderManager zOrderManager)
    {
        Logger.Info("AICursorWindow constructor called");
        _viewModel = viewModel;
        _zOrderManager = zOrderManager;
        DataContext = viewModel;

        // The window starts in the same parked state that HideCursorVisualsWithoutCollapsingWindow
        // restores: visible but transparent and far off-screen.
        Visibility = Visibility.Visible;
        Opacity = 0;
        Left = -10000;
        Top = -10000;

        // Storyboards and scale resets come after InitializeComponent because they touch the dot
        // elements defined in XAML.
        InitializeComponent();

        CreateAnimationStoryboards();
        CreateDotAppearStoryboard();
        CreateDotHideStoryboard();
        // All dots start at scale 0 so the first show can grow the chosen one.
        ResetAllDotAppearScales(0);

        // If the view model does not raise PropertyChanged, only SetVisibilityDirectly can show or
        // hide the cursor.
        if (viewModel is INotifyPropertyChanged npc) npc.PropertyChanged += ViewModel_PropertyChanged;
        _zOrderManager.RegisterOverlay(this);
    }

    protected override void OnClosed(EventArgs e)
    {
        // Undoes both registrations made in the constructor, so the closed window is neither
        // z-ordered nor kept alive by the view model's event.
        _zOrderManager.UnregisterOverlay(this);
        if (_viewModel is INotifyPropertyChanged npc) npc.PropertyChanged -= ViewModel_PropertyChanged;
        base.OnClosed(e);
    }

    /// <summary>
    /// Creates the animation storyboards for expand/collapse (no opacity).
    /// </summary>
    private void CreateAnimationStoryboards()
    {
        _expandStoryboard = new Storyboard();
        // From and To are placeholders; StartExpandAnimation rewrites them to 22 and the measured
        // natural width before each run, and HoldEnd keeps the final width.
        var expandWidthAnimation = new DoubleAnimation
        {
            From = 22,
            To = 22,
            Duration = new Duration(TimeSpan.FromMilliseconds(250)),
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut },
            FillBehavior = FillBehavior.HoldEnd
        };
        // After the grow, the handler re-measures the pill and widens it if the animated width
        // fell short of its content.
        expandWidthAnimation.Completed += ExpandAnimation_Completed;
        // No target is fixed here; the storyboard is pointed at the current pill and begun with it
        // each time it runs.
        Storyboard.SetTarget(expandWidthAnimation, null);
        Storyboard.SetTargetProperty(expandWidthAnimation, new PropertyPath("Width"));
        _expandStoryboard.Children.Add(expandWidthAnimation);

        _collapseStoryboard = new Storyboard();
        // No From is set here, because UpdateAnimationWidth supplies the pill's current
        // ActualWidth so a collapse started mid-expand continues from where it is.
        var collapseWidthAnimation = new DoubleAnimation
        {
            To = 22,
            Duration = new Duration(TimeSpan.FromMilliseconds(200)),
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
        };
        Storyboard.SetTarget(collapseWidthAnimation, null);
        Storyboard.SetTargetProperty(collapseWidthAnimation, new PropertyPath("Width"));
        _collapseStoryboard.Children.Add(collapseWidthAnimation);
    }

    /// <summary>
    /// Creates the storyboard that scales the visible dot's <see cref="ScaleTransform"/> from 0 to 1.
    /// </summary>
    private void CreateDotAppearStoryboard()
    {
        var duration = new Duration(TimeSpan.FromMilliseconds(DotAppearDurationMs));
        var ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };
        _dotAppearStoryboard = new Storyboard();
        var scaleX = new DoubleAnimation
        {
            From = 0,
            To = 1,
            Duration = duration,
            EasingFunction = ease,
            FillBehavior = FillBehavior.HoldEnd
        };
        // The path requires each dot's RenderTransform to be a ScaleTransform, the same assumption
        // GetAppearScaleTransform makes.
        Storyboard.SetTargetProperty(scaleX, new PropertyPath(
            "(UIElement.RenderTransform).(ScaleTransform.ScaleX)"));
        _dotAppearStoryboard.Children.Add(scaleX);

        var scaleY = new DoubleAnimation
        {
            From = 0,
            To = 1,
            Duration = duration,
            EasingFunction = ease,
            FillBehavior = FillBehavior.HoldEnd
        };
        Storyboard.SetTargetProperty(scaleY, new PropertyPath(
            "(UIElement.RenderTransform).(ScaleTransform.ScaleY)"));
        _dotAppearStoryboard.Children.Add(scaleY);
    }

    private void CreateDotHideStoryboard()
    {
        _dotHideStoryboard = new Storyboard();
        var duration = new Duration(TimeSpan.FromMilliseconds(DotHideDurationMs));
        var ease = new QuadraticEase { EasingMode = EasingMode.EaseIn };

        // No From, so the shrink starts from whatever scale the dot currently shows.
        var scaleX = new DoubleAnimation
        {
            To = 0,
            Duration = duration,
            EasingFunction = ease,
            FillBehavior = FillBehavior.Stop
        };
        Storyboard.SetTargetProperty(scaleX, new PropertyPath(
            "(UIElement.RenderTransform).(ScaleTransform.ScaleX)"));
        _dotHideStoryboard.Children.Add(scaleX);

        var scaleY = new DoubleAnimation
        {
            To = 0,
            Duration = duration,
            EasingFunction = ease,
            FillBehavior = FillBehavior.Stop
        };
        Storyboard.SetTargetProperty(scaleY, new PropertyPath(
            "(UIElement.RenderTransform).(ScaleTransform.ScaleY)"));
        _dotHideStoryboard.Children.Add(scaleY);

        _dotHideStoryboard.Completed += DotHideStoryboard_Completed;
    }

    private void DotHideStoryboard_Completed(object? sender, EventArgs e)
    {
        try
        {
            // A show request that arrived during the shrink wins; parking now would hide a cursor
            // that should be visible.
            if (_viewModel.IsVisible)
                return;

            StopDotHideAnimation();
            // Scales go to 0 so the next show starts from nothing, not from the released base
            // value.
            ResetAllDotAppearScales(0);
            HideCursorVisualsWithoutCollapsingWindow();
            Logger.Info("Cursor hidden (after dot shrink)");
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, nameof(DotHideStoryboard_Completed));
        }
    }

    private void StopDotHideAnimation()
    {
        try
        {
            // Storyboard operations share one lock so stops cannot interleave with a Begin that is
            // retargeting the same storyboard.
            lock (_animationLock)
            {
                _dotHideStoryboard?.Stop();
            }
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, nameof(StopDotHideAnimation));
        }
    }

    /// <summary>
    /// Returns null when the dot uses another transform type; callers then skip that dot.
    /// </summary>
    private static ScaleTransform? GetAppearScaleTransform(FrameworkElement element) =>
        element.RenderTransform as ScaleTransform;

    /// <summary>Sets ScaleX/ScaleY on each dot's scale transform.</summary>
    private void ResetAllDotAppearScales(double scale = 1)
    {
        // Covers default and icon dots in both the top and bottom rows. Animated values take
        // precedence over local ones, which is why callers stop the storyboards before relying on
        // these local scales.
        foreach (var element in new FrameworkElement?[]
                 {
                     DefaultDotTop, IconDotTop,
                     DefaultDotBottom, IconDotBottom
                 })
        {
            if (element == null)
                continue;
            if (GetAppearScaleTransform(element) is { } st)
            {
                st.ScaleX = scale;
                st.ScaleY = scale;
            }
        }
    }

    private void StopDotAppearAnimation()
    {
        try
        {
            lock (_animationLock)
            {
                _dotAppearStoryboard?.Stop();
            }
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, nameof(StopDotAppearAnimation));
        }
    }

    private FrameworkElement? GetVisibleDotVisual()
    {
        // Picks the first Visible dot in the order top default, top icon, bottom default, bottom
        // icon, or null if none is visible; the result is only right once visibility bindings have
        // been applied by layout.
        return new FrameworkElement?[] { DefaultDotTop, IconDotTop,
                DefaultDotBottom, IconDotBottom }
            .FirstOrDefault(element => element?.Visibility == Visibility.Visible);
    }

    /// <summary>
    /// Runs just before the window becomes opaque: the dot about to appear is set to 0 so no frame
    /// shows it full size, and the others to 1 so a dot later shown without an appear animation is
    /// not stuck at zero.
    /// </summary>
    private void PrepareDotAppearTransformsBeforeShow()
    {
        StopDotAppearAnimation();
        UpdateLayout();
        if (Content is FrameworkElement content)
            content.UpdateLayout();

        var visual = GetVisibleDotVisual();
        if (visual == null)
        {
            ResetAllDotAppearScales(0);
            return;
        }

        foreach (var element in new FrameworkElement?[]
                 {
                     DefaultDotTop, IconDotTop,
                     DefaultDotBottom, IconDotBottom
                 })
        {
            if (element == null)
                continue;
            if (GetAppearScaleTransform(element) is not { } scale)
                continue;
            if (ReferenceEquals(element, visual))
            {
                scale.ScaleX = 0;
                scale.ScaleY = 0;
            }
            else
            {
                scale.ScaleX = 1;
                scale.ScaleY = 1;
            }
        }
    }

    private void StartDotAppearStoryboard()
    {
        try
        {
            // With no visible dot there is nothing to animate, and the window simply becomes
            // opaque with its scales as prepared.
            var visual = GetVisibleDotVisual();
            if (visual == null)
                return;

            lock (_animationLock)
            {
                if (_dotAppearStoryboard == null || _dotAppearStoryboard.Children.Count < 2)
                    return;

                if (GetAppearScaleTransform(visual) is not { } scale)
                    return;
                // The base value is set to 0 too, so the dot stays at zero rather than at an older
                // scale if the storyboard fails to start.
                scale.ScaleX = 0;
                scale.ScaleY = 0;

                if (_dotAppearStoryboard.Children[0] is DoubleAnimation sxa)
                    Storyboard.SetTarget(sxa, visual);
                if (_dotAppearStoryboard.Children[1] is DoubleAnimation sya)
                    Storyboard.SetTarget(sya, visual);
                // Begin with the dot as container lets the storyboard be stopped later through the
                // plain Stop calls used here.
                _dotAppearStoryboard.Begin(visual);
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, @"StartDotAppearStoryboard failed");
            // On failure all dots stay at zero, so the cursor shows no dot rather than a
            // half-scaled one.
            ResetAllDotAppearScales(0);
        }
    }

    /// <summary>
    /// Shrink the active dot ("sticking-out" part) to zero, then collapse the window.
    /// </summary>
    private void BeginDotHideShrinkThenCollapse()
    {
        try
        {
            // Both animations stop first so a running grow cannot keep a HoldEnd scale on the dot
            // being shrunk.
            StopDotHideAnimation();
            StopDotAppearAnimation();

            // An already parked or hidden window has nothing visible to shrink, so it is parked
            // immediately.
            if (Visibility != Visibility.Visible || Opacity <= 0)
            {
                FinishHideCollapseNow();
                return;
            }

            if (Content is FrameworkElement content)
                content.UpdateLayout();

            var visual = GetVisibleDotVisual();
            if (visual == null)
            {
                FinishHideCollapseNow();
                return;
            }

            lock (_animationLock)
            {
                if (_dotHideStoryboard == null || _dotHideStoryboard.Children.Count < 2)
                {
                    FinishHideCollapseNow();
                    return;
                }

                if (_dotHideStoryboard.Children[0] is DoubleAnimation sxa)
                    Storyboard.SetTarget(sxa, visual);
                if (_dotHideStoryboard.Children[1] is DoubleAnimation sya)
                    Storyboard.SetTarget(sya, visual);
                // Hiding completes asynchronously in DotHideStoryboard_Completed, about 50 ms
                // later.
                _dotHideStoryboard.Begin(visual);
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, @"BeginDotHideShrinkThenCollapse failed");
            FinishHideCollapseNow();
        }
    }

    /// <summary>
    /// Synchronous fallback for every case where the shrink cannot run; it reaches the same end
    /// state as the storyboard's Completed path.
    /// </summary>
    private void FinishHideCollapseNow()
    {
        StopDotHideAnimation();
        StopDotAppearAnimation();
        ResetAllDotAppearScales(0);
        HideCursorVisualsWithoutCollapsingWindow();
    }

    private void HideCursorVisualsWithoutCollapsingWindow()
    {
        // The window stays Visible and only turns transparent and moves off-screen; clearing
        // _hasBeenPositioned forces UpdateVisibility to position it before the next show.
        Visibility = Visibility.Visible;
        Opacity = 0;
        Left = -10000;
        Top = -10000;
        _hasBeenPositioned = false;
    }

    /// <summary>
    /// After the expand animation, ensures the pill's Width is at least its measured natural
    /// width to prevent clipping.
    /// </summary>
    private void ExpandAnimation_Completed(object? sender, EventArgs e)
    {
        // If the hover ended during the grow, the collapse already owns the width and is left
        // alone.
        if (!_viewModel.IsPillHoverExpanded) return;

        var pill = _viewModel.ShowDotAtTop ? IconDotTop : IconDotBottom;
        if (pill == null) return;

        pill.UpdateLayout();
        var naturalWidth = GetPillWidthFromTemplateContent(pill);

        // The 0.5 tolerance ignores rounding gaps: a width of 40 against a natural width of 40.3
        // is kept, while 38 against 40 is raised to 40.
        if (pill.Width < naturalWidth - 0.5)
        {
            pill.Width = naturalWidth;
        }
    }

    /// <summary>
    /// Natural pill width: measures the first visual child inside the pill's
    /// <see cref="ContentControl"/> presenter with unlimited space and adds padding,
    /// border and slack. Falls back to the minimum width when the content is not available.
    /// </summary>
    private static double GetPillWidthFromTemplateContent(NoClipBorder pill)
    {
        // Expects the pill's first visual child to be a ContentControl whose template holds a
        // ContentPresenter with a FrameworkElement child; any other shape returns the 22 minimum.
        if (VisualTreeHelper.GetChildrenCount(pill) < 1)
            return 22;

        if (VisualTreeHelper.GetChild(pill, 0) is not ContentControl contentControl)
            return 22;

        contentControl.ApplyTemplate();
        var presenter = FindVisualChild<ContentPresenter>(contentControl);
        if (presenter == null || VisualTreeHelper.GetChildrenCount(presenter) < 1)
            return 22;

        if (VisualTreeHelper.GetChild(presenter, 0) is not FrameworkElement content)
            return 22;

        // Measuring with infinite space gives the content's unconstrained desired width. Example:
        // 37.2 rounds up to 38, plus padding 6+6, border 1+1 and 4 slack gives 58; content
        // measuring near 0 still yields 22.
        content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var measured = Math.Ceiling(content.DesiredSize.Width);

        double hPad = pill.Padding.Left + pill.Padding.Right;
        double bw = pill.BorderThickness.Left + pill.BorderThickness.Right;
        return Math.Max(22, measured + hPad + bw + PillWidthSlackPx);
    }

    private static T? FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
    {
        // Depth-first search that returns the first match, checking each child before its
        // descendants, or null when none exists.
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T typed) return typed;
            var found = FindVisualChild<T>(child);
            if (found != null) return found;
        }
        return null;
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // The native handle exists only from this point, so the WindowTools calls that need it are
        // made here rather than in the constructor.
        var hwnd = new WindowInteropHelper(this).Handle;
        WindowTools.HideWindowFromAltTab(hwnd);
        WindowTools.PreventWindowActivation(hwnd);
        _zOrderManager.RefreshZOrder();
        Logger.Trace("AICursorWindow OnSourceInitialized completed");
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Invoke runs the handler synchronously on the UI thread, so a change raised on another
        // thread waits until the window has reacted.
        Dispatcher.Invoke(() =>
        {
            switch (e.PropertyName)
            {
                case nameof(_viewModel.ScreenX):
                case nameof(_viewModel.ScreenY):
                case nameof(_viewModel.BarHeight):
                    UpdatePosition();
                    break;
                // Visibility changes start the deferred show sequence or the shrink-then-park
                // sequence.
                case nameof(_viewModel.IsVisible):
                    UpdateVisibility();
                    break;
                case nameof(_viewModel.IsPillHoverExpanded):
                    UpdateAnimationWidth();
                    break;
                case nameof(_viewModel.ShowDotAtTop):
                case nameof(_viewModel.DotStyle):
                    StopDotAppearAnimation();
                    StopDotHideAnimation();
                    // A dot switch while shown gets no appear animation, so all scales go to 1 for
                    // the newly chosen dot to appear at full size; while parked they go to 0,
                    // ready for the next show.
                    if (Visibility == Visibility.Visible && Opacity > 0)
                        ResetAllDotAppearScales(1);
                    else
                        ResetAllDotAppearScales(0);
                    break;
            }
        });
    }

    /// <summary>
    /// Expands or collapses the icon pill width when the hover state changes.
    /// </summary>
    private void UpdateAnimationWidth()
    {
        try
        {
            var pill = _viewModel.ShowDotAtTop ? IconDotTop : IconDotBottom;
            if (pill == null) return;

            // Expanding is deferred to Render priority so layout has caught up before the natural
            // width is measured.
            if (_viewModel.IsPillHoverExpanded)
            {
                lock (_animationLock)
                {
                    _collapseStoryboard?.Stop(pill);
                }
                Dispatcher.BeginInvoke(new Action(StartExpandAnimation),
                    System.Windows.Threading.DispatcherPriority.Render);
            }
            else
            {
                lock (_animationLock)
                {
                    _expandStoryboard?.Stop(pill);

                    if (_collapseStoryboard?.Children.Count > 0)
                    {
                        if (_collapseStoryboard.Children[0] is DoubleAnimation widthAnimation)
                        {
                            // Collapse starts from the width actually on screen, so reversing
                            // mid-expand continues smoothly instead of jumping.
                            widthAnimation.From = pill.ActualWidth;
                            widthAnimation.To = 22;
                            Storyboard.SetTarget(_collapseStoryboard, pill);
                            // SnapshotAndReplace takes over from any Width animation already
                            // running on the pill at its current value.
                            _collapseStoryboard.Begin(pill, HandoffBehavior.SnapshotAndReplace);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Warn("Failed to update animation width: " + ex.Message);
        }
    }

    private void StartExpandAnimation()
    {
        // The deferred call re-checks hover, since it may have ended while the call waited in the
        // queue.
        if (!_viewModel.IsPillHoverExpanded) return;

        var pill = _viewModel.ShowDotAtTop ? IconDotTop : IconDotBottom;
        if (pill == null) return;

        lock (_animationLock)
        {
            if (_expandStoryboard?.Children.Count == 0) return;

            pill.UpdateLayout();

            var naturalWidth = GetPillWidthFromTemplateContent(pill);

            if (_expandStoryboard?.Children[0] is DoubleAnimation widthAnimation)
            {
                widthAnimation.From = 22;
                // Example: content measuring to a natural width of 58 makes the pill grow from 22
                // to 58 over 250 ms.
                widthAnimation.To = naturalWidth;
            }

            Storyboard.SetTarget(_expandStoryboard, pill);
            _expandStoryboard?.Begin(pill, HandoffBehavior.SnapshotAndReplace);
        }
    }

    /// <summary>
    /// Updates the window position based on ViewModel coordinates.
    /// </summary>
    private void UpdatePosition()
    {
        double mathBlur = _viewModel.DotRowHeight;
        double capsuleH = _viewModel.BarHeight;
        double settlingWidth = _viewModel.BarWidth;

        // Converts screen pixels to device-independent units using the horizontal DPI for both
        // axes. Example: 144 ppi gives 1.5, so a caret at 1500,600 becomes 1000,400.
        double ppi = ScreenHelper.OverlayPixelsPerInchX / 96.0;
        double adjustedX = _viewModel.ScreenX / ppi;
        double adjustedY = _viewModel.ScreenY / ppi;

        // Continuing the example with BarWidth 3: 79.5 + 1.5 = 81, so Left = 1000 - 81 = 919.
        double controlPrismCenterX = 79.5 + settlingWidth / 2.0;
        // With DotRowHeight 20 and BarHeight 18 this is 21 + 20 + 9 = 50, so Top = 400 - 50 + 11 =
        // 361.
        double patchTopInWindow    = 21
                                    + mathBlur
                                    + capsuleH / 2.0;

        double win32WindowLeft = adjustedX - controlPrismCenterX;
        double win32WindowTop  = adjustedY - patchTopInWindow + 11;

        Logger.Debug($"UpdatePosition - CaretPos: ({adjustedY:F1}) " +
                     $"BarInWindow: ({patchTopInWindow:F1}) " +
                     $"WindowTop: {win32WindowTop:F1} => BarVisualY: {win32WindowTop + patchTopInWindow:F1} " +
                     $"Diff: {win32WindowTop + patchTopInWindow - adjustedY:F1}px " +
                     $"DPI: {ppi:F3} Offset: {11.0}");

        Left = win32WindowLeft;
        Top = win32WindowTop;
        // Marks the window as placed, which UpdateVisibility requires before it will make the
        // window opaque.
        _hasBeenPositioned = true;
    }

    /// <summary>
    /// Updates the window visibility based on ViewModel state.
    /// </summary>
    private void UpdateVisibility()
    {
        // The first show after parking needs a ready position; without one the show is dropped,
        // and position changes alone never call UpdateVisibility.
        if (!_hasBeenPositioned && _viewModel.IsVisible)
        {
            if (_viewModel.IsPositionReady)
            {
                UpdatePosition();
            }
            else
            {
                Logger.Info("Skipping show - not positioned yet");
                return;
            }
        }

        if (_viewModel.IsVisible)
        {
            // Stopping the shrink here, and again in each queued step, keeps a pending hide from
            // fighting the show; its Completed handler also re-checks IsVisible.
            StopDotHideAnimation();
            // Let bindings apply (icon vs default, top vs bottom row) before arming scales.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Each queued step re-checks IsVisible because a hide may have arrived while it
                // waited.
                if (!_viewModel.IsVisible)
                    return;
                StopDotHideAnimation();
                if (Content is FrameworkElement c1)
                    c1.UpdateLayout();

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!_viewModel.IsVisible)
                        return;
                    StopDotHideAnimation();
                    if (Content is FrameworkElement c2)
                        c2.UpdateLayout();

                    // The scales are armed before Opacity becomes 1, so the first visible frame
                    // already shows the dot at zero, and the grow then starts from there.
                    PrepareDotAppearTransformsBeforeShow();

                    Visibility = Visibility.Visible;
                    Opacity = 1;
                    StartDotAppearStoryboard();
                    _zOrderManager.RefreshZOrder();
                }), System.Windows.Threading.DispatcherPriority.Render);
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }
        else
        {
            // Hiding does not collapse the window; it shrinks the dot and then parks the window.
            BeginDotHideShrinkThenCollapse();
        }
    }

    /// <summary>
    /// Directly set window visibility and refresh Z-order.
    /// </summary>
    public void SetVisibilityDirectly(bool isVisible)
    {
        // Runs the same show steps as UpdateVisibility, but synchronously: no dispatcher deferral,
        // no IsPositionReady check and no re-check of the view model's IsVisible.
        if (isVisible)
        {
            if (Content is FrameworkElement content)
                content.UpdateLayout();
            PrepareDotAppearTransformsBeforeShow();
            Visibility = Visibility.Visible;
            Opacity = 1;
            StartDotAppearStoryboard();
            _zOrderManager.RefreshZOrder();
            Logger.Info("Cursor shown (direct)");
        }
        else
        {
            BeginDotHideShrinkThenCollapse();
            Logger.Info("Cursor hide requested (direct)");
        }
    }
}
