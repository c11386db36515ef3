/*
 * Shows the application's tray icon, with a left-click action and a context menu, and swaps the
 * icon image to show the current state. Init must run first: it captures the WPF dispatcher,
 * builds the icon and menu, and creates the icon on the UI thread. The state methods (Done,
 * Blocked, Fail, Paused, Loading, UpdateErrorCount) each marshal one SetIconSafe call onto that
 * dispatcher. The icon's internal Id is read and written by reflection through AskForId and
 * ChangeGuid.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using H.NotifyIcon;
using H.NotifyIcon.Core;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.Commands;
using Application = System.Windows.Application;
using DraleDex.Common.Helpers;
using DraleDex.LanguageResource;
using NLog;

namespace DraleDex.TrayIconUtility;

public class TrayIcon
{
    /// <summary>
    /// Init copies these events' current handlers into the menu commands, so subscribe before
    /// calling Init; handlers added later are not seen by the menu.
    /// </summary>
    public event Action? OnSendFeedbackClicked;
    public event Action? OnSettingsClicked;
    public event Action? OnEditorClicked;
    public event Action? OnAiChatClicked;
    public event Action? OnExitClicked;
    
    private TaskbarIcon? _taskbarIcon;
    /// <summary>
    /// Public and reassignable; a left click calls whatever delegate this holds at click time,
    /// through NotifyIcon_Click.
    /// </summary>
    public IconClickHandler ClickHandler;
    
    private readonly IAppSettings _appSettings;
    /// <summary>
    /// Set only in Init; every state method and Dispose depend on it, so they must not run before
    /// Init.
    /// </summary>
    private System.Windows.Threading.Dispatcher _dispatcher;

    public TrayIcon(IAppSettings appSettings, IconClickHandler clickHandler)
    {
        _appSettings = appSettings;
        ClickHandler = clickHandler;
    }
    
    public void Init()
    { 
        // Application.Current must already exist, so Init needs a running WPF application.
        _dispatcher = Application.Current.Dispatcher;
        
        _taskbarIcon = new TaskbarIcon();
        // Writes the stored GUID into the icon's Id before ForceCreate runs at the end of Init.
        ChangeGuid();
        
        _taskbarIcon.NoLeftClickDelay = true;
        SetIconSafe(AssetsHelper.DefaultTrayIcon, "Default");

        _taskbarIcon.LeftClickCommand = new CommandHandler(NotifyIcon_Click, true);

        var contextMenu = new System.Windows.Controls.ContextMenu();

        // The Editor entry and the AI Chat entry never both appear: Editor needs the flag off, and
        // AI Chat needs the flag on plus insider mode.
        if (!Flags.IsGalvavio)
        {
            contextMenu.Items.Add(new System.Windows.Controls.MenuItem
            {
                Header = LocalizationProvider.GetLocalizedString("EditorMenuTitle"),
                Command = new CommandHandler(OnEditorClicked, true)
            });
        }

        if (Flags.IsGalvavio && _appSettings.GetInsiderMode())
        {
            contextMenu.Items.Add(new System.Windows.Controls.MenuItem
            {
                Header = "AI Chat",
                Command = new CommandHandler(OnAiChatClicked, true)
            });
        }

        // Settings, Send Feedback and Exit are added in every configuration, in this order, after
        // any flag-dependent entry.
        contextMenu.Items.Add(new System.Windows.Controls.MenuItem
        {
            Header = LocalizationProvider.GetLocalizedString("Settings"),
            Command = new CommandHandler(OnSettingsClicked, true)
        });
        contextMenu.Items.Add(new System.Windows.Controls.MenuItem
        {
            Header = LocalizationProvider.GetLocalizedString("SendFeedback"),
            Command = new CommandHandler(OnSendFeedbackClicked, true)
        });
        contextMenu.Items.Add(new System.Windows.Controls.MenuItem
        {
            Header = LocalizationProvider.GetLocalizedString("Exit"),
            Command = new CommandHandler(OnExitClicked, true)
        });
        
        _taskbarIcon.ContextMenu = contextMenu;
        // Invoke runs synchronously on the UI thread. A creation failure is logged, not rethrown,
        // so Init still returns normally.
        _dispatcher.Invoke(() =>
        {
            try
            {
                _taskbarIcon.ForceCreate();
            }
            catch (Exception e)
            {
                Logger.Error($"failed to create TrayIcon {e.Message}");
            }
        }); 
    }

    /// <summary>
    /// Returns "" if the internal property or its value is missing, and null if the Id member is
    /// missing or holds null; otherwise returns the Id as text.
    /// </summary>
    public string? AskForId()
    {
        var trayIconProperty = _taskbarIcon.GetType().GetProperty("TrayIcon", BindingFlags.Instance | BindingFlags.NonPublic);
        if(trayIconProperty == null)
            return "";
        
        var trayIconObject = (H.NotifyIcon.Core.TrayIcon)trayIconProperty.GetValue(_taskbarIcon);
        if(trayIconObject == null)
            return "";
        
        var trayIconType = trayIconObject.GetType();
    
        var idProperty = trayIconType.GetProperty("Id", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        var res = idProperty?.GetValue(trayIconObject)?.ToString();
        return res;
    }
    
    private void ChangeGuid()
    {
        // Unlike AskForId, this lookup also accepts a public TrayIcon property. Each missing step
        // makes the method return without changes.
        var trayIconProperty = _taskbarIcon.GetType().GetProperty("TrayIcon", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        if (trayIconProperty == null)
            return;
        
        var trayIconObject = (H.NotifyIcon.Core.TrayIcon)trayIconProperty.GetValue(_taskbarIcon);
        if(trayIconObject == null)
            return;
        
        var trayIconType = trayIconObject.GetType();

        var idProperty = trayIconType.GetProperty("Id", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        var newGuid = _appSettings.GetTrayIconGuid();     
        
        if (idProperty == null)
            return;
        
        // The settings value must match the Id property's type, or SetValue throws.
        idProperty.SetValue(trayIconObject, newGuid);
    }

    private void NotifyIcon_Click()
    {
        ClickHandler();
    }

    /// <summary>
    /// A missing or unreadable file falls back to the shared system application icon, so the tray
    /// never shows an empty image.
    /// </summary>
    private void SetIconSafe(string iconPath, string iconName)
    {
        if (!File.Exists(iconPath))
        {
            Logger.Warn($"Tray icon file missing. Using fallback icon: {iconName}");
            _taskbarIcon!.Icon = System.Drawing.SystemIcons.Application;
            return;
        }

        try
        {
            var previousIcon = _taskbarIcon!.Icon;
            _taskbarIcon!.Icon = new System.Drawing.Icon(iconPath);
            // The old icon is disposed only after the new one is assigned. The first call has no
            // previous icon, and the shared system icon is never disposed.
            if (previousIcon != null && !ReferenceEquals(previousIcon, System.Drawing.SystemIcons.Application))
                previousIcon.Dispose();
        }
        catch (Exception e)
        {
            Logger.Warn(e, $"Tray icon load failed. Using fallback icon: {iconName}");
            _taskbarIcon!.Icon = System.Drawing.SystemIcons.Application;
        }
    }

    public void Done()
    {
        _dispatcher.Invoke(() =>
        {
            SetIconSafe(AssetsHelper.DoneTrayIcon, "Completed");
        });
    }

    public void Blocked()
    {
        _dispatcher.Invoke(() =>
        {
            SetIconSafe(AssetsHelper.BlockedTrayIcon, "Blocked");
        });
    }

    public void Fail()
    {
        _dispatcher.Invoke(() =>
        {
            SetIconSafe(AssetsHelper.ErrorsTrayIcon, "Error");
        });
    }
    
    public void Paused()
    {
        _dispatcher.Invoke(() =>
        {
            SetIconSafe(AssetsHelper.PausedTrayIcon, "CirclePause");
        });
    }

    public void Loading()
    {
        _dispatcher.Invoke(() =>
        {
            SetIconSafe(AssetsHelper.DefaultTrayIcon, "Robot");
        });
    }

    public void UpdateErrorCount(int numberOfErrors)
    {
        _dispatcher.Invoke(() =>
        {
            SetIconSafe(AssetsHelper.ErrorsTrayIcon, "Error");
        });
    }

    /// <summary>
    /// Chooses the final icon: 3 errors gives the error icon through UpdateErrorCount, while 0 or a
    /// negative count gives the Done icon.
    /// </summary>
    public void FinishLoadingAndSetErrorCount(int numberOfErrors)
    {
        if (numberOfErrors > 0)
        {
            UpdateErrorCount(numberOfErrors);
        }
        else
        {
            Done();
        }
    }
    
    public void Dispose()
    {
        // Does nothing if Init never ran, because both fields would still be null.
        if (_taskbarIcon != null && _dispatcher != null)
        {
            _dispatcher.Invoke(() =>
            {
                _taskbarIcon?.Dispose();
            });
        }
    }
    
    /// <summary>
    /// Shared by all instances and used for warnings from icon loading and errors from icon
    /// creation.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

}

/// <summary>
/// Left clicks invoke this with no arguments, through the ClickHandler field.
/// </summary>
public delegate void IconClickHandler();
