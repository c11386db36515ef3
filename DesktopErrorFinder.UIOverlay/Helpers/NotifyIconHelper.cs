/*
 * Owns the tray icon. Init captures the current application's dispatcher, creates the TaskbarIcon
 * and assigns it the stored GUID via reflection. It then builds the context menu, loads ten
 * animation frames per color and forces the icon to be created. The state methods (Done, Blocked,
 * Fail, Paused, UpdateErrorCount) stop any animation and swap the icon on the dispatcher through
 * SetIcon, which disposes the previous icon. StartAnimationIcon runs a timer that cycles blue or
 * red frames, chosen by the last state call. Init must run first, because the other methods
 * dereference _dispatcher and _animateTimer with the null-forgiving operator.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DesktopErrorFinder.AppSettings;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.UIOverlay.Commands;
using H.NotifyIcon;
using NLog;
using System.Reflection;
using DesktopErrorFinder.LanguageResource;
using H.NotifyIcon.Core;
using Application = System.Windows.Application;
using System;

namespace DesktopErrorFinder.UIOverlay.Helpers;

public class NotifyIconHelper
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private TaskbarIcon? _taskbarIcon;
    /// <summary>
    /// Static frame lists, appended to by Init. Each tick shows a clone, so SetIcon's disposal
    /// never touches these originals.
    /// </summary>
    private static readonly List<Icon> _loadingRedList = new();
    private static readonly List<Icon> _loadingBlueList = new();

    private static DispatcherTimer? _animateTimer;
    private Dispatcher? _dispatcher;
    private readonly IAppSettings _appSettings;
    /// <summary>
    /// True only after UpdateErrorCount; it selects the red frames for the next animation.
    /// </summary>
    private bool _showRed = false;
    private MenuItem? _devConsoleItem;

    public event Action? OnSendFeedbackClicked;
    public event Action? OnSettingsClicked;
    public event Action? OnEditorClicked;
    public event Action? OnExitClicked;
    public event Action? OnOpenDevConsole;

    public NotifyIconHelper(IAppSettings appSettings)
    {
        _appSettings = appSettings;
    }

    public void Init()
    {
        _showRed = false;

        _dispatcher = Application.Current.Dispatcher;
        _taskbarIcon = new TaskbarIcon();
        // Runs before ForceCreate, so the icon is created under the GUID from settings.
        ChangeGuid();
        _taskbarIcon.NoLeftClickDelay = true;
        _taskbarIcon.Icon = new Icon(IconHelper.DefaultIcn);
        _taskbarIcon.LeftClickCommand = new CommandHandler(NotifyIcon_Click, true);

        var contextMenu = new ContextMenu();
        // Each menu command receives the event's delegate as it is at this moment, so handlers
        // subscribed after Init are not called from these items.
        contextMenu.Items.Add(new MenuItem
        {
            Header = LocalizationProvider.GetLocalizedString("EditorMenuTitle"),
            Command = new CommandHandler(OnEditorClicked, true)
        });
        contextMenu.Items.Add(new MenuItem
        {
            Header = LocalizationProvider.GetLocalizedString("Settings"),
            Command = new CommandHandler(OnSettingsClicked, true)
        });

        contextMenu.Items.Add(new MenuItem
        {
            Header = LocalizationProvider.GetLocalizedString("SendFeedback"),
            Command = new CommandHandler(OnSendFeedbackClicked, true)
        });

        contextMenu.Items.Add(new MenuItem
        {
            Header = LocalizationProvider.GetLocalizedString("Exit"),
            Command = new CommandHandler(OnExitClicked, true)
        });

        _taskbarIcon.ContextMenu = contextMenu;

        _animateTimer = new DispatcherTimer();
        _animateTimer.Tick += AnimateTimer_Tick;
        // 60 ms per frame; ten frames give a 600 ms cycle.
        _animateTimer.Interval = new TimeSpan(0, 0, 0, 0,60);

        foreach (var i in Enumerable.Range(0 ,10))
        {
            _loadingBlueList.Add(new Icon(Constants.AssemblyBaseDir + $"/Assets/TrayIcon/animation/loading-done-{i}_32.ico"));
            _loadingRedList.Add(new Icon(Constants.AssemblyBaseDir + $"/Assets/TrayIcon/animation/loading-error-{i}_32.ico"));
        }

        // Creation failures are logged and shown to the user but not rethrown, so Init still
        // returns.
        _dispatcher!.Invoke(() =>
        {
            try
            {
                _taskbarIcon.ForceCreate(true);
            }
            catch (Exception e)
            {
                Logger.Error("failed to create TrayIcon " + e.Message);
                MessageBox.Show(LocalizationProvider.GetLocalizedString("NotificationFailedMessage"), LocalizationProvider.GetLocalizedString("NotificationFailedTitle"));
            }
        });
    }

    /// <summary>
    /// The lambda reads OnOpenDevConsole at click time, so later subscribers are honoured. Each
    /// call adds another item and keeps only the newest in _devConsoleItem.
    /// </summary>
    internal void AddDevConsoleToMenu()
    {
        _devConsoleItem = new MenuItem()
        {
            Header = "WebView2 DevTools",
            Command = new CommandHandler(() => { OnOpenDevConsole?.Invoke(); }, true)
        };
        _taskbarIcon?.ContextMenu?.Items.Add(_devConsoleItem);
    }

    internal void RemoveDevConsoleFromMenu()
    {
        if( _devConsoleItem != null )
        {
            _taskbarIcon?.ContextMenu?.Items.Remove(_devConsoleItem);
        }
    }

    /// <summary>
    /// Reads the non-public TrayIcon property and its Id via reflection. Returns "" if either
    /// lookup fails, or null if Id is missing.
    /// </summary>
    public string AskForId()
    {
        var trayIconProp = _taskbarIcon.GetType().GetProperty("TrayIcon", BindingFlags.NonPublic | BindingFlags.Instance);
        if (trayIconProp == null)
            return "";

        var trayIconObj = trayIconProp.GetValue(_taskbarIcon) as TrayIcon;

        if (trayIconObj == null)
            return "";

        var idProp = trayIconObj.GetType().GetProperty("Id", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        var id = idProp?.GetValue(trayIconObj)?.ToString();

        return id;
    }

    /// <summary>
    /// Silently does nothing if the reflected TrayIcon property is absent or not a TrayIcon.
    /// </summary>
    private void ChangeGuid()
    {
        var trayIconProp = _taskbarIcon.GetType().GetProperty("TrayIcon", BindingFlags.NonPublic | BindingFlags.Instance);
        if (trayIconProp == null)
            return;

        if (trayIconProp.GetValue(_taskbarIcon) is not TrayIcon trayIconObj)
            return;

        var idProp = trayIconObj.GetType().GetProperty("Id", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        var getGuid = _appSettings.GetTrayIconGuid();

        idProp?.SetValue(trayIconObj, getGuid);
    }

    /// <summary>
    /// Frame index wraps after 9: a tick at 9 shows frame 9 and increments to 10, and the next tick
    /// resets it to 0.
    /// </summary>
    private void AnimateTimer_Tick(object sender, EventArgs e)
    {
        if (_count > 9)
            _count = 0;

        try
        {
            if (_showRed)
            {
                _dispatcher!.Invoke(() => SetIcon(_loadingRedList[_count].Clone() as Icon));
            }
            else
            {
                _dispatcher!.Invoke(() => SetIcon(_loadingBlueList[_count].Clone() as Icon));
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message);
        }

        _count++;
    }

    /// <summary>
    /// Toggles the tray window: it hides the window if visible, otherwise activates, shows and
    /// focuses it.
    /// </summary>
    private void NotifyIcon_Click()
    {
        if (App.TrayAppWindow.IsVisible)
        {
            App.TrayAppWindow.Hide();
        }
        else
        {
            App.TrayAppWindow.Activate();
            App.TrayAppWindow.Show();
            App.TrayAppWindow.Focus();
        }
    }

    public void Done()
    {
        // Resets to blue, so a later StartAnimationIcon plays the blue frames.
        _showRed = false;
        StopAnimationIcon();

        _dispatcher!.Invoke(() => SetIcon(new Icon(IconHelper.DoneIcn)));
    }

    public void Blocked()
    {
        _showRed = false;
        StopAnimationIcon();

        _dispatcher!.Invoke(() => SetIcon(new Icon(IconHelper.BlockedIcn)));
    }

    public void Fail()
    {
        _showRed = false;
        StopAnimationIcon();
        _dispatcher!.Invoke(() => SetIcon(new Icon(IconHelper.FailIcn)));
    }

    public void Paused()
    {
        _showRed = false;
        StopAnimationIcon();

        _dispatcher!.Invoke(() => SetIcon(new Icon(IconHelper.PausedIcn)));
    }

    //has to accept int from 0 to 99.
    public void UpdateErrorCount(int numberOfErrors)
    {
        // Above 99 the capped icon is used: 150 loads errorCount-100_32.ico, while 7 loads
        // errorCount-7_32.ico.
        _showRed = true;
        StopAnimationIcon();

        if (numberOfErrors > 99)
        {
            _dispatcher!.Invoke(() => SetIcon(new Icon(Constants.AssemblyBaseDir + $"/Assets/TrayIcon/errorCount-100_32.ico")));
            return;
        }

        _dispatcher!.Invoke(() => SetIcon(new Icon(Constants.AssemblyBaseDir + $"/Assets/TrayIcon/errorCount-{numberOfErrors}_32.ico")));
    }

    /// <summary>
    /// Current animation frame, reset to 0 by both StartAnimationIcon and StopAnimationIcon.
    /// </summary>
    private int _count;
    public void StartAnimationIcon()
    {
        // An already running animation is left at its current frame instead of restarting.
        if (_animateTimer!.IsEnabled)
            return;
        
        _count = 0;
        _animateTimer.Start();
    }

    public void StopAnimationIcon()
    {
        _count = 0;
        _animateTimer?.Stop();
    }

    /// <summary>
    /// Callers pass a fresh or cloned Icon, because the previously shown one is disposed here.
    /// </summary>
    private void SetIcon(Icon? icon)
    {
        var old = _taskbarIcon!.Icon;
        _taskbarIcon.Icon = icon;
        old?.Dispose();
    }

    /// <summary>
    /// Disposal of the tray icon runs on the dispatcher captured in Init.
    /// </summary>
    public void Dispose()
    {
        if (_taskbarIcon != null && _dispatcher != null)
            _dispatcher.Invoke(() => { _taskbarIcon?.Dispose(); });
    }
}
