/*
 * Holds the bindable state of the tray window: which panel shows whether the foreground app is
 * supported, the detected-language flag, server error fields, the editor hotkey texts and the
 * heart colour. Settings come from IAppSettings, and the host's actions come in as constructor
 * delegates; the generated commands forward clicks to those delegates, to URLs or to analytics.
 * UpdateAppStatus must set the found and not-found panels before SetCurrentAppStatus runs, because
 * that method reads CurrentAppFound to colour the app icon. Heart clicks share a counter with a
 * 750 ms countdown that restarts itself, and five quick clicks flip and persist insider mode.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.Analytics;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.LanguageResource;
using NLog;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace DraleDex.ViewModels.TrayAppWindow
{
  public partial class TrayAppWindowViewModel : ObservableObject, IDisposable
  {
    private readonly IAppSettings _appSettingsContext;
    private readonly EnhanceUserExperienceEvent _enhanceUserExperienceEvent;
    private readonly IAnalytics _analytics;
    private readonly CloseApplication _closeAppHandler;
    private readonly IBrandSpecificConstants _brandSpecificConstants;
    private readonly IBrandSpecificMethods _brandSpecificMethods;
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Assigned by the host after construction; OpenSettings, OpenSettingsUpdateTab and
    /// ChangeHotkey all call it, and nothing happens while it is null.
    /// </summary>
    public Action SettingsAction;
    public Action EditorAction;
    private SendFeedback _sendFeedbackAction;
    private TriggerInsiderMode _triggerInsiderMode;
    private OpenHostAppChat _openHostAppChat;
    [ObservableProperty] private Visibility _readMoreVisibility;
    [ObservableProperty] private string _appIcnColor;
    [ObservableProperty] private string _processDescription;
    [ObservableProperty] private int _windowWidth;
    [ObservableProperty] private int _windowHeight;
    [ObservableProperty] private SupportedApplicationViewModel _supportedApplication;
    [ObservableProperty] private Visibility _pickyModeHide;
    [ObservableProperty] private Visibility _currentAppNotFound;
    [ObservableProperty] private Visibility _currentAppFound;
    [ObservableProperty] private string _hotkeyButtonText;
    [ObservableProperty] private string _checkInEditorTitle;
    [ObservableProperty] private string _checkInEditorDescriptionText;
    [ObservableProperty] private string _iconFlag;
    [ObservableProperty] private string _detectedLanguage;
    [ObservableProperty] private string _serverErrStatusCode;
    [ObservableProperty] private string _serverErrReason;
    [ObservableProperty] private string _serverError;
    [ObservableProperty] private Visibility _serverErrVisibility;
    [ObservableProperty] private Visibility _isShowDetectedLanguage;
    [ObservableProperty] private Brush _heartColor = new SolidColorBrush(Colors.Red);
    /// <summary>
    /// Counts recent heart clicks; HeartClick raises it and each expired countdown lowers it by
    /// one.
    /// </summary>
    private int _heartClickCounter { get; set; } = 0;
    /// <summary>
    /// Holds the delegate passed to the constructor and is raised only after
    /// ToggleApplicationEnabled saves a new enabled state.
    /// </summary>
    private event EnabledAppsChanged _enabledAppsChanged;
    [ObservableProperty] private string _enhanceUserExperienceText;
    [ObservableProperty] private Visibility _enhanceUserExperienceVisibility = Visibility.Collapsed;
    [ObservableProperty] private Visibility _updateIconVisibility;
    private Visibility _winVisibility;
    public string MainTitleIcon => AssetsHelper.MainTitleIcon;
    public string IconOnOFF => AssetsHelper.IconOnOff;
    public string IconSetting => AssetsHelper.IconSetting;
    public string IconCheckText => AssetsHelper.IconCheckText;
    public string IconInfo => AssetsHelper.IconInfo;
    public string IconOpenExternal => AssetsHelper.IconOpen;
    public string IconPicky => AssetsHelper.IconPicky;
    public string IconNotepad => AssetsHelper.IconNotepad;
    public string IconWord => AssetsHelper.IconWord;
    public string IconWordPad => AssetsHelper.IconWordPad;
    public string IconOutlook => AssetsHelper.IconOutlook;
    public string IconFeedback => AssetsHelper.IconFeedback;
    public string IconReload => AssetsHelper.IconReload;
    /// <summary>
    /// Replaced on every RestartCountDown, so only the newest countdown can lower the click
    /// counter.
    /// </summary>
    private CancellationTokenSource _countDownCancellationTokenSource = new CancellationTokenSource();
    private readonly object _heartClickLock = new object();
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public TrayAppWindowViewModel(IAnalytics analytics, IAppSettings appSettingsContext,
      EnabledAppsChanged enabledAppsChanged, EnhanceUserExperienceEvent enhanceUserExperienceEvent, CloseApplication closeAppHandler,
      IBrandSpecificConstants brandSpecificConstants, IBrandSpecificMethods brandSpecificMethods, SendFeedback sendFeedback, TriggerInsiderMode triggerInsiderMode, OpenHostAppChat openHostAppChat,
      IEventAggregator eventAggregator)
    {
      _analytics = analytics;
      _appSettingsContext = appSettingsContext;
      _enhanceUserExperienceEvent = enhanceUserExperienceEvent;
      _closeAppHandler = closeAppHandler;
      _enabledAppsChanged = enabledAppsChanged;
      _brandSpecificConstants = brandSpecificConstants;
      _brandSpecificMethods = brandSpecificMethods;
      _sendFeedbackAction = sendFeedback;
      _triggerInsiderMode = triggerInsiderMode;
      _openHostAppChat = openHostAppChat;
      _eventAggregator = eventAggregator;

      // Goes through the custom setter, so the editor texts are filled here; the opened-window
      // analytics event is tracked only for Visible, so it is not sent.
      WinVisibility = Visibility.Hidden;
      WindowWidth = 320;
      WindowHeight = 520;
      CurrentAppNotFound = Visibility.Visible;
      CurrentAppFound = Visibility.Collapsed;
      ServerErrVisibility = Visibility.Collapsed;
      if(Flags.IsGalvavio)
      {
        ReadMoreVisibility = Visibility.Collapsed;
      }
      // SupportedApplication is still null at this point, so this call returns at once; the icon
      // colour is first set when UpdateAppStatus runs later.
      SetCurrentAppStatus();
      if (_appSettingsContext.GetInsiderMode()) {
        SetHeartToInsiderColor();
      }
      HideShowFlag(false);
      UpdateEditorElements();
      UpdateIconVisibility = Visibility.Visible;
    }

    /// <summary>
    /// The setter rebuilds the editor texts on every show and hide, so a hotkey changed in settings
    /// appears the next time the window opens.
    /// </summary>
    public Visibility WinVisibility
    {
      get => _winVisibility;
      set
      {
        _winVisibility = value;
        UpdateEditorElements();
        OnPropertyChanged(nameof(WinVisibility));
        if (value == Visibility.Visible)
        {
          _analytics.TrackEvent("opened_tray_window", "tray_window", "user");
        }
      }
    }

    /// <summary>
    /// Has no backing field: every get reads settings. Every set saves the value, publishes
    /// PickyModeChangedEvent and notifies, even when the value is unchanged.
    /// </summary>
    public bool GlobalPickyModeEnabled {
      get => _appSettingsContext.GetPickyMode();
      set
      {
        _appSettingsContext.SetPickyMode(value);
        _eventAggregator.Publish(new PickyModeChangedEvent(value));
        OnPropertyChanged(nameof(GlobalPickyModeEnabled));
      }
    }

    [RelayCommand]
    private void CloseApp()
    {
      _closeAppHandler?.Invoke();
    }

    [RelayCommand]
    private void SendFeedback()
    {
      _sendFeedbackAction?.Invoke();
    }

    [RelayCommand]
    private void OpenSettings()
    {
      SettingsAction?.Invoke();
    }

    [RelayCommand]
    private void OpenSettingsUpdateTab()
    {
      // In insider mode this command sends a fixed prompt to the host app chat instead of opening
      // settings.
      if (_appSettingsContext.GetInsiderMode())
      {
        _openHostAppChat?.Invoke("Write me a sentnece");
      }
      else
      {
        SettingsAction?.Invoke();
      }
      
    }
    [RelayCommand]
    private void OpenEditor()
    {
      EditorAction?.Invoke();
    }
    [RelayCommand]
    private void ChangeHotkey()
    {
      SettingsAction?.Invoke();
    }
    [RelayCommand]
    private void EnhanceUserExperience()
    {
      // Reads SupportedApplication with no null check, so the command throws if no application has
      // been assigned.
      _analytics.TrackEvent("user_experience_guide_opened", "tray_window", "user", SupportedApplication.ProcessName);
      _enhanceUserExperienceEvent?.Invoke(SupportedApplication.ApplicationName);
    }

    [RelayCommand]
    private void ReadMore()
    {

      // Picks the default URL, then replaces it when the mother-tongue id matches "de" or "fr";
      // for example, id "fr" opens the French page, and a null language or id keeps the default.
      var Language = _appSettingsContext.GetMotherTongue();

      var Url = _brandSpecificConstants.UnsupportedAppReadMoreUrl_default;
      if (Language?.LanguageId != null)
      {
        if (CommonMethods.EqualTo(Language.LanguageId, "de"))
          Url = _brandSpecificConstants.UnsupportedAppReadMoreUrl_de;

        if (CommonMethods.EqualTo(Language.LanguageId, "fr"))
          Url = _brandSpecificConstants.UnsupportedAppReadMoreUrl_fr;
      }

      CommonMethods.OpenUrl(Url);
    }
    [RelayCommand]
    private void HeartClick()
    {
      // Example: five clicks less than 750 ms apart bring the counter to 5, which cancels the
      // countdown, resets the counter and toggles insider mode; after a longer pause the counter
      // loses one every 750 ms.
      lock (_heartClickLock)
      {
        _heartClickCounter++;

        if (_heartClickCounter >= 5)
        {
          _countDownCancellationTokenSource.Cancel();
          _heartClickCounter = 0;
          ToggleInsiderMode();
        }
        else
        {
          RestartCountDown();
        }
      }
    }

    [RelayCommand]
    private void ToggleApplicationEnabled()
    {
      // Saves the current CheckingEnabled value under the name of the resolved app, notifies
      // listeners, then recolours the icon; if the process name does not resolve, it only logs an
      // error.
      var SupportedApp = CommonMethods.GetSupportedApplicationFromProcessName(SupportedApplication.ProcessName);
      if (SupportedApp != null)
      {
        _appSettingsContext.SetAppEnabledState(SupportedApp.Name, SupportedApplication.CheckingEnabled);
        _enabledAppsChanged?.Invoke();
        SetCurrentAppStatus();
        _analytics.TrackEvent("toggled_app", "tray_window", "user", SupportedApplication.ProcessName, SupportedApplication.CheckingEnabled.ToString());
      }
      else
        Logger.Error("Toggelling Error for process name " + SupportedApplication.ProcessName);
    }

    public void ShowTrayWindow()
    {
      // Reloads picky mode through the setter before showing, which also publishes
      // PickyModeChangedEvent every time the window opens.
      GlobalPickyModeEnabled = _appSettingsContext?.GetPickyMode() ?? false;
      // Dispatcher.Invoke sets visibility on the UI thread and blocks until it is done; without a
      // current Application nothing happens.
      Application.Current?.Dispatcher?.Invoke(() => WinVisibility = Visibility.Visible);
    }
    public void HideTrayWindow() => Application.Current?.Dispatcher?.Invoke(() => WinVisibility = Visibility.Hidden);

    public void UpdateFlag(DraleDex.Common.Models.CoreChecker.Language language = null)
    {
      HideShowFlag(true);
      if (language != null)
      {
        // When the name is "NoopLanguage" the code is shown in upper case, so code "en" gives
        // "Detect language is EN"; otherwise the language name is shown.
        DetectedLanguage = "Detect language is " + (language.Name.Equals("NoopLanguage", StringComparison.OrdinalIgnoreCase) ? language.Code.ToUpper() : language.Name);
        IconFlag = AssetsHelper.GetFlag(language.Code);
      }
      else
      {
        // Without a language, the flag is looked up with an empty code.
        IconFlag = AssetsHelper.GetFlag("");
        DetectedLanguage = "No detection is found !!";
      }
    }
    public void HideShowFlag(bool isVisible=false)
    {
     
      // Hidden rather than Collapsed, so the flag keeps its layout space and the window does not
      // shift.
      if (isVisible)
      {
        IsShowDetectedLanguage = Visibility.Visible;
      }
      else
      {
        IsShowDetectedLanguage = Visibility.Hidden;
      }
    }
    public void UpdateAppStatus(bool isSupportedApp)
    {
      // Each status change clears any server error and hides the flag before the panels are
      // swapped.
      ServerErrVisibility = Visibility.Collapsed;
      HideShowFlag(false);
      if (isSupportedApp)
      {

        CurrentAppFound = Visibility.Visible;
        CurrentAppNotFound = Visibility.Collapsed;
      }
      else
      {
        CurrentAppFound = Visibility.Collapsed;
        CurrentAppNotFound = Visibility.Visible;
      }
      // Must run after the panel assignments above, because it reads CurrentAppFound.
      SetCurrentAppStatus();
    }
    private void UpdateEditorElements()
    {
      // All three texts depend on whether the editor shortcut is enabled; when it is, the
      // description includes the description of the current shortcut key.
      CheckInEditorTitle = _appSettingsContext.GetEditorShortcutEnabled() ? LocalizationProvider.GetLocalizedString("CheckSelectedTextInEditorTitle") : LocalizationProvider.GetLocalizedString("CheckInEditorTitle");
      CheckInEditorDescriptionText = _appSettingsContext.GetEditorShortcutEnabled() ? string.Format(LocalizationProvider.GetLocalizedString("EditorShortcutInUseDescription"), _appSettingsContext.GetEditorShortcutKey().Description) : LocalizationProvider.GetLocalizedString("EditorShortcutDescription");
      HotkeyButtonText = _appSettingsContext.GetEditorShortcutEnabled() ? LocalizationProvider.GetLocalizedString("ChangeHotkey") : LocalizationProvider.GetLocalizedString("EnableHotkey");
    }

    private void SetCurrentAppStatus()
    {
      // Each early return leaves the previous icon colour, hint text and hint visibility in place.
      if(SupportedApplication == null) return;
      
      var SupportedApp = CommonMethods.GetSupportedApplicationFromProcessName(SupportedApplication.ProcessName);
      if (SupportedApp == null) return;
     
      // Checking counts as enabled only if the found panel is visible and the resolved app has
      // CheckingEnabled set.
      var AppEnabled = CurrentAppFound == Visibility.Visible && (SupportedApp?.CheckingEnabled ?? false);
      if(Application.Current == null) return;
      // Writes the shared "appIcnColor" application resource, not the AppIcnColor property; the
      // enabled colour is a custom RGB brush and disabled is red.
      Application.Current.Resources["appIcnColor"] =  AppEnabled ? new SolidColorBrush(Color.FromRgb(30, 225, 151)) : new SolidColorBrush(Colors.Red);
      // The localized text holds a "%{app}" placeholder, which is replaced with the app name.
      EnhanceUserExperienceText = LocalizationProvider.GetLocalizedString("EnhanceAppExperience").Replace("%{app}", SupportedApp?.Name);
      var CheckForVisibilityIsSupported = _brandSpecificMethods.AppShowsForUserEnhancementHint(SupportedApp?.Name);
      // Uses Hidden rather than Collapsed, so the hint keeps its space when it is not shown.
      EnhanceUserExperienceVisibility = CheckForVisibilityIsSupported ? Visibility.Visible : Visibility.Hidden;
    }
    private void RestartCountDown()
    {
      _countDownCancellationTokenSource.Cancel();
      _countDownCancellationTokenSource = new CancellationTokenSource();

      // Each expiry lowers the counter by one and starts a new countdown while it stays above
      // zero, so three pending clicks fade away after about 2.25 seconds.
      var countDownCancellationTokenSource = _countDownCancellationTokenSource;
      Task.Delay(TimeSpan.FromMilliseconds(750), countDownCancellationTokenSource.Token).ContinueWith(c =>
      {
        lock (_heartClickLock)
        {
          // A countdown that was cancelled because of a newer click or the fifth click must not
          // lower the counter.
          if (c.IsCanceled || countDownCancellationTokenSource.IsCancellationRequested) return;
          _heartClickCounter--;

          if (_heartClickCounter > 0)
          {
            RestartCountDown();
          }
        }
      }, TaskContinuationOptions.ExecuteSynchronously);
    }

    private void ToggleInsiderMode()
    {
      // Flips the stored flag, then reads it back, so the heart colour and the callback both
      // follow the saved value.
      _appSettingsContext.SetInsiderMode(!_appSettingsContext.GetInsiderMode());
      if (_appSettingsContext.GetInsiderMode())
      {
        SetHeartToInsiderColor();
      }
      else
      {
        SetHeartToNormalColor();
      }
      _triggerInsiderMode(_appSettingsContext.GetInsiderMode());
    }
    private void SetHeartToInsiderColor()
    {
      // The constructor also calls this, so the blue heart shows insider mode at startup.
      HeartColor = new SolidColorBrush(Colors.Blue);
    }
    private void SetHeartToNormalColor()
    {
      HeartColor= new SolidColorBrush(Colors.Red);
    }

    public void Dispose()
    {
    }
  }
}
