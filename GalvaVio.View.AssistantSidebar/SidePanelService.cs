/*
 * Docks an assistant panel window against the right edge of a supported application's window,
 * narrowing or moving that window to make room, and undoes the change when the panel closes.
 * Automation focus events and user toggles decide when to open or close. Open captures the target,
 * computes new bounds, docks it, shows the panel, and starts a follower that keeps the panel
 * aligned. Every close goes through CloseAndRestore, the panel's Closing handler, RestoreForClose
 * and ClearState. The public entry points re-enter on the WPF dispatcher, so the shared fields are
 * only touched on that thread.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using DraleDex.AppSettings;
using DraleDex.Analytics;
using static DraleDex.Common.Constants;
using DraleDex.Common.Extensions;
using DraleDex.Common.Models;
using DraleDex.Controller;
using DraleDex.UIAccess;
using DraleDex.UIAccess.Common.Model;
using DraleDex.ViewModels.AssistantSidebar;
using DraleDex.ViewModels.AuthWall;
using NLog;

namespace GalvaVio.View.AssistantSidebar;

public sealed class SidePanelService : ISidePanelService
{
    private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Panel width in device-independent units, scaled by the DPI factor to get physical pixels; at
    /// scale 1.5 it reserves 684 px.
    /// </summary>
    private const double PanelWidthDip = 456.0;
    /// <summary>
    /// Narrowest physical width the docked app may keep. Open refuses to dock when the work area
    /// minus the panel is below this value, which is why the shift case in ComputeDockedAppBounds
    /// always gets exactly this width.
    /// </summary>
    private const int MinAppWidthPx = 320;
    /// <summary>
    /// WM_SYSCOMMAND and SC_MOVE, compared in BlockMoveHook to stop the panel from being dragged.
    /// </summary>
    private const int WmSysCommand = 0x0112;
    private const int ScMove = 0xF010;
    /// <summary>
    /// SW_HIDE for ShowWindow, and the DWM attribute index that force-disables window transitions.
    /// </summary>
    private const int SwHide = 0;
    private const int DwmWaTransitionsForcedDisabled = 3;

    private readonly IAutomation _automation;
    private readonly IAppSettings _appSettings;
    private readonly IAnalytics _analytics;
    private readonly Func<AssistantSidebar> _windowFactory;
    private readonly IController _controller;
    private readonly IAuthWallService _authWallService;
    /// <summary>
    /// Watches the attached window and calls OnTargetMoved or OnTargetClosed. It is started in
    /// Open, stopped on every close path, and disposed only by Shutdown.
    /// </summary>
    private readonly WindowFollower _follower = new();

    /// <summary>
    /// A non-null panel is what IsOpen means, and ClearState resets it to null.
    /// </summary>
    private AssistantSidebar? _panel;
    private HwndSource? _panelSource;
    private HwndSourceHook? _panelHook;
    /// <summary>
    /// The fields from here to _originalWidthPx describe the current attachment. Open sets them and
    /// ClearState resets them.
    /// </summary>
    private WindowSnapshot _snapshot;
    private nint _attachedHwnd;
    /// <summary>
    /// Last valid supported window seen by focus handling. ClearState leaves it alone, so Toggle
    /// can still find a target after the panel closes or our own window takes focus.
    /// </summary>
    private nint _lastSupportedHwnd;
    private string? _attachedAppName;
    /// <summary>
    /// DPI scale cached at open. OnTargetMoved uses it to turn the target's pixel bounds into panel
    /// DIPs.
    /// </summary>
    private double _dpi = 1.0;
    /// <summary>
    /// True when the target was maximized or its bounds were unreadable. In that case
    /// RestoreForClose applies the full snapshot instead of only the width.
    /// </summary>
    private bool _wasMaximized;
    private bool _dockedResized;
    private int _originalWidthPx;
    private bool _initialized;
    /// <summary>
    /// Reentrancy guard for OnPanelClosing. CloseAndRestore also returns early while it is set.
    /// </summary>
    private bool _isClosing;
    /// <summary>
    /// These three flags carry CloseAndRestore's arguments into OnPanelClosing, because
    /// Window.Close raises Closing without them. A user-initiated close leaves all three false.
    /// </summary>
    private bool _closingFromService;
    private bool _disableAutoShowOnClose;
    private bool _skipRestoreOnClose;

    public SidePanelService(
        IAutomation automation,
        IAppSettings appSettings,
        Func<AssistantSidebar> windowFactory,
        IController controller,
        IAnalytics analytics,
        IAuthWallService authWallService)
    {
        _automation = automation;
        _appSettings = appSettings;
        _analytics = analytics;
        _windowFactory = windowFactory;
        _controller = controller;
        _authWallService = authWallService;
    }

    public Window? DockedPanel => _panel;

    private bool IsOpen => _panel != null;

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(nint hWnd, int nCmdShow);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint GetWindowThreadProcessId(nint hWnd, out uint lpdwProcessId);

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint hwnd, int dwAttribute, ref int pvAttribute, int cbAttribute);

    /// <summary>
    /// Idempotent. When called off the UI thread it blocks on a synchronous dispatcher call, so the
    /// subscription exists before the call returns.
    /// </summary>
    public void Initialize()
    {
        if (!Application.Current.Dispatcher.CheckAccess())
        {
            Application.Current.Dispatcher.Invoke(Initialize, DispatcherPriority.Send);
            return;
        }

        if (_initialized)
        {
            return;
        }

        _automation.FocusChanged += OnFocusChanged;
        _initialized = true;
    }

    /// <summary>
    /// Unsubscribes before closing so that no focus event can reopen the panel during teardown. The
    /// target is not restored, so the docked app keeps its current size.
    /// </summary>
    public void Shutdown()
    {
        if (!Application.Current.Dispatcher.CheckAccess())
        {
            Application.Current.Dispatcher.Invoke(Shutdown, DispatcherPriority.Send);
            return;
        }

        if (!_initialized)
        {
            return;
        }

        _automation.FocusChanged -= OnFocusChanged;
        CloseAndRestore(disableAutoShow: false, restoreTarget: false);
        _follower.Dispose();
        _lastSupportedHwnd = nint.Zero;
        _initialized = false;
    }

    /// <summary>
    /// Handles three cases. If the panel is open and a tab is given, it switches tab. If the panel
    /// is closed, it opens for the resolved target. If the panel is open with no tab, it either
    /// moves to another supported window or closes.
    /// </summary>
    public void Toggle(string? actionSource = null, DraleDex.Common.Models.AssistantSidebarTab? targetTab = null)
    {
        if (!Application.Current.Dispatcher.CheckAccess())
        {
            Application.Current.Dispatcher.Invoke(() => Toggle(actionSource, targetTab), DispatcherPriority.Send);
            return;
        }

        try
        {
            // Selects the tab instead of closing. When the DataContext is not the expected view
            // model, it falls through to the close logic.
            if (IsOpen && targetTab.HasValue)
            {
                if (_panel?.DataContext is AssistantSidebarViewModel vm)
                {
                    vm.SelectTab(targetTab.Value, actionSource);
                    _panel.Activate();
                    return;
                }
            }

            if (!IsOpen)
            {
                // The target may be zero. GetSupportedApplicationForWindow then yields null,
                // CanShowForApplication fails, and the toggle does nothing.
                var target = ResolveOpenTarget();
                var app = GetSupportedApplicationForWindow(target);
                if (!CanShowForApplication(app))
                {
                    return;
                }

                // Turns auto-show on for this app, so later text-field focus events in it reopen
                // the panel.
                _appSettings.SetSidePanelEnabled(app!.Name, true);

                if (targetTab.HasValue)
                {
                    // Stores the tab before Open so the new panel can start on it. The tab is
                    // selected again after a successful open.
                    _appSettings.SetAssistantSidebarSelectedTab(targetTab.Value);
                }

                if (Open(target, app.Name, actionSource) && targetTab.HasValue && _panel?.DataContext is AssistantSidebarViewModel openedVm)
                {
                    openedVm.SelectTab(targetTab.Value, actionSource);
                }

                // The open is recorded whenever a source is given, whether or not Open returned
                // true.
                if (!string.IsNullOrEmpty(actionSource))
                {
                    _analytics.TrackAction("widget_interaction", "opened-assistant", actionSource, "user", app.Name);
                }
                return;
            }

            var foreground = ForegroundSupportedHwnd();
            if (foreground != nint.Zero && foreground != _attachedHwnd)
            {
                // A supported foreground window that differs from the last one focus handling
                // recorded only closes the panel. Only the recorded window gets the panel moved to
                // it.
                if (foreground != _lastSupportedHwnd)
                {
                    CloseAndRestore();
                    return;
                }

                var nextApp = GetSupportedApplicationForWindow(foreground);
                if (!CanShowForApplication(nextApp))
                {
                    CloseAndRestore();
                    return;
                }

                _appSettings.SetSidePanelEnabled(nextApp!.Name, true);
                // Closes without restoring, so the previous window keeps its docked width before
                // the panel reopens beside the new one.
                CloseAndRestore();
                Open(foreground, nextApp.Name);
                return;
            }

            // Captured first because ClearState clears _attachedAppName during the close.
            var closedApp = _attachedAppName;
            // Closing by toggle counts as an opt-out. It turns off auto-show for the app and
            // restores the target's size.
            CloseAndRestore(disableAutoShow: true, restoreTarget: true);
            _analytics.TrackAction("widget_interaction", "closed-assistant", actionSource, "user", closedApp);
            _analytics.TrackAction("assistant_interaction", "closed-assistant", "clicked-widget", "user", closedApp);
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to toggle side panel");
            // Any failure tears the panel down rather than leaving a half-docked window.
            CloseAndRestore();
        }
    }

    private void OnFocusChanged(
        string application,
        bool checkingEnabled,
        PositionRectangle? windowPosition,
        string fullText,
        string[] texts,
        string textId)
    {
        // Reads the foreground window immediately, before the asynchronous hop, so the decision
        // uses the window that was in front when the event arrived. A text field counts as focused
        // only when checking is enabled and a position is present.
        var foreground = TargetWindowDocker.GetForegroundWindow();
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, () =>
            HandleFocusChanged(application, checkingEnabled && windowPosition != null, foreground));
    }

    /// <summary>
    /// Decides in order: auth wall, unsupported app, app with checking off, non-text focus,
    /// mismatched foreground, already attached, and finally opens or closes based on the per-app
    /// auto-show setting.
    /// </summary>
    private void HandleFocusChanged(string application, bool isTextFieldFocus, nint foreground)
    {
        try
        {
            if (_authWallService.ShouldShowAuthWall())
            {
                if (IsOpen)
                {
                    CloseAndRestore(restoreTarget: true);
                }
                return;
            }

            var automationApp = GetSupportedApplication(application);
            if (automationApp == null)
            {
                // Focus in one of this process's own windows, such as the panel itself, does not
                // close the panel.
                if (IsOpen && !IsCurrentProcessWindow(foreground))
                {
                    var closedApp = _attachedAppName;
                    CloseAndRestore(restoreTarget: false);
                    _analytics.TrackAction("assistant_interaction", "closed-assistant", "opened-unsupported-app", "user", closedApp);
                }
                return;
            }

            if (!CanShowForApplication(automationApp))
            {
                if (IsOpen && !IsCurrentProcessWindow(foreground))
                {
                    CloseAndRestore();
                }
                return;
            }

            if (!isTextFieldFocus)
            {
                // A non-text focus in the same app keeps the panel. Only a different app closes
                // it.
                if (IsOpen && !IsAttachedApplication(automationApp))
                {
                    CloseAndRestore();
                }
                return;
            }

            // Automation can report the focused application separately from foreground process timing.
            // Require both to point at the same supported panel before opening docked mode.
            var foregroundApp = GetSupportedApplicationForWindow(foreground);
            if (foregroundApp == null ||
                !string.Equals(foregroundApp.Name, automationApp.Name, StringComparison.Ordinal))
            {
                return;
            }

            if (TargetWindowDocker.IsValidWindow(foreground))
            {
                _lastSupportedHwnd = foreground;
            }

            // Same window already docked: nothing to do.
            if (foreground == _attachedHwnd)
            {
                return;
            }

            // With the panel open, Close raises Closing synchronously, and OnPanelClosing runs
            // ClearState. This means IsOpen is false again by the time Open runs.
            if (_appSettings.GetSidePanelEnabled(automationApp.Name))
            {
                // Keep an explicit supported target available when the user briefly focuses our own
                // panel window. Closing first avoids snapshotting our tiny panel as the new app.
                CloseAndRestore();
                Open(foreground, automationApp.Name);
            }
            else
            {
                CloseAndRestore();
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to handle side panel focus change");
        }
    }

    /// <summary>
    /// Returns true only once the target is docked and the panel is shown. Every failure after the
    /// target is resized restores the snapshot and clears state.
    /// </summary>
    private bool Open(nint target, string appName, string? actionSource = null)
    {
        if (IsOpen)
        {
            return false;
        }

        if (!TargetWindowDocker.IsValidWindow(target))
        {
            return false;
        }

        // The snapshot is taken before anything changes, so FullRestore can put the window back
        // exactly.
        var snapshot = TargetWindowDocker.Capture(target);
        if (!snapshot.IsValid)
        {
            return false;
        }

        var hasBounds = TargetWindowDocker.TryGetBounds(target, out var sourceX, out var sourceY, out var sourceWidth, out var sourceHeight);
        // Unreadable bounds are treated like a maximized window: the app gets the whole work area
        // left of the panel.
        var maximized = TargetWindowDocker.IsMaximized(target);

        // WPF work area is in DIPs; WindowTools converts it into native pixels for our move/resize calls.
        var workRect = DraleDex.WindowsApi.WindowTools.GetWorkingArea(target);
        var workLeft = (int)System.Math.Round(workRect.X);
        var workTop = (int)System.Math.Round(workRect.Y);
        var workWidth = (int)System.Math.Round(workRect.Width);
        var workHeight = (int)System.Math.Round(workRect.Height);

        var dpi = DraleDex.WindowsApi.WindowTools.GetDpiScale();
        // Falls back to scale 1 if the reported scale is zero or negative.
        if (dpi <= 0)
        {
            dpi = 1.0;
        }

        var panelPx = (int)System.Math.Round(PanelWidthDip * dpi);

        // For example, a 1000 px work area with a 684 px panel leaves 316 px, which is below 320,
        // so the panel does not open.
        if (workWidth - panelPx < MinAppWidthPx)
        {
            Logger.Warn("Skipping side panel open because monitor work area is too narrow");
            return false;
        }

        var dockedBounds = ComputeDockedAppBounds(
            workLeft,
            workTop,
            workWidth,
            workHeight,
            panelPx,
            maximized || !hasBounds,
            sourceX,
            sourceY,
            sourceWidth,
            sourceHeight);

        // State is stored before DockToRect so the failure paths can restore the target from
        // _attachedHwnd and _snapshot.
        _attachedHwnd = target;
        _snapshot = snapshot;
        _attachedAppName = appName;
        _dpi = dpi;
        _wasMaximized = maximized || !hasBounds;
        _originalWidthPx = hasBounds ? sourceWidth : 0;
        // Marks a width-only change. This is false when the window already fit, and also for a
        // maximized window, which restores via the snapshot instead.
        _dockedResized = hasBounds && !maximized && dockedBounds.Width != sourceWidth;

        try
        {
            if (!TargetWindowDocker.DockToRect(
                    target,
                    dockedBounds.X,
                    dockedBounds.Y,
                    dockedBounds.Width,
                    dockedBounds.Height))
            {
                FullRestore();
                ClearState();
                return false;
            }

            // Each open builds a new window from the factory. The previous one was closed and
            // dropped by ClearState.
            _panel = _windowFactory();
            if (_panel.DataContext is AssistantSidebarViewModel sidebarViewModel)
            {
                foreach (var tab in sidebarViewModel.Tabs)
                {
                    tab.CurrentActiveApplication = appName;
                }
            }

            _panel.ShowActivated = true;
            _panel.Topmost = true;
            _panel.WindowStartupLocation = WindowStartupLocation.Manual;
            // Places the panel flush to the right of the docked app, converting pixels to DIPs.
            // For example, X 0 and width 1236 at scale 1.5 give a Left of 824.
            _panel.Left = (dockedBounds.X + dockedBounds.Width) / dpi;
            _panel.Top = dockedBounds.Y / dpi;
            _panel.Width = PanelWidthDip;
            _panel.Height = dockedBounds.Height / dpi;
            // Both user and service closes pass through OnPanelClosing, which does the cleanup.
            _panel.Closing += OnPanelClosing;
            _panel.Show();
            _controller.SetSidebarOpen(true);
            // The hook and the DWM attribute need a native handle, which exists only after Show.
            InstallPanelHooks();
            DisableWindowTransitions();

            // A follower failure is only logged. The panel stays open but will not track moves or
            // closing of the target.
            if (!_follower.Start(target, OnTargetMoved, OnTargetClosed))
            {
                Logger.Warn("Failed to start side panel window follower");
            }

            if (_wasMaximized || _dockedResized)
            {
                // Browsers often recalculate their inner width only after a window state transition.
                NotifyHostResized();
            }

            var openAction = (_panel.DataContext as AssistantSidebarViewModel)?.SelectedTab?.Analytics.Action ?? "opened-grammar-assistant";
            if (!string.IsNullOrEmpty(actionSource))
            {
                _analytics.TrackAction("assistant_interaction", openAction, actionSource, "user", appName);
            }
            else
            {
                _analytics.TrackAction("assistant_interaction", openAction, "resumed-editor-focus", "user", appName);
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to open side panel");
            // Detaches the Closing handler before closing, so cleanup here does not also run
            // OnPanelClosing's analytics and auto-show changes.
            ClosePanelWindowOnly();
            FullRestore();
            ClearState();
            return false;
        }
    }

    /// <summary>
    /// Returns physical-pixel bounds for the app left of the panel. Take a work area at 0 with
    /// width 1920 and a 456 px panel, so reservedLeft is 1464. A maximized window gets (0, top,
    /// 1464, height). A window at 100 with width 1200 ends at 1300 and is unchanged. A window at
    /// 300 with width 1400 shrinks to 1164. A window at 1300 with width 600 would shrink to only
    /// 164, so it is shifted to 1144 with width 320. The Y position and height are kept in every
    /// non-maximized case.
    /// </summary>
    private DockedBounds ComputeDockedAppBounds(
        int workLeft,
        int workTop,
        int workWidth,
        int workHeight,
        int panelPx,
        bool useWorkAreaLeftRegion,
        int currentX,
        int currentY,
        int currentWidth,
        int currentHeight)
    {
        if (useWorkAreaLeftRegion)
        {
            return new DockedBounds(workLeft, workTop, workWidth - panelPx, workHeight);
        }

        var reservedLeft = workLeft + workWidth - panelPx;
        if (currentX + currentWidth <= reservedLeft)
        {
            return new DockedBounds(currentX, currentY, currentWidth, currentHeight);
        }

        var shrinkToFit = reservedLeft - currentX;
        if (shrinkToFit >= MinAppWidthPx)
        {
            return new DockedBounds(currentX, currentY, shrinkToFit, currentHeight);
        }

        var shiftedX = System.Math.Max(workLeft, reservedLeft - MinAppWidthPx);
        return new DockedBounds(shiftedX, currentY, reservedLeft - shiftedX, currentHeight);
    }

    private readonly record struct DockedBounds(int X, int Y, int Width, int Height);

    /// <summary>
    /// Only moves the panel and matches its height. The panel width stays fixed, and the conversion
    /// uses the DPI cached at open.
    /// </summary>
    private void OnTargetMoved()
    {
        try
        {
            if (_panel == null || _attachedHwnd == nint.Zero)
            {
                return;
            }

            if (!TargetWindowDocker.TryGetBounds(_attachedHwnd, out var x, out var y, out var width, out var height))
            {
                return;
            }

            _panel.Left = (x + width) / _dpi;
            _panel.Top = y / _dpi;
            _panel.Height = height / _dpi;
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to reposition side panel");
        }
    }

    /// <summary>
    /// Closes without restoring in both branches. The minimized flag changes only the log message.
    /// </summary>
    private void OnTargetClosed(bool minimized)
    {
        try
        {
            if (_panel == null || _attachedHwnd == nint.Zero)
            {
                return;
            }

            if (minimized)
            {
                Logger.Debug("Supported app window minimized; closing side panel without restoring the app");
                CloseAndRestore(restoreTarget: false);
                return;
            }

            Logger.Debug("Supported app window closed/hidden; closing side panel");
            CloseAndRestore(restoreTarget: false);
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to close side panel after target window closed");
        }
    }

    private void NotifyHostResized()
    {
        _controller.NotifyHostWindowResized();
    }

    /// <summary>
    /// Closing an open panel just records the arguments and calls Close, and OnPanelClosing does
    /// the work. Without a panel window but with an attached target, the steps run here directly.
    /// With neither, it does nothing.
    /// </summary>
    public void CloseAndRestore(bool disableAutoShow = false, bool restoreTarget = false)
    {
        if (!Application.Current.Dispatcher.CheckAccess())
        {
            Application.Current.Dispatcher.Invoke(() => CloseAndRestore(disableAutoShow, restoreTarget), DispatcherPriority.Send);
            return;
        }

        // Ignored while OnPanelClosing is running, so calls made during that cleanup cannot start
        // a second close.
        if (_isClosing)
        {
            return;
        }

        if (_panel != null)
        {
            _closingFromService = true;
            _disableAutoShowOnClose = disableAutoShow;
            _skipRestoreOnClose = !restoreTarget;
            _panel.Close();
            return;
        }

        if (_attachedHwnd == nint.Zero)
        {
            return;
        }

        _follower.Stop();
        if (disableAutoShow)
        {
            SetAttachedAppAutoShow(false);
        }
        if (restoreTarget)
        {
            RestoreForClose();
        }
        ClearState();
    }

    /// <summary>
    /// Runs for every close. A close not started by the service is treated as the user's choice: it
    /// is logged and auto-show is turned off. The target is restored unless the service asked to
    /// skip it, so a user close also restores the app.
    /// </summary>
    private void OnPanelClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        if (_isClosing)
        {
            return;
        }

        _isClosing = true;
        try
        {
            // Unsubscribes first, so the handler cannot run twice for this window.
            _panel?.Closing -= OnPanelClosing;

            if (!_closingFromService)
            {
                Logger.Debug("AssistantSidebar closed manually by user");
                _analytics.TrackAction("assistant_interaction", "closed-assistant", "clicked-close", "user", _attachedAppName);
            }

            if (_disableAutoShowOnClose || !_closingFromService)
            {
                SetAttachedAppAutoShow(false);
            }

            RemovePanelHooks();
            _follower.Stop();
            // Hides the panel before the target widens, so the restored app is never drawn under a
            // still-visible panel.
            HidePanelWindow();
            if (!_skipRestoreOnClose)
            {
                RestoreForClose();
            }
            // ClearState drops the reference, but the close is not cancelled, so the window still
            // closes.
            ClearState();
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed while closing side panel");
            ClearState();
        }
        finally
        {
            // Reset even after a failure, so later closes are not silently ignored.
            _isClosing = false;
        }
    }

    /// <summary>
    /// A maximized or unknown-bounds target gets the full snapshot back. A target that was only
    /// narrowed gets its original width at its current position and height, so moves made while
    /// docked are kept. A target whose width never changed is left as it is.
    /// </summary>
    private void RestoreForClose()
    {
        try
        {
            if (_attachedHwnd == nint.Zero || !_snapshot.IsValid || !TargetWindowDocker.IsValidWindow(_attachedHwnd))
            {
                return;
            }

            if (_wasMaximized)
            {
                TargetWindowDocker.Restore(_attachedHwnd, _snapshot);
                NotifyHostResized();
            }
            else if (_dockedResized && _originalWidthPx > 0 && TargetWindowDocker.TryGetBounds(
                         _attachedHwnd,
                         out var x,
                         out var y,
                         out _,
                         out var height))
            {
                TargetWindowDocker.DockToRect(_attachedHwnd, x, y, _originalWidthPx, height);
                NotifyHostResized();
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to restore target after side panel close");
        }
    }

    /// <summary>
    /// Used when opening fails. It applies the snapshot whatever the window's state was.
    /// </summary>
    private void FullRestore()
    {
        try
        {
            if (_attachedHwnd != nint.Zero && _snapshot.IsValid)
            {
                TargetWindowDocker.Restore(_attachedHwnd, _snapshot);
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to fully restore side panel target");
        }
    }

    /// <summary>
    /// Without an attached app name this does nothing, so no setting is written under a blank key.
    /// </summary>
    private void SetAttachedAppAutoShow(bool enabled)
    {
        if (!string.IsNullOrWhiteSpace(_attachedAppName))
        {
            _appSettings.SetSidePanelEnabled(_attachedAppName, enabled);
        }
    }

    /// <summary>
    /// The shared teardown for every close and every failed open. It mirrors Open by reporting the
    /// sidebar closed, removing the hook, stopping the follower, and resetting all attachment and
    /// close flags.
    /// </summary>
    private void ClearState()
    {
        _controller.SetSidebarOpen(false);
        RemovePanelHooks();
        _follower.Stop();

        _panel = null;
        _panelSource = null;
        _panelHook = null;
        _snapshot = new WindowSnapshot();
        _attachedHwnd = nint.Zero;
        _attachedAppName = null;
        _dpi = 1.0;
        _wasMaximized = false;
        _dockedResized = false;
        _originalWidthPx = 0;
        _closingFromService = false;
        _disableAutoShowOnClose = false;
        _skipRestoreOnClose = false;
    }

    /// <summary>
    /// Quietly skips installing the hook if the panel, its handle or its HwndSource is missing.
    /// </summary>
    private void InstallPanelHooks()
    {
        if (_panel == null)
        {
            return;
        }

        var handle = new WindowInteropHelper(_panel).Handle;
        if (handle == nint.Zero)
        {
            return;
        }

        _panelSource = HwndSource.FromHwnd(handle);
        if (_panelSource == null)
        {
            return;
        }

        _panelHook = BlockMoveHook;
        _panelSource.AddHook(_panelHook);
    }

    /// <summary>
    /// Clears both references even when no hook was installed, so a later install starts fresh.
    /// </summary>
    private void RemovePanelHooks()
    {
        if (_panelSource != null && _panelHook != null)
        {
            _panelSource.RemoveHook(_panelHook);
        }

        _panelSource = null;
        _panelHook = null;
    }

    /// <summary>
    /// WM_SYSCOMMAND uses the low four bits of wParam internally, so the command is masked with
    /// 0xFFF0 before it is compared. Every other message passes through with handled left
    /// unchanged.
    /// </summary>
    private nint BlockMoveHook(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg == WmSysCommand && (wParam.ToInt64() & 0xFFF0) == ScMove)
        {
            // Double protection with WindowStyle=None: block title drag while docked.
            handled = true;
            return nint.Zero;
        }

        return nint.Zero;
    }

    private void DisableWindowTransitions()
    {
        try
        {
            if (_panel == null)
            {
                return;
            }

            var handle = new WindowInteropHelper(_panel).Handle;
            if (handle == nint.Zero)
            {
                return;
            }

            var disabled = 1;
            // The returned HRESULT is ignored. If the attribute cannot be set, the window still
            // shows, only with transitions.
            _ = DwmSetWindowAttribute(handle, DwmWaTransitionsForcedDisabled, ref disabled, Marshal.SizeOf<int>());
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to disable side panel window transitions");
        }
    }

    private void HidePanelWindow()
    {
        try
        {
            if (_panel == null)
            {
                return;
            }

            // Synchronous hide avoids transient white/black rectangles during focus changes or close.
            var handle = new WindowInteropHelper(_panel).Handle;
            if (handle != nint.Zero)
            {
                _ = ShowWindow(handle, SwHide);
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to hide side panel window synchronously");
        }
    }

    /// <summary>
    /// Closes the panel without running OnPanelClosing, leaving the target restore and ClearState
    /// to the caller.
    /// </summary>
    private void ClosePanelWindowOnly()
    {
        try
        {
            if (_panel == null)
            {
                return;
            }

            _panel.Closing -= OnPanelClosing;
            RemovePanelHooks();
            HidePanelWindow();
            _panel.Close();
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to close side panel window during cleanup");
        }
    }

    /// <summary>
    /// Uses the foreground window when it is the last recorded supported window. Otherwise it falls
    /// back to that recorded window while it is still valid and supported, and returns zero when it
    /// is not.
    /// </summary>
    private nint ResolveOpenTarget()
    {
        var foreground = ForegroundSupportedHwnd();
        if (foreground != nint.Zero && foreground == _lastSupportedHwnd)
        {
            _lastSupportedHwnd = foreground;
            return foreground;
        }

        if (!IsSupportedWindow(_lastSupportedHwnd))
        {
            return nint.Zero;
        }

        return _lastSupportedHwnd;
    }

    private nint ForegroundSupportedHwnd()
    {
        // Returns zero unless the foreground window belongs to a supported application.
        var hwnd = TargetWindowDocker.GetForegroundWindow();
        if (!IsSupportedWindow(hwnd))
        {
            return nint.Zero;
        }

        return hwnd;
    }

    private bool IsSupportedWindow(nint hwnd)
    {
        return GetSupportedApplicationForWindow(hwnd) != null;
    }

    private SupportedApplication? GetSupportedApplicationForWindow(nint hwnd)
    {
        if (!TargetWindowDocker.IsValidWindow(hwnd))
        {
            return null;
        }

        // Matches on the owning process's name. An invalid window, or one whose process cannot be
        // read, yields null.
        var processName = GetWindowProcessName(hwnd);
        return GetSupportedApplication(processName);
    }

    private SupportedApplication? GetSupportedApplication(string? applicationOrProcessName)
    {
        if (string.IsNullOrWhiteSpace(applicationOrProcessName))
        {
            return null;
        }

        // An app matches when any of its processes equals the name by its string form, ignoring
        // case, or by HasProcessName. The first matching app wins, and apps with no process list
        // never match.
        return GetSupportedPanelApplications().FirstOrDefault(app => app.SupportedProcesses?.Any(process =>
            process.ToString().Equals(applicationOrProcessName, StringComparison.OrdinalIgnoreCase) ||
            process.HasProcessName(applicationOrProcessName)) == true);
    }

    private static bool CanShowForApplication(SupportedApplication? application)
    {
        // Requires checking to be enabled and a non-blank name. A null application yields false.
        return application?.CheckingEnabled == true &&
               !string.IsNullOrWhiteSpace(application.Name);
    }

    private bool IsAttachedApplication(SupportedApplication application)
    {
        return !string.IsNullOrWhiteSpace(_attachedAppName) &&
               string.Equals(_attachedAppName, application.Name, StringComparison.Ordinal);
    }

    private bool IsCurrentProcessWindow(nint hwnd)
    {
        try
        {
            if (!TargetWindowDocker.IsValidWindow(hwnd))
            {
                return false;
            }

            _ = GetWindowThreadProcessId(hwnd, out var processId);
            // Compares the window's owning process with this one. Failures count as "not ours".
            return processId == Environment.ProcessId;
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to compare target window process with current process");
            return false;
        }
    }

    private IReadOnlyList<SupportedApplication> GetSupportedPanelApplications()
    {
        // Narrows the known applications to those with a process in the automation's list. An
        // empty automation list means no filtering, so every known application stays eligible.
        var automationProcesses = _automation.SupportedProcessList;
        var detected = SupportedApplications.Where(app =>
                app.SupportedProcesses?.Any(process => automationProcesses.Contains(process)) == true)
            .ToArray();

        return automationProcesses.Count == 0 ? SupportedApplications : detected;
    }

    private string? GetWindowProcessName(nint hwnd)
    {
        try
        {
            _ = GetWindowThreadProcessId(hwnd, out var processId);
            // A process id of zero means the window has no readable owner. If the process has
            // already exited, the lookup throws and the method returns null.
            if (processId == 0)
            {
                return null;
            }

            using var process = Process.GetProcessById((int)processId);
            return process.ProcessName;
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to read process name for target window");
            return null;
        }
    }
}
