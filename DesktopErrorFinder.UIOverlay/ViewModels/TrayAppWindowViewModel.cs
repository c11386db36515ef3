/*
 * Backs the tray popup window as a WPF view model: bindable properties with change notification
 * feed the view, and commands route clicks to settings, analytics and host-supplied callbacks.
 * Per-app enabled state, picky mode, insider mode and the editor shortcut are read from and
 * written to IAppSettings rather than kept in fields. The host sets RunningProcess and the
 * SettingsAction, EditorAction and FeedbackAction delegates after construction, and the commands
 * that use them expect those to be in place. A private handler on the view model's own
 * PropertyChanged refreshes the editor texts whenever WinVisibility changes. A heart button counts
 * rapid clicks with a decaying countdown and toggles insider mode on the fifth.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DesktopErrorFinder.AppSettings;
using DesktopErrorFinder.Analysis;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.Common.Models;
using DesktopErrorFinder.CoreChecker;
using DesktopErrorFinder.LanguageResource;
using DesktopErrorFinder.UIOverlay.Commands;
using DesktopErrorFinder.UIOverlay.Helpers;
using Microsoft.Web.WebView2.Wpf;
using NLog;
using DraleDex.Analytics;

namespace DesktopErrorFinder.UIOverlay.ViewModels;

public class TrayAppWindowViewModel : ViewModelBase, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public string MainTitleIcon => IconHelper.MainTitleIcon;

    public string IconDocument => IconHelper.IconDocument;

    /// <summary>
    /// Backing value for AppIcnColor; SetCurrentAppStatus writes the icon brush to the application
    /// resource "appIcnColor" instead, so this field changes only through its setter.
    /// </summary>
    private string _appIcnColor;

    private Visibility _winVisibility;

    private string _processDescription;

    private int _windowWidth;

    private int _windowHeight;

    private RunningProcess _runningProcess;

    private Visibility _pickyModeHide;

    private Visibility _currentAppNotFound;

    private Visibility _currentAppFound;

    private string _hotkeyButtonText;

    private string _checkInEditorTitle;

    private string _checkInEditorDescriptionText;

    private string _iconFlag;

    private string _detectedLanguage;

    private string _serverErrStatusCode;

    private string _serverErrReason;

    private string _serverError;

    private Visibility _serverErrVisibility;

    private Visibility _isShowDetectedLanguage;

    /// <summary>
    /// Starts red, the same brush SetHeartToNormalColor assigns; the constructor switches it to
    /// blue when insider mode is already on in settings.
    /// </summary>
    private Brush _heartColor = new SolidColorBrush(Colors.Red);

    private string _enhanceUserExperienceText;

    private Visibility _enhanceUserExperienceVisibility = Visibility.Collapsed;

    private Visibility _updateIconVisibility;

    private ICommand _settingClk;

    private ICommand _allowToCheckChange;

    /// <summary>
    /// Cancels the pending heart-click countdown; RestartCountDown cancels and replaces it on each
    /// click, so at most one countdown is live at a time.
    /// </summary>
    private CancellationTokenSource _countDownCancellationTokenSource = new CancellationTokenSource();
    /// <summary>
    /// Holds the handler passed to the constructor; AllowToCheck raises it after an app's enabled
    /// state is saved.
    /// </summary>
    private event EnabledAppsChanged _enabledAppsChanged;

    public string IconOnOFF => IconHelper.IconOnOff;

    public string IconSetting => IconHelper.IconSetting;

    public string IconCheckText => IconHelper.IconCheckText;

    public string IconInfo => IconHelper.IconInfo;

    public string IconOpenExternal => IconHelper.IconOpen;

    public string IconPicky => IconHelper.IconPicky;

    public string IconNotepad => IconHelper.IconNotepad;

    public string IconWord => IconHelper.IconWord;

    public string IconWordPad => IconHelper.IconWordPad;

    public string IconOutlook => IconHelper.IconOutlook;

    public string IconFeedback => IconHelper.IconFeedback;

    public string IconReload => IconHelper.IconReload;

    public string AppIcnColor
    {
        get
        {
            return _appIcnColor;
        }
        set
        {
            _appIcnColor = value;
            OnPropertyChanged("AppIcnColor");
        }
    }

    public string ProcessDescription
    {
        get
        {
            return _processDescription;
        }
        set
        {
            _processDescription = value;
            OnPropertyChanged("ProcessDescription");
        }
    }

    public Visibility WinVisibility
    {
        get
        {
            return _winVisibility;
        }
        set
        {
            _winVisibility = value;
            OnPropertyChanged("WinVisibility");
        }
    }

    public int WindowWidth
    {
        get
        {
            return _windowWidth;
        }
        set
        {
            _windowWidth = value;
            OnPropertyChanged("WindowWidth");
        }
    }

    public int WindowHeight
    {
        get
        {
            return _windowHeight;
        }
        set
        {
            _windowHeight = value;
            OnPropertyChanged("WindowHeight");
        }
    }

    public RunningProcess RunningProcess
    {
        get
        {
            return _runningProcess;
        }
        set
        {
            _runningProcess = value;
            OnPropertyChanged("RunningProcess");
        }
    }

    public Visibility PickyModeHide
    {
        get
        {
            return _pickyModeHide;
        }
        set
        {
            _pickyModeHide = value;
            OnPropertyChanged("PickyModeHide");
        }
    }

    public Visibility CurrentAppNotFound
    {
        get
        {
            return _currentAppNotFound;
        }
        set
        {
            _currentAppNotFound = value;
            OnPropertyChanged("CurrentAppNotFound");
        }
    }

    public Visibility CurrentAppFound
    {
        get
        {
            return _currentAppFound;
        }
        set
        {
            _currentAppFound = value;
            OnPropertyChanged("CurrentAppFound");
        }
    }

    public string HotkeyButtonText
    {
        get
        {
            return _hotkeyButtonText;
        }
        set
        {
            _hotkeyButtonText = value;
            OnPropertyChanged("HotkeyButtonText");
        }
    }

    public string CheckInEditorTitle
    {
        get
        {
            return _checkInEditorTitle;
        }
        set
        {
            _checkInEditorTitle = value;
            OnPropertyChanged("CheckInEditorTitle");
        }
    }

    public string CheckInEditorDescriptionText
    {
        get
        {
            return _checkInEditorDescriptionText;
        }
        set
        {
            _checkInEditorDescriptionText = value;
            OnPropertyChanged("CheckInEditorDescriptionText");
        }
    }

    public string IconFlag
    {
        get
        {
            return _iconFlag;
        }
        set
        {
            _iconFlag = value;
            OnPropertyChanged("IconFlag");
        }
    }

    public string DetectedLanguage
    {
        get
        {
            return _detectedLanguage;
        }
        set
        {
            _detectedLanguage = value;
            OnPropertyChanged("DetectedLanguage");
        }
    }

    public string ServerErrStatusCode
    {
        get
        {
            return _serverErrStatusCode;
        }
        set
        {
            _serverErrStatusCode = value;
            OnPropertyChanged("ServerErrStatusCode");
        }
    }

    public string ServerErrReason
    {
        get
        {
            return _serverErrReason;
        }
        set
        {
            _serverErrReason = value;
            OnPropertyChanged("ServerErrReason");
        }
    }

    public string ServerError
    {
        get
        {
            return _serverError;
        }
        set
        {
            _serverError = value;
            OnPropertyChanged("ServerError");
        }
    }

    public Visibility ServerErrVisibility
    {
        get
        {
            return _serverErrVisibility;
        } 
        set
        {
            _serverErrVisibility = value;
            OnPropertyChanged("ServerErrVisibility");
        }
    }

    public Visibility IsShowDetectedLanguage
    {
        get
        {
            return _isShowDetectedLanguage;
        }
        set
        {
            _isShowDetectedLanguage = value;
            OnPropertyChanged("IsShowDetectedLanguage");
        }
    }

    public Brush HeartColor
    {
        get
        {
            return _heartColor;
        }
        set
        {
            _heartColor = value;
            OnPropertyChanged("HeartColor");
        }
    }

    public string EnhanceUserExperienceText
    {
        get
        {
            return _enhanceUserExperienceText;
        }
        set
        {
            _enhanceUserExperienceText = value;
            OnPropertyChanged("EnhanceUserExperienceText");
        }
    }

    public Visibility EnhanceUserExperienceVisibility
    {
        get
        {
            return _enhanceUserExperienceVisibility;
        }
        set
        {
            _enhanceUserExperienceVisibility = value;
            OnPropertyChanged("EnhanceUserExperienceVisibility");
        }
    }

    public Visibility UpdateIconVisibility
    {
        get
        {
            return _updateIconVisibility;
        }
        set
        {
            _updateIconVisibility = value;
            OnPropertyChanged("UpdateIconVisibility");
        }
    }

    /// <summary>
    /// Created on first read and cached; the setter lets a caller replace the cached command, and
    /// assigning null makes the next read build a fresh one.
    /// </summary>
    public ICommand SettingClk
    {
        get
        {
            ICommand settingClk = _settingClk;
            if (settingClk == null)
            {
                settingClk = new CommandHandler(OpenSetting, canExecute: true);
                _settingClk = settingClk;
            }
            return settingClk;
        }
        set
        {
            _settingClk = value;
        }
    }

    /// <summary>
    /// Bound to the per-app toggle; its handler reads IsAllowToCheck and ProcessName from
    /// RunningProcess, so RunningProcess must be set before it runs.
    /// </summary>
    public ICommand AllowToCheckChange => _allowToCheckChange ?? (_allowToCheckChange = new CommandHandler(AllowToCheck, canExecute: true));

    /// <summary>
    /// Supplied by the host; the int selects the settings page to open, with OpenSetting passing 0
    /// and OpenSettingUpdateTab passing 4.
    /// </summary>
    public Action<int> SettingsAction;
    public Action EditorAction;
    public Action FeedbackAction;


    public ICommand UpdateClk => _updateClk ?? (_updateClk = new CommandHandler(OpenSettingUpdateTab, canExecute: true));


    public ICommand OpenEditorCommand => _openEditorCommand ?? (_openEditorCommand = new CommandHandler(OpenEditor, canExecute: true));

    public ICommand ChangeHotkeyCommand => _changeHotkeyCommand ?? (_changeHotkeyCommand = new CommandHandler(ChangeHotkeyHandler, canExecute: true));

    /// <summary>
    /// Passes straight through to settings and raises no PropertyChanged, so bindings see a change
    /// made elsewhere only when they re-read the property.
    /// </summary>
    public bool GlobalPickyModeEnabled
    {
        get
        {
            return _appSettingsContext.GetPickyMode();
        }
        set
        {
            _appSettingsContext.SetPickyMode(value);
        }
    }

    public ICommand StopBtnClk => _stopBtnClk ?? (_stopBtnClk = new CommandHandler(StopApp, canExecute: true));

    /// <summary>
    /// Unlike the cached commands, these four build a new handler on every read; for
    /// SendFeedbackEmail that handler wraps whatever FeedbackAction holds at that moment, so a
    /// later assignment to FeedbackAction does not reach a command instance read earlier.
    /// </summary>
    public ICommand SendFeedbackEmail => new CommandHandler(FeedbackAction, canExecute: true);

    public ICommand OpenReadMoreLink => new CommandHandler(OpenReadMore, canExecute: true);

    public ICommand ClickHeart => new CommandHandler(HandleHeartClick, true);

    public ICommand ClickExpand => new CommandHandler(HandleExpandClick, true);

    /// <summary>
    /// Number of heart clicks still counted; it rises by one per click and falls by one each time a
    /// 750 ms countdown elapses, and reaching 5 toggles insider mode.
    /// </summary>
    private int HeartClickCounter
    {
        get; set;
    }

    private ICommand _updateClk;

    private ICommand _openEditorCommand;

    private ICommand _changeHotkeyCommand;

    private ICommand _stopBtnClk;
    internal event Action<bool> InsiderModeChanged;
    private readonly IAppSettings _appSettingsContext;

    private readonly CommonMethods.EnhanceUserExperienceEvent _enhanceUserExperienceEvent;

    private readonly IAnalyzer _analyzer;

    private readonly IAnalytics _analytics;

    public WebView2 WebView { get; set; }

    public IChecker Checker;

    /// <summary>
    /// HideShowFlag resets this to 0 whenever it hides the language flag.
    /// </summary>
    public int ErrorCount;

    public TrayAppWindowViewModel(
        IAnalyzer analyzer,
        IAnalytics analytics,
        IAppSettings appSettingsContext,
        EnabledAppsChanged enabledAppsChanged, 
        CommonMethods.EnhanceUserExperienceEvent enhanceUserExperienceEvent)
    {
        _analyzer = analyzer;
        _analytics = analytics;
        _appSettingsContext = appSettingsContext;
        _enhanceUserExperienceEvent = enhanceUserExperienceEvent;
        _enabledAppsChanged = enabledAppsChanged;
        // These defaults come first because SetCurrentAppStatus reads CurrentAppFound, and it
        // picks the green icon brush only when that is Visible.
        WinVisibility = Visibility.Hidden;
        WindowWidth = 320;
        WindowHeight = 520;
        CurrentAppNotFound = Visibility.Visible;
        CurrentAppFound = Visibility.Collapsed;
        ServerErrVisibility = Visibility.Collapsed;
        SetCurrentAppStatus();
        if (_appSettingsContext.GetInsiderMode())
        {
            SetHeartToInsiderColor();
        }
        HideShowFlag();
        // Subscribed after the initial assignments so that setting WinVisibility above does not
        // trigger a refresh; UpdateEditorElements is then called once directly.
        PropertyChanged += OnPropertyChanged;
        UpdateEditorElements();
        UpdateIconVisibility = Visibility.Visible;
    }

    /// <summary>
    /// Listens to this view model's own notifications; each WinVisibility change re-reads the
    /// editor shortcut settings so the texts reflect changes made in settings in the meantime.
    /// </summary>
    private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "WinVisibility")
        {
            UpdateEditorElements();
        }
    }

    /// <summary>
    /// Picks each of the three texts by whether the editor shortcut is enabled in settings; when it
    /// is enabled, the description is formatted with the shortcut key's Description, so the key is
    /// then expected to be non-null.
    /// </summary>
    private void UpdateEditorElements()
    {
        CheckInEditorTitle = ((!_appSettingsContext.GetEditorShortcutEnabled()) ? ((string)LocalizationProvider.GetLocalizedString("CheckInEditorTitle")) : ((string)LocalizationProvider.GetLocalizedString("CheckSelectedTextInEditorTitle")));
        CheckInEditorDescriptionText = ((!_appSettingsContext.GetEditorShortcutEnabled()) ? ((string)LocalizationProvider.GetLocalizedString("EditorShortcutDescription")) : string.Format((string)LocalizationProvider.GetLocalizedString("EditorShortcutInUseDescription"), _appSettingsContext.GetEditorShortcutKey()!.Description));
        HotkeyButtonText = ((!_appSettingsContext.GetEditorShortcutEnabled()) ? ((string)LocalizationProvider.GetLocalizedString("EnableHotkey")) : ((string)LocalizationProvider.GetLocalizedString("ChangeHotkey")));
    }

    /// <summary>
    /// Looks up RunningProcess among the enabled apps by process name using CommonMethods.EqualTo,
    /// and returns without changing anything while RunningProcess is null.
    /// </summary>
    public void SetCurrentAppStatus()
    {
        if (RunningProcess == null)
        {
            return;
        }
        SupportedProcess supportedProcess = _appSettingsContext.GetEnabledApps().FirstOrDefault(x => CommonMethods.EqualTo(x.ProcessName, RunningProcess.ProcessName));
        // Green only if the current app is shown as found, appears in the enabled list and is
        // allowed to check; for example, an enabled app with IsAllowToCheck false still gets red.
        bool flag = CurrentAppFound == Visibility.Visible && supportedProcess != null && supportedProcess.IsAllowToCheck;
        Application.Current.Resources["appIcnColor"] = (flag ? ((Brush)new SolidColorBrush(Color.FromRgb(30, 225, 151))) : ((Brush)new SolidColorBrush(Colors.Red)));
        // If no enabled app matches, supportedProcess is null, and string.Replace with a null
        // replacement removes the %{app} token instead of inserting a name.
        EnhanceUserExperienceText = LocalizationProvider.GetLocalizedString("EnhanceAppExperience").Replace("%{app}", supportedProcess?.Description);
        EnhanceUserExperienceVisibility = ((!CommonMethods.AppShowsForUserEnhancementHint(supportedProcess?.Name)) ? Visibility.Collapsed : Visibility.Visible);
    }

    /// <summary>
    /// Always shows the flag area; a null language shows the flag for an empty code together with a
    /// fixed no-detection message.
    /// </summary>
    public void UpdateFlag(CoreLanguage? language = null)
    {
        HideShowFlag(isVisible: true);
        if ((object)language != null)
        {
            DetectedLanguage = "Detect language is " + language.name;
            IconFlag = IconHelper.GetFlag(language.code);
        }
        else
        {
            IconFlag = IconHelper.GetFlag("");
            DetectedLanguage = "No detection is found !!";
        }
    }

    /// <summary>
    /// Showing only changes visibility; hiding also resets ErrorCount to 0 and uses Hidden, which
    /// keeps the element's layout space, rather than Collapsed.
    /// </summary>
    public void HideShowFlag(bool isVisible = false)
    {
        if (isVisible)
        {
            IsShowDetectedLanguage = Visibility.Visible;
            return;
        }
        ErrorCount = 0;
        IsShowDetectedLanguage = Visibility.Hidden;
    }

    /// <summary>
    /// Saves RunningProcess's current IsAllowToCheck value under its process name. It then
    /// refreshes the icon colour and hint and notifies listeners of the enabled-app change. Finally
    /// it logs the same enable or disable action to both the analyzer and the analytics service.
    /// </summary>
    private void AllowToCheck()
    {
        _appSettingsContext.SetAppEnabledState(RunningProcess.ProcessName, RunningProcess.IsAllowToCheck);
        SetCurrentAppStatus();
        _enabledAppsChanged?.Invoke();
        _analyzer.TrackEvent((RunningProcess.IsAllowToCheck ? "enable" : "disable"), "", RunningProcess.ProcessName, "", "menu_popover");
        _analytics.TrackEvent(RunningProcess.IsAllowToCheck ? "app_enabled" : "app_disabled", "tray_window", "action", RunningProcess.ProcessName);
    }

    private void StopApp()
    {
        App.CloseTheApp();
    }

    /// <summary>
    /// Chooses the read-more page from the mother tongue's language id: de and fr each select their
    /// own localized page, and any other or missing id keeps the default.
    /// </summary>
    private void OpenReadMore()
    {
        var motherTongue = _appSettingsContext.GetMotherTongue();
        string text = "https://writing-checker.example/insights/post/product-windows-app/";
        if (motherTongue?.LanguageId != null)
        {
            if (CommonMethods.EqualTo(motherTongue.LanguageId, "de"))
            {
                text = "https://writing-checker.example/insights/de/beitrag/windows-app/";
            }
            if (CommonMethods.EqualTo(motherTongue.LanguageId, "fr"))
            {
                text = "https://writing-checker.example/insights/fr/poste/application-windows/";
            }
        }
        string url = new UriBuilder(text).ToString();
        // UseShellExecute makes the operating system open the address with the default browser
        // rather than trying to run it as an executable.
        ProcessStartInfo psi = new ProcessStartInfo(url)
        {
            UseShellExecute = true
        };
        Process.Start(psi);
    }

    private void OpenSetting()
    {
        SettingsAction.Invoke(0);
    }

    /// <summary>
    /// Opens settings with 4 instead of the 0 used by OpenSetting; both invoke SettingsAction
    /// directly, so the host must assign it before these commands run.
    /// </summary>
    private void OpenSettingUpdateTab()
    {
        SettingsAction.Invoke(4);
    }

    private void OpenEditor()
    {
        EditorAction?.Invoke();
    }

    /// <summary>
    /// The hotkey button reuses the general settings page rather than opening a separate one.
    /// </summary>
    private void ChangeHotkeyHandler()
    {
        OpenSetting();
    }

    /// <summary>
    /// Five clicks within the decay window toggle insider mode: each click below 5 restarts the 750
    /// ms countdown, and the fifth cancels it and resets the count. For example, four quick clicks
    /// give 4; a 750 ms pause drops that to 3, so one more click gives 4 again, not 5.
    /// </summary>
    private void HandleHeartClick()
    {
        HeartClickCounter++;
        if (HeartClickCounter >= 5)
        {
            _countDownCancellationTokenSource.Cancel();
            HeartClickCounter = 0;
            ToggleInsiderMode();
        }
        else
        {
            RestartCountDown();
        }
    }

    /// <summary>
    /// Both calls read RunningProcess.ProcessName, so RunningProcess must be set; the event
    /// delegate from the constructor is invoked directly.
    /// </summary>
    private void HandleExpandClick()
    {
        _analyzer.TrackEvent("open_user_experience_guide_from_tray_window", RunningProcess.ProcessName);
        _enhanceUserExperienceEvent(RunningProcess.ProcessName);
    }

    /// <summary>
    /// Cancels any running countdown before starting a new one, and captures the new token locally
    /// so a later replacement of the source cannot change this continuation's check.
    /// </summary>
    private void RestartCountDown()
    {
        _countDownCancellationTokenSource.Cancel();
        _countDownCancellationTokenSource = new CancellationTokenSource();
        CancellationToken token = _countDownCancellationTokenSource.Token;
        // The continuation runs on the caller's synchronization context, normally the UI thread,
        // so HeartClickCounter changes on the same thread as the clicks. It also runs after a
        // cancelled delay, hence the IsCanceled and token checks.
        Task.Delay(TimeSpan.FromMilliseconds(750), token).ContinueWith(delegate(Task c)
        {
            if (!c.IsCanceled && !token.IsCancellationRequested)
            {
                // Each elapsed countdown removes one click and chains another while clicks remain;
                // with no further clicks, a count of 3 decays to 0 over about 2.25 seconds.
                HeartClickCounter--;
                if (HeartClickCounter > 0)
                {
                    RestartCountDown();
                }
            }
        }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Flips the stored flag and reads it back from settings for both the heart colour and the
    /// InsiderModeChanged argument, so listeners receive the stored value.
    /// </summary>
    private void ToggleInsiderMode()
    {
        _appSettingsContext.SetInsiderMode(!_appSettingsContext.GetInsiderMode());
        if (_appSettingsContext.GetInsiderMode())
        {
            SetHeartToInsiderColor();
        }
        else
        {
            SetHeartToNormalColor();
        }
        InsiderModeChanged?.Invoke(_appSettingsContext.GetInsiderMode());
    }

    /// <summary>
    /// Blue marks insider mode; SetHeartToNormalColor restores the red default.
    /// </summary>
    private void SetHeartToInsiderColor()
    {
        HeartColor = new SolidColorBrush(Colors.Blue);
    }

    private void SetHeartToNormalColor()
    {
        HeartColor = new SolidColorBrush(Colors.Red);
    }

    public void Dispose()
    {
    }
}
