/*
 * Drives a caret-attached bar with a dot or icon pill above or below it, exposing bindable
 * position, geometry, visibility and brushes. ShowAtPosition places the bar, converting the
 * caret's physical height to a logical bar height, and, when the style has an icon, arms a
 * one-shot auto-peek: after 1 s idle the pill expands for 3 s unless hover or a highlight blocks
 * it. Hover comes from two sources, the dot's mouse commands and SetHoveredByCalculation; they are
 * combined into IsHovered, which expands at once and collapses after a short delay. Hover and
 * auto-peek expansion each log a shown event with a fresh id that a later click reuses. The
 * generated change hooks re-raise notifications for the derived properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.Common.Commands;
using DraleDex.Common.Helpers;
using DraleDex.Hooks;
using NLog;

using Application = System.Windows.Application;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Image = System.Windows.Controls.Image;
using MediaColors = System.Windows.Media.Colors;
using Point = System.Windows.Point;

namespace DraleDex.ViewModels.AICursor
{
    public partial class AICursorViewModel : ObservableObject, IAICursor
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const bool UseDefaultDotStyleForDegenerateSelection = false;

        private static readonly SolidColorBrush BlackBrush = new SolidColorBrush(MediaColors.Black);
        /// <summary>
        /// The hover brushes share one pink-red tone: alpha 255 for the debug border, 153 to fill
        /// the area while hovered and 64 to fill it otherwise.
        /// </summary>
        private static readonly SolidColorBrush _hoverAreaBorderBrush = new SolidColorBrush(Color.FromArgb(255, 240, 128, 128));
        private static readonly SolidColorBrush TransparentBrush = new SolidColorBrush(MediaColors.Transparent);
        private static readonly SolidColorBrush _hoverFillBrush = new SolidColorBrush(Color.FromArgb(153, 240, 128, 128));
        private static readonly SolidColorBrush _hoverAreaDefaultFillBrush = new SolidColorBrush(Color.FromArgb(64, 240, 128, 128));

        /// <summary>延迟仅应用于收起，展开仍即时。</summary>
        private const int HoverCollapseDelayMs = 260;

        /// <summary>
        /// Created on the first delayed collapse and reused afterwards; its Tick stops the timer,
        /// so each start yields a single collapse.
        /// </summary>
        private DispatcherTimer? _hoverCollapseTimer;

        /// <summary>输入区域光标在无划线、无灰度气泡类悬停下停留 1s 后自动展开大药丸并启动 3s。</summary>
        private const int AutoPeekIdleDelayMs = 1000;

        private const int AutoPeekExpandDurationMs = 3000;

        /// <summary>
        /// Both auto-peek timers are created together in EnsureAutoPeekTimers, so the expand timer
        /// exists whenever the idle timer does.
        /// </summary>
        private DispatcherTimer? _autoPeekIdleTimer;
        private DispatcherTimer? _autoPeekExpandTimer;
        /// <summary>
        /// Set when the idle tick fires (expanded or blocked), when hover or a highlight cancels a
        /// running idle wait, or when the style loses its icon. Only Hide clears it, so auto-peek
        /// runs at most once per show cycle.
        /// </summary>
        private bool _autoPeekConsumed;
        /// <summary>
        /// Count of redline highlights currently entered, kept at zero or above by
        /// NotifyHighlightDelta.
        /// </summary>
        private int _redlineHighlightBlockCount;

        /// <summary>条高默认（逻辑单位）。</summary>
        private const double DefaultBarHeightLogical = 20.0;

        /// <summary>输入区光标测得物理高度经 <see cref="ScreenHelper.ScaleForDpi(double)"/> 换算为逻辑单位后钳制。</summary>
        private const double MinBarHeightLogical = 8.0;

        private const double MaxBarHeightLogical = 128.0;

        /// <summary>条高为逻辑单位。</summary>
        [ObservableProperty]
        private double barHeight = DefaultBarHeightLogical;

        [ObservableProperty]
        private IDotStyle dotStyle = new DefaultDotStyle();

        private readonly TriggerToolbox _triggerToolbox;
        private readonly IAnalytics _analytics;
        /// <summary>
        /// Set by each shown event and attached to later clicks; Hide clears it, so a click before
        /// the next shown event sends no properties.
        /// </summary>
        private string? _currentDilationId;
        
        public AICursorViewModel(MouseHook mouseHook, TriggerToolbox triggerToolbox, IAnalytics analytics)
        {
            _triggerToolbox = triggerToolbox;
            _analytics = analytics;

            BarHeight = DefaultBarHeightLogical;
            BarWidth = 3.0;
            DotStyle = new DefaultDotStyle();

            // Enter and leave commands record UI hover for their own dot side; both click commands
            // go through the same HandleClick.
            DotTopMouseEnterCommand = new CommandHandler(() => SetDotUiHovered(true, true), true);
            DotTopMouseLeaveCommand = new CommandHandler(() => SetDotUiHovered(true, false), true);
            DotBottomMouseEnterCommand = new CommandHandler(() => SetDotUiHovered(false, true), true);
            DotBottomMouseLeaveCommand = new CommandHandler(() => SetDotUiHovered(false, false), true);
            DotTopMouseLeftDownCommand = new CommandHandler(() => HandleClick(true), true);
            DotBottomMouseLeftDownCommand = new CommandHandler(() => HandleClick(false), true);
        }
        
        /// <summary>
        /// Logs the click with the current dilation id (or no properties if none exists yet), then
        /// opens the toolbox by invoking the trigger with a null argument.
        /// </summary>
        private void HandleClick(bool isTop)
        {
            _analytics.TrackAction(
                "ai_cursor_interaction",
                "opened-toolbox",
                "clicked-ai-cursor",
                "user",
                "",
                GetClickTrackingProperties());
                
            _triggerToolbox?.Invoke(null);
        }
        
        /// <summary>
        /// Returns early when the flag already holds the requested value, so repeated enter or
        /// leave events do not restart the collapse timer.
        /// </summary>
        private void SetDotUiHovered(bool isTop, bool hovered)
        {
            if (isTop)
            {
                if (IsDotTopUiHovered == hovered) return;
                IsDotTopUiHovered = hovered;
            }
            else
            {
                if (IsDotBottomUiHovered == hovered) return;
                IsDotBottomUiHovered = hovered;
            }

            // Only the flag for the side that currently shows the dot counts; hover stored for the
            // hidden side is ignored.
            bool uiHover = ShowDotAtTop ? IsDotTopUiHovered : IsDotBottomUiHovered;
            SetHoveredWithDelay(HoveredByCalculation || uiHover);
        }

        /// <summary>悬停时立即显示/展开；离开时延迟再收起，避免与点状态交接时闪烁。</summary>
        private void SetHoveredWithDelay(bool shouldBeHovered)
        {
            // Entering hover cancels any pending collapse and expands at once, with no delay.
            if (shouldBeHovered)
            {
                _hoverCollapseTimer?.Stop();
                IsHovered = true;
                return;
            }

            // Already collapsed, so there is nothing to schedule.
            if (!IsHovered) return;

            var dispatcher = Application.Current?.Dispatcher;
            // Without a dispatcher no timer can run, so the collapse happens at once.
            if (dispatcher == null)
            {
                IsHovered = false;
                return;
            }

            if (_hoverCollapseTimer == null)
            {
                _hoverCollapseTimer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher)
                {
                    Interval = TimeSpan.FromMilliseconds(HoverCollapseDelayMs)
                };
                _hoverCollapseTimer.Tick += (_, _) =>
                {
                    _hoverCollapseTimer.Stop();
                    IsHovered = false;
                };
            }
            // Stop then Start restarts the full 260 ms wait. Example: leaving at 0 ms schedules
            // collapse at 260 ms; re-entering at 100 ms stops the timer and the bar stays
            // expanded.
            _hoverCollapseTimer.Stop();
            _hoverCollapseTimer.Start();
        }
        
        [ObservableProperty]
        private bool isVisible;
        
        [ObservableProperty]
        private double screenX;
        
        [ObservableProperty]
        private double screenY;
        
        [ObservableProperty]
        private double barWidth;
        
        [ObservableProperty]
        private bool isPositionReady;

        [ObservableProperty]
        private Visibility dotVisibility;
        
        [ObservableProperty]
        private bool showDotAtTop;

        [ObservableProperty]
        private bool useBrandColor;

        /// <summary>条带/点共用的品牌画刷，由调用方注入。</summary>
        [ObservableProperty]
        private Brush? brandBrush;

        [ObservableProperty]
        private bool isTextEmpty;

        /// <summary>供 Visibility 绑定的展开状态。</summary>
        [ObservableProperty]
        private bool isHovered;
        
        [ObservableProperty]
        private bool hoveredByCalculation;

        [ObservableProperty]
        private bool isDotTopUiHovered;

        [ObservableProperty]
        private bool isDotBottomUiHovered;

        [ObservableProperty]
        private bool showHoverAreaDebugBorders;

        /// <summary>非悬停时的延展形态（自动触发）；悬停时由 <see cref="IsHovered"/> 优先表现。</summary>
        [ObservableProperty]
        private bool autoPeekPillExpanded;

        /// <summary>
        /// Falls back to black when brand colour is off or no brand brush has been supplied.
        /// </summary>
        public Brush BarAndDotBrush => UseBrandColor && BrandBrush != null ? BrandBrush : BlackBrush;

        public void SetBrandBrush(Brush? brush)
        {
            // BarAndDotBrush is raised explicitly here so bindings on the combined brush refresh
            // together with BrandBrush.
            if (ReferenceEquals(BrandBrush, brush)) return;
            BrandBrush = brush;
            OnPropertyChanged(nameof(BarAndDotBrush));
        }

        public string BarColor
        {
            get => UseBrandColor ? "BrandDefault" : "#000000";
            set { }
        }

        public bool IsIconVisible => DotStyle?.IconContent != null;

        /// <summary>图标/文案切换仅依赖悬停与延展。</summary>
        public bool IsPillHoverExpanded => IsHovered || AutoPeekPillExpanded;

        /// <summary>
        /// A Width of NaN lets WPF size the dot automatically, which happens whenever the style
        /// carries text; otherwise the dot is exactly its diameter wide.
        /// </summary>
        public double DotWidth { get => string.IsNullOrEmpty(DotStyle!.TextContent) ? DotStyle!.Diameter : double.NaN; }

        /// <summary>
        /// At least 14 high, plus 8 when an icon shows. Example: diameter 18 with an icon gives 26;
        /// diameter 10 without one gives 14.
        /// </summary>
        public double DotRowHeight => Math.Max(14.0, DotDiameter) + (IsIconVisible ? 8 : 0);

        /// <summary>
        /// A new white brush is built on each read.
        /// </summary>
        public Brush DotFillBrush => new SolidColorBrush(MediaColors.White);

        public Brush DotBorderBrush => BlackBrush;

        public double DotBorderThickness => IsPillHoverExpanded ? 2 : 1.0;

        public double DotDiameter => DotStyle.Diameter;

        /// <summary>
        /// The top arc centre sits half a diameter above the bottom of the dot row; the bottom
        /// centre lies below the row and the bar. Example: row 26, diameter 18, bar 20 gives 17 for
        /// the top and 26 + 20 + 9 = 55 for the bottom.
        /// </summary>
        public double HoverArcCenterYTop => DotRowHeight - DotDiameter / 2.0;

        public double HoverArcCenterYBottom => DotRowHeight + BarHeight + DotDiameter / 2.0;

        /// <summary>
        /// At most one side is visible: ShowDotAtTop picks it, and both collapse when DotVisibility
        /// is not Visible.
        /// </summary>
        public Visibility DotTopVisibility
            => ShowDotAtTop && DotVisibility == Visibility.Visible
                ? Visibility.Visible
                : Visibility.Collapsed;

        public Visibility DotBottomVisibility
            => !ShowDotAtTop && DotVisibility == Visibility.Visible
                ? Visibility.Visible
                : Visibility.Collapsed;

        /// <summary>灰球：无 Icon 且具备点位显示。</summary>
        public Visibility DefaultDotTopVisibility => DotTopVisibility == Visibility.Visible && !IsIconVisible
            ? Visibility.Visible
            : Visibility.Collapsed;

        /// <summary>
        /// Together with its three siblings, at most one dot variant shows: ShowDotAtTop picks the
        /// side and IsIconVisible picks plain dot or icon pill.
        /// </summary>
        public Visibility IconDotTopVisibility => DotTopVisibility == Visibility.Visible && IsIconVisible
            ? Visibility.Visible
            : Visibility.Collapsed;

        public Visibility DefaultDotBottomVisibility => DotBottomVisibility == Visibility.Visible && !IsIconVisible
            ? Visibility.Visible
            : Visibility.Collapsed;

        public Visibility IconDotBottomVisibility => DotBottomVisibility == Visibility.Visible && IsIconVisible
            ? Visibility.Visible
            : Visibility.Collapsed;

        // hover half circle visibility

        public bool IsHoverHalfCircleBelowVisible => ShowDotAtTop;

        /// <summary>
        /// The bool and Visibility forms mirror each other; ShowDotAtTop alone decides which half
        /// circle shows, independent of DotVisibility.
        /// </summary>
        public bool IsHoverHalfCircleAboveVisible => !ShowDotAtTop;

        public Visibility HoverHalfCircleBelowVisibility => ShowDotAtTop ? Visibility.Visible : Visibility.Collapsed;

        public Visibility HoverHalfCircleAboveVisibility => ShowDotAtTop ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// When debug borders are off, the border is transparent and zero thick rather than
        /// removed, so the layout stays the same.
        /// </summary>
        public Brush HoverAreaDebugBorderBrush => ShowHoverAreaDebugBorders ? _hoverAreaBorderBrush : TransparentBrush;

        public double HoverAreaDebugBorderThickness => ShowHoverAreaDebugBorders ? 1.0 : 0.0;

        /// <summary>
        /// These properties all read IsHovered or AutoPeekPillExpanded, so both change hooks call
        /// this to refresh them together.
        /// </summary>
        private void NotifyPillExpansionDependents()
        {
            OnPropertyChanged(nameof(IsPillHoverExpanded));
            OnPropertyChanged(nameof(DotBorderThickness));
            OnPropertyChanged(nameof(HoverLabelText));
            OnPropertyChanged(nameof(PillContent));
            OnPropertyChanged(nameof(EffectiveDotWidth));
        }

        public ICommand DotTopMouseEnterCommand { get; }
        public ICommand DotTopMouseLeaveCommand { get; }
        public ICommand DotBottomMouseEnterCommand { get; }
        public ICommand DotBottomMouseLeaveCommand { get; }
        public ICommand DotTopMouseLeftDownCommand { get; }
        public ICommand DotBottomMouseLeftDownCommand { get; }

        /// <summary>悬停/延展时在药丸右侧显示 "Use AI"，与轮廓一致延伸。</summary>
        public string? HoverLabelText => IsIconVisible && IsPillHoverExpanded ? "Use AI" : null;

        /// <summary>药丸内容：图标，悬停/延展时其右侧为 <see cref="HoverLabelText"/>；视图据此测量展开宽度。</summary>
        public object? PillContent
        {
            get
            {
                // New controls are built on every read, so each notification gives the view a
                // fresh tree. Icon size falls back to the diameter when IconSize is null, and the
                // icon's Source is bound to the style object, so it follows IconContent changes.
                if (!IsIconVisible) return null;
                var size = DotStyle.IconSize ?? DotStyle.Diameter;
                var icon = new Image { Width = size, Height = size, Focusable = false };
                icon.SetBinding(Image.SourceProperty, new Binding(nameof(IDotStyle.IconContent)) { Source = DotStyle });
                var panel = new StackPanel { Orientation = Orientation.Horizontal };
                panel.Children.Add(icon);
                if (HoverLabelText != null)
                    panel.Children.Add(new TextBlock { Text = HoverLabelText, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) });
                return panel;
            }
        }

        /// <summary>有图标且处于悬停/延展时使用延长宽度。</summary>
        public double EffectiveDotWidth => IsIconVisible && IsPillHoverExpanded ? 104.0 : DotWidth;

        /// <summary>
        /// The hover fill and stroke follow IsHovered only, not the auto-peek expansion.
        /// </summary>
        public Brush HoverAreaFillBrush => IsHovered ? _hoverFillBrush : _hoverAreaDefaultFillBrush;

        public double HoverAreaStrokeThickness => IsHovered ? 1.0 : 0.0;
        
        /// <summary>
        /// Empty text hides the cursor instead. Left and Top are used as given; only the height is
        /// converted. Each call reschedules auto-peek: a caret move during the idle second restarts
        /// the wait, and a move during expansion closes the pill, because the peek is already
        /// consumed.
        /// </summary>
        public void ShowAtPosition(Rectangle caretRect)
        {
            if (IsTextEmpty)
            {
                Hide();
                return;
            }

            ScreenX = caretRect.Left;
            ScreenY = caretRect.Top;
            BarHeight = CaretPhysicalHeightToLogicalBarHeight(caretRect.Height);
            IsPositionReady = true;
            IsVisible = true;
            ScheduleAutoPeekIfEligible();
        }

        private static double CaretPhysicalHeightToLogicalBarHeight(int heightPhysical)
        {
            // A zero or negative measured height falls back to the default of 20.
            if (heightPhysical <= 0)
                return DefaultBarHeightLogical;
            var logical = ScreenHelper.ScaleForDpi(heightPhysical);
            // Example: a converted height of 5 becomes 8, and one of 200 becomes 128.
            return Math.Clamp(logical, MinBarHeightLogical, MaxBarHeightLogical);
        }
        
        /// <summary>
        /// Resets every hover input and clears the consumed flag, so the next ShowAtPosition can
        /// auto-peek again; the dilation id is dropped as well.
        /// </summary>
        public void Hide()
        {
            IsVisible = false;
            IsPositionReady = false;

            _hoverCollapseTimer?.Stop();
            StopAutoPeekTimers(resetConsumed: true);

            if (IsHovered)
            {
                IsHovered = false;
            }
            
            HoveredByCalculation = false;
            IsDotTopUiHovered = false;
            IsDotBottomUiHovered = false;

            _currentDilationId = null;
        }

        /// <summary>任一线性划线（含复合）进入/离开时调用：与输入区域停留、灰球 hover 无关的「文档高亮」阻断。</summary>
        public void NotifyHighlightDelta(bool entered)
        {
            // Example: two enters then three leaves give 1, 2, 1, 0, 0. Any count above zero
            // cancels a running idle wait (consuming it) and closes an expanded pill; dropping
            // back to zero does not resume it.
            _redlineHighlightBlockCount = Math.Max(0, _redlineHighlightBlockCount + (entered ? 1 : -1));
            if (_redlineHighlightBlockCount > 0)
            {
                CancelAutoPeekIdlePhaseIfRunning();
                CancelAutoPeekExpandPhase();
            }
        }

        public void SetSelectionDegenerate(bool degenerate)
        {
            // The flag only feeds the textSelected property of later shown events.
            _selectionDegenerate = degenerate;

            var custom = DraleDex.Common.Helpers.AssetsHelper.AiIcon;
            // Assigning DotStyle goes through OnDotStyleChanged, which refreshes all
            // style-dependent bindings.
            DotStyle = new IconDotStyle(custom, 18);
        }

        private void TrackShownAICursor(string actionSource, string eventType)
        {
            // Each shown event gets a new id that replaces the previous one; HandleClick reuses it
            // to link a click to that event.
            _currentDilationId = Guid.NewGuid().ToString();
            var properties = new Dictionary<string, object>
            {
                { "textSelected", !_selectionDegenerate },
                { "dilationId", _currentDilationId }
            };

            _analytics.TrackAction(
                "ai_cursor_interaction",
                "shown-ai-cursor",
                actionSource,
                eventType,
                "",
                properties);
        }

        private Dictionary<string, object>? GetClickTrackingProperties()
        {
            // No shown event since the last Hide means no id, and the click is logged without
            // properties.
            if (string.IsNullOrEmpty(_currentDilationId))
                return null;

            return new Dictionary<string, object>
            {
                { "dilationId", _currentDilationId }
            };
        }
        
        public void SetTextEmpty(bool isEmpty)
        {
            IsTextEmpty = isEmpty;
            // Clearing the flag does not show the cursor again; that waits for the next
            // ShowAtPosition.
            if (isEmpty)
                Hide();
        }

        /// <summary>由监控层传入「是否因线性/复合划线命中而悬停」。未显示时强制复位展开态，避免为 true 时 <see cref="HoveredByCalculation"/> 被锁死、条永不收回。</summary>
        public void SetHoveredByCalculation(bool hovered)
        {
            // The incoming value is dropped while the cursor is not shown, so the caller has to
            // send it again after it appears. Timers stop without resetting the consumed flag.
            if (!IsVisible || !IsPositionReady)
            {
                if (IsDotTopUiHovered || IsDotBottomUiHovered)
                {
                    IsDotTopUiHovered = false;
                    IsDotBottomUiHovered = false;
                }

                _hoverCollapseTimer?.Stop();
                StopAutoPeekTimers(resetConsumed: false);
                if (IsHovered)
                {
                    IsHovered = false;
                }

                HoveredByCalculation = false;
                return;
            }

            HoveredByCalculation = hovered;
            bool uiHover = ShowDotAtTop ? IsDotTopUiHovered : IsDotBottomUiHovered;
            // Any real hover, calculated or from the UI, cancels both auto-peek phases before the
            // hover state updates.
            if (hovered || uiHover)
                TryCancelAutoPeekDueToUserHover();
            SetHoveredWithDelay(HoveredByCalculation || uiHover);
        }

        private void EnsureAutoPeekTimers()
        {
            // Creates both timers or neither: without a dispatcher it returns without creating
            // them, and callers check for null.
            if (_autoPeekIdleTimer != null)
                return;
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                return;

            _autoPeekIdleTimer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(AutoPeekIdleDelayMs)
            };
            _autoPeekIdleTimer.Tick += (_, _) => OnAutoPeekIdleTick();

            _autoPeekExpandTimer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(AutoPeekExpandDurationMs)
            };
            _autoPeekExpandTimer.Tick += (_, _) => OnAutoPeekExpandTick();
        }

        private void ScheduleAutoPeekIfEligible()
        {
            _autoPeekIdleTimer?.Stop();
            _autoPeekExpandTimer?.Stop();
            // Any earlier peek is stopped and the pill closed before eligibility is checked.
            if (AutoPeekPillExpanded)
                AutoPeekPillExpanded = false;

            // Auto-peek needs an icon pill, an unconsumed peek, a placed and visible cursor, and
            // non-empty text.
            if (!IsIconVisible || _autoPeekConsumed || !IsVisible || !IsPositionReady || IsTextEmpty)
                return;

            EnsureAutoPeekTimers();
            if (_autoPeekIdleTimer == null)
                return;

            _autoPeekIdleTimer.Start();
        }

        private void OnAutoPeekIdleTick()
        {
            // Stopping makes the idle timer one-shot.
            _autoPeekIdleTimer?.Stop();
            if (!IsVisible || !IsPositionReady || _autoPeekConsumed)
                return;

            bool uiHover = ShowDotAtTop ? IsDotTopUiHovered : IsDotBottomUiHovered;
            // A blocked tick still consumes the peek, so the pill never expands later in the same
            // show cycle.
            if (_redlineHighlightBlockCount > 0 || IsHovered || HoveredByCalculation || uiHover)
            {
                _autoPeekConsumed = true;
                return;
            }

            _autoPeekConsumed = true;
            AutoPeekPillExpanded = true;

            _autoPeekExpandTimer?.Stop();
            // Stop then Start gives a full 3 s expansion counted from this tick.
            _autoPeekExpandTimer?.Start();
        }

        private void OnAutoPeekExpandTick()
        {
            _autoPeekExpandTimer?.Stop();
            if (AutoPeekPillExpanded)
                AutoPeekPillExpanded = false;
        }

        private void TryCancelAutoPeekDueToUserHover()
        {
            CancelAutoPeekIdlePhaseIfRunning();
            CancelAutoPeekExpandPhase();
        }

        private void CancelAutoPeekIdlePhaseIfRunning()
        {
            // The peek is consumed only if the idle wait was actually running; a cancel before
            // scheduling or after the tick leaves the flag unchanged.
            if (_autoPeekIdleTimer is { IsEnabled: true })
            {
                _autoPeekIdleTimer.Stop();
                _autoPeekConsumed = true;
            }
        }

        private void CancelAutoPeekExpandPhase()
        {
            _autoPeekExpandTimer?.Stop();
            if (AutoPeekPillExpanded)
                AutoPeekPillExpanded = false;
        }

        /// <summary>
        /// Hide passes true so a later show can peek again; the not-shown path of
        /// SetHoveredByCalculation passes false.
        /// </summary>
        private void StopAutoPeekTimers(bool resetConsumed)
        {
            _autoPeekIdleTimer?.Stop();
            _autoPeekExpandTimer?.Stop();
            if (AutoPeekPillExpanded)
                AutoPeekPillExpanded = false;
            if (resetConsumed)
                _autoPeekConsumed = false;
        }

        /// <summary>药丸形态结束后调用（如切换到非 Icon 样式）：不再启动自动展开。</summary>
        private void StopAutoPeekForNonPillStyle()
        {
            // Unlike StopAutoPeekTimers, this marks the peek consumed, so returning to an icon
            // style does not auto-peek until Hide.
            _autoPeekIdleTimer?.Stop();
            _autoPeekExpandTimer?.Stop();
            if (AutoPeekPillExpanded)
                AutoPeekPillExpanded = false;
            _autoPeekConsumed = true;
        }

        /// <summary>
        /// Starts true, so shown events report textSelected as false until SetSelectionDegenerate
        /// is called.
        /// </summary>
        private bool _selectionDegenerate = true;

        partial void OnBarHeightChanged(double value)
        {
            // Of the derived values, only the bottom arc centre reads BarHeight.
            OnPropertyChanged(nameof(HoverArcCenterYBottom));
        }

        partial void OnDotStyleChanged(IDotStyle value)
        {
            OnPropertyChanged(nameof(IsIconVisible));
            OnPropertyChanged(nameof(HoverLabelText));
            OnPropertyChanged(nameof(PillContent));
            OnPropertyChanged(nameof(DefaultDotTopVisibility));
            OnPropertyChanged(nameof(IconDotTopVisibility));
            OnPropertyChanged(nameof(DefaultDotBottomVisibility));
            OnPropertyChanged(nameof(IconDotBottomVisibility));
            OnPropertyChanged(nameof(EffectiveDotWidth));
            OnPropertyChanged(nameof(DotBorderThickness));
            OnPropertyChanged(nameof(DotDiameter));
            OnPropertyChanged(nameof(DotWidth));
            OnPropertyChanged(nameof(DotRowHeight));
            OnPropertyChanged(nameof(HoverArcCenterYTop));
            OnPropertyChanged(nameof(HoverArcCenterYBottom));
            // Losing the icon ends any peek and consumes it; this runs before IsPillHoverExpanded
            // is raised, so the pill is already closed when that binding refreshes.
            if (!IsIconVisible)
                StopAutoPeekForNonPillStyle();
            OnPropertyChanged(nameof(IsPillHoverExpanded));
        }

        partial void OnDotVisibilityChanged(Visibility value)
        {
            OnPropertyChanged(nameof(DotTopVisibility));
            OnPropertyChanged(nameof(DotBottomVisibility));
            OnPropertyChanged(nameof(DefaultDotTopVisibility));
            OnPropertyChanged(nameof(IconDotTopVisibility));
            OnPropertyChanged(nameof(DefaultDotBottomVisibility));
            OnPropertyChanged(nameof(IconDotBottomVisibility));
        }

        partial void OnShowDotAtTopChanged(bool value)
        {
            // Switching sides clears both UI hover flags and collapses at once without the delay,
            // since hover over the old side no longer applies.
            IsDotTopUiHovered = false;
            IsDotBottomUiHovered = false;
            if (IsHovered)
            {
                IsHovered = false;
                OnPropertyChanged(nameof(HoverAreaFillBrush));
            }

            OnPropertyChanged(nameof(DotTopVisibility));
            OnPropertyChanged(nameof(DotBottomVisibility));
            OnPropertyChanged(nameof(DefaultDotTopVisibility));
            OnPropertyChanged(nameof(IconDotTopVisibility));
            OnPropertyChanged(nameof(DefaultDotBottomVisibility));
            OnPropertyChanged(nameof(IconDotBottomVisibility));
            OnPropertyChanged(nameof(IsHoverHalfCircleBelowVisible));
            OnPropertyChanged(nameof(IsHoverHalfCircleAboveVisible));
            OnPropertyChanged(nameof(HoverHalfCircleBelowVisibility));
            OnPropertyChanged(nameof(HoverHalfCircleAboveVisibility));
        }

        partial void OnUseBrandColorChanged(bool value)
        {
            OnPropertyChanged(nameof(BarAndDotBrush));
        }

        partial void OnIsHoveredChanged(bool value)
        {
            // Becoming hovered cancels auto-peek and logs a user shown event with a new id;
            // collapsing logs nothing.
            if (value)
            {
                TryCancelAutoPeekDueToUserHover();
                TrackShownAICursor("hovered-ai-cursor", "user");
            }

            OnPropertyChanged(nameof(HoverAreaFillBrush));
            OnPropertyChanged(nameof(HoverAreaStrokeThickness));
            NotifyPillExpansionDependents();
        }

        partial void OnShowHoverAreaDebugBordersChanged(bool value)
        {
            OnPropertyChanged(nameof(HoverAreaDebugBorderBrush));
            OnPropertyChanged(nameof(HoverAreaDebugBorderThickness));
        }

        partial void OnAutoPeekPillExpandedChanged(bool value)
        {
            // Only the expansion is logged, as a system event; the timed collapse just refreshes
            // bindings.
            if (value)
                TrackShownAICursor("auto-dilated", "system");
            NotifyPillExpansionDependents();
        }
    }
}
