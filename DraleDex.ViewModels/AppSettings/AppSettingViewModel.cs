/*
 * Backs a WPF settings window: it exposes bindable properties for language choices, the editor
 * hotkey, account state, launch-at-startup and update status, and its commands write user changes
 * back through IAppSettings and the injected services. The constructor loads the stored state
 * once, then starts an update check and a startup-task query whose results arrive through
 * UpdateCheckResult and CheckStartupTask. Each setter raises change notification so the view can
 * follow these later updates. Enabling or disabling the startup task re-runs CheckStartupTask so
 * the shown state matches what the platform actually reports. ActivatedCommand re-reads the app
 * list and login state.
 */
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.WindowsApi;
using DraleDex.Analytics;
using DraleDex.PackageUpdater;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Windows.ApplicationModel;
using static DraleDex.Common.Constants;
using DraleDex.Common.Commands;
using CommunityToolkit.Mvvm.Input;
using System.Reflection;
using System.Globalization;
using LocalizationProvider = DraleDex.LanguageResource.LocalizationProvider;

namespace DraleDex.ViewModels.AppSettings
{
    /// <summary>
    /// View model for the settings window. Except for SMotherTounge, every bindable setter raises
    /// OnPropertyChanged even when the new value equals the old one.
    /// </summary>
    public class AppSettingViewModel : ViewModelBase
    {
        #region Variables
        /// <summary>
        /// Must be assigned by whoever opens the window before StopApp, OpenAccount or
        /// OpenDictionary runs, because those methods invoke it directly with no null check.
        /// </summary>
        public Action CloseAction { get; set; }
        public string IconBlueChecked => AssetsHelper.IconBlueChecked;

        private List<SupportedApplication> _supportedApplicationList;
        private List<LanguageVariant> _languagesEnglish;
        private LanguageVariant _sLanguagesEnglish;
        private LanguageVariant _sLanguagesGerman;
        private List<LanguageVariant> _languagesGerman;
        private List<LanguageVariant> _languagesPortuguese;
        private LanguageVariant _sLanguagesPortuguese;
        private List<LanguageVariant> _languagesCatalan;
        private LanguageVariant _sLanguagesCatalan;
        private List<Language> _motherTounge;
        private Language _sMotherTounge;
        /// <summary>
        /// The fixed set of five hotkeys offered in the dropdown. The constructor picks the stored
        /// shortcut from this list by comparing descriptions, so a stored shortcut outside these
        /// five matches nothing and SelectedHotKey becomes null.
        /// </summary>
        private List<HotKey> _availableHotKeys = new()
            {
                new(KeyModifier.Ctrl, System.Windows.Input.Key.L),
                new(KeyModifier.Ctrl | KeyModifier.Shift, System.Windows.Input.Key.L),
                new(System.Windows.Input.Key.F8),
                new(KeyModifier.Ctrl, System.Windows.Input.Key.Q),
                new(KeyModifier.Alt, System.Windows.Input.Key.W)
            };
        private HotKey _selectedHotKey;
        /// <summary>
        /// Starts Hidden, but the constructor replaces it with Visible or Collapsed depending on
        /// the insider-mode setting.
        /// </summary>
        private Visibility _insiderVisibility = Visibility.Hidden;
        private Dictionary<string, string> _allLanguages;
        private Dictionary<string, string> _selectedPreferredLanguages;
        private string _userName;
        private string _profileType;
        private Visibility _grdLogin;
        private Visibility _grdLogOut;
        /// <summary>
        /// All the update-related flags below start Hidden, so no result panel shows until
        /// UpdateCheckResult runs.
        /// </summary>
        Visibility _showDuplicateMessage = Visibility.Hidden;
        /// <summary>
        /// No initializer here, so this starts as the default Visibility value, Visible. The check
        /// button therefore shows before the first check completes.
        /// </summary>
        private Visibility _checkForUpdateVisibility;
        private Visibility _updateCheckTimestampVisibility = Visibility.Hidden;
        private Visibility _updateCheckInProgressVisibility = Visibility.Hidden;
        private Visibility _updateAvailableVisibility = Visibility.Hidden;
        private Visibility _noUpdateVisibility = Visibility.Hidden;
        private Visibility _updateCheckFailedVisibility = Visibility.Hidden;
        private Visibility _applyingUpdateVisibility = Visibility.Hidden;

        private Visibility _accountTypePremium;
        private Visibility _accountTypeBasic;
        private bool _isOpenOnSysStart;
        private string _currentVersionText;
        private string _updateCheckTimestamp;
        private string _testGroupNumber;
        /// <summary>
        /// Backing field for SelectedTabIndex.
        /// </summary>
        public int _selectedIndex;
        private bool _isAllowToCheck;
        private bool _isHotKeyEnabled;
        private char _userEditorShortcutKey;
        private string _aboutUpdateTabName;
		public static IntPtr WindowHandle { get; private set; }
        private ICommand _loginClk;
        private ICommand _duplicateFixCommand;
        private ICommand _signOutClk;
        private ICommand _logoutClk;
        private ICommand _accountClick;
        private ICommand _dictionaryClick;
        private ICommand _stopBtnClk;
        private ICommand _enableStartUpTask;
        private ICommand _disableStartUpTask;
        /// <summary>
        /// Set by CheckStartupTask; it is false when the startup state is fixed by policy. As a
        /// plain auto-property it raises no change notification, so a binding only sees the value
        /// present when it reads it.
        /// </summary>
        public bool AllowedToChangeStartup { get; set; }
        private ICommand _MotherTongueSelectionChangedCommand;
        private ICommand _LangVariantEnglishSelectionChangedCommand;
        private ICommand _langVariantGermanSelectionChangedCommand;
        private ICommand _LangVariantPortugueseSelectionChangedCommand;
        private ICommand _LangVariantCatalanSelectionChangedCommand;
        private ICommand _checkUpdate;
        private ICommand _pressUpdate;
        private ICommand _isCheckBoxEnableDisable;
        private ICommand _activatedCommand;
        private ICommand _updateUserEditorShortcut;
        private ICommand _updateUserEditorShortcutKey;
        #endregion


        #region Bindings
        public Visibility InsiderVisibility
        {
            get
            {
                return _insiderVisibility;
            }
            set
            {
                _insiderVisibility = value;
                OnPropertyChanged(nameof(InsiderVisibility));
            }
        }

        public string AppSettingTitle => "AppSetting";

        public List<SupportedApplication> SupportedApplicationList
        {
            get
            {
                return _supportedApplicationList;
            }
            set
            {
                _supportedApplicationList = value;
                OnPropertyChanged(nameof(SupportedApplicationList));
            }
        }

        public List<LanguageVariant> LanguagesEnglish
        {
            get
            {
                return _languagesEnglish;
            }
            set
            {
                _languagesEnglish = value;
                OnPropertyChanged(nameof(LanguagesEnglish));
            }
        }

        public LanguageVariant SLanguagesEnglish
        {
            get
            {
                return _sLanguagesEnglish;
            }
            set
            {
                _sLanguagesEnglish = value;
                OnPropertyChanged(nameof(SLanguagesEnglish));
            }
        }

        public LanguageVariant SLanguagesGerman
        {
            get
            {
                return _sLanguagesGerman;
            }
            set
            {
                _sLanguagesGerman = value;
                OnPropertyChanged(nameof(SLanguagesGerman));
            }
        }

        public List<LanguageVariant> LanguagesGerman
        {
            get
            {
                return _languagesGerman;
            }
            set
            {
                _languagesGerman = value;
                OnPropertyChanged(nameof(LanguagesGerman));
            }
        }

        public List<LanguageVariant> LanguagesPortuguese
        {
            get
            {
                return _languagesPortuguese;
            }
            set
            {
                _languagesPortuguese = value;
                OnPropertyChanged(nameof(LanguagesPortuguese));
            }
        }

        public LanguageVariant SLanguagesPortuguese
        {
            get
            {
                return _sLanguagesPortuguese;
            }
            set
            {
                _sLanguagesPortuguese = value;
                OnPropertyChanged(nameof(SLanguagesPortuguese));
            }
        }

        public List<LanguageVariant> LanguagesCatalan
        {
            get
            {
                return _languagesCatalan;
            }
            set
            {
                _languagesCatalan = value;
                OnPropertyChanged(nameof(LanguagesCatalan));
            }
        }

        public LanguageVariant SLanguagesCatalan
        {
            get
            {
                return _sLanguagesCatalan;
            }
            set
            {
                _sLanguagesCatalan = value;
                OnPropertyChanged(nameof(SLanguagesCatalan));
            }
        }

        public List<Language> MotherTounge
        {
            get
            {
                return _motherTounge;
            }
            set
            {
                _motherTounge = value;
                OnPropertyChanged(nameof(MotherTounge));
            }
        }

        public Language SMotherTounge
        {
            get
            {
                return _sMotherTounge;
            }
            set
            {
                // The only selection setter that returns early when the value is unchanged, using
                // the == operator of Language.
                if (value == _sMotherTounge) return;
                _sMotherTounge = value;
                OnPropertyChanged(nameof(SMotherTounge));
            }
        }
        public List<HotKey> AvailableHotKeys
        {
            get { return _availableHotKeys; }
            set { _availableHotKeys = value; OnPropertyChanged(nameof(AvailableHotKeys)); }
        }

        public HotKey SelectedHotKey
        {
            get { return _selectedHotKey; }
            // Assigning a hotkey persists it immediately through SetEditorShortcut, including the
            // assignment made in the constructor. It does not re-register the system hotkey;
            // ChangeUserEditorShortcutKey does that.
            set
            {
                _selectedHotKey = value;
                Logger.Info($"changed selected hotkey {value}");
                _appSettingsContext.SetEditorShortcut(value);
                OnPropertyChanged(nameof(SelectedHotKey));
            }
        }

        public Dictionary<string, string> AllLanguages
        {
            get
            {
                return _allLanguages;
            }
            set
            {
                _allLanguages = value;
                OnPropertyChanged(nameof(AllLanguages));
            }
        }

        public Dictionary<string, string> SelectedPreferredLanguages
        {
            get
            {
                return _selectedPreferredLanguages;
            }
            set
            {
                _selectedPreferredLanguages = value;
                OnPropertyChanged(nameof(SelectedPreferredLanguages));
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public string ProfileType
        {
            get
            {
                return _profileType;
            }
            set
            {
                _profileType = value;
                OnPropertyChanged(nameof(ProfileType));
            }
        }

        public Visibility GrdLogin
        {
            get
            {
                return _grdLogin;
            }
            set
            {
                _grdLogin = value;
                OnPropertyChanged(nameof(GrdLogin));
            }
        }

        public Visibility GrdLogOut
        {
            get
            {
                return _grdLogOut;
            }
            set
            {
                _grdLogOut = value;
                OnPropertyChanged(nameof(GrdLogOut));
            }
        }
        public Visibility ShowDuplicateMessage
        {
            get { return _showDuplicateMessage; }
            set
            {
                _showDuplicateMessage = value;
                OnPropertyChanged(nameof(ShowDuplicateMessage));
            }
        }
        public Visibility UpdateCheckTimestampVisibility
        {
            get
            {
                return _updateCheckTimestampVisibility;
            }
            set
            {
                _updateCheckTimestampVisibility = value;
                OnPropertyChanged(nameof(UpdateCheckTimestampVisibility));
            }
        }
        public Visibility UpdateCheckInProgressVisibility
        {
            get
            {
                return _updateCheckInProgressVisibility;
            }
            set
            {
                _updateCheckInProgressVisibility = value;
                OnPropertyChanged(nameof(UpdateCheckInProgressVisibility));
            }
        }

        public Visibility UpdateAvailableVisibility
        {
            get
            {
                return _updateAvailableVisibility;
            }
            set
            {
                _updateAvailableVisibility = value;
                OnPropertyChanged(nameof(UpdateAvailableVisibility));
            }
        }
        public Visibility CheckForUpdateVisibility
        {
            get
            {
                return _checkForUpdateVisibility;
            }
            set
            {
                _checkForUpdateVisibility = value;
                OnPropertyChanged(nameof(CheckForUpdateVisibility));
            }
        }

        public Visibility NoUpdateVisibility
        {
            get
            {
                return _noUpdateVisibility;
            }
            set
            {
                _noUpdateVisibility = value;
                OnPropertyChanged(nameof(NoUpdateVisibility));
            }
        }

        public Visibility UpdateCheckFailedVisibility
        {
            get
            {
                return _updateCheckFailedVisibility;
            }
            set
            {
                _updateCheckFailedVisibility = value;
                OnPropertyChanged(nameof(UpdateCheckFailedVisibility));
            }
        }

        public Visibility ApplyingUpdateVisibility
        {
            get
            {
                return _applyingUpdateVisibility;
            }
            set
            {
                _applyingUpdateVisibility = value;
                OnPropertyChanged(nameof(ApplyingUpdateVisibility));
            }
        }

        public Visibility AccountTypePremium
        {
            get
            {
                return _accountTypePremium;
            }
            set
            {
                _accountTypePremium = value;
                OnPropertyChanged(nameof(AccountTypePremium));
            }
        }

        public Visibility AccountTypeBasic
        {
            get
            {
                return _accountTypeBasic;
            }
            set
            {
                _accountTypeBasic = value;
                OnPropertyChanged(nameof(AccountTypeBasic));
            }
        }

        public bool IsOpenOnSysStart
        {
            get
            {
                return _isOpenOnSysStart;
            }
            set
            {
                _isOpenOnSysStart = value;
                OnPropertyChanged(nameof(IsOpenOnSysStart));
            }
        }

        public string CurrentVersionText
        {
            get
            {
                return _currentVersionText;
            }
            set
            {
                _currentVersionText = value;
                OnPropertyChanged(nameof(CurrentVersionText));
            }
        }
        public string UpdateCheckTimestamp
        {
            get
            {
                return _updateCheckTimestamp;
            }
            set
            {
                _updateCheckTimestamp = value;
                OnPropertyChanged(nameof(UpdateCheckTimestamp));
            }
        }
        public string TestGroupNumber
        {
            get
            {
                return _testGroupNumber;
            }
            set
            {
                _testGroupNumber = value;
                OnPropertyChanged(nameof(TestGroupNumber));
            }
        }
        public int SelectedTabIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public bool IsAllowToCheck
        {
            get
            {
                return _isAllowToCheck;
            }
            set
            {
                _isAllowToCheck = value;
                OnPropertyChanged(nameof(IsAllowToCheck));
            }
        }

        public bool IsHotKeyEnabled
        {
            get
            {
                return _isHotKeyEnabled;
            }
            set
            {
                _isHotKeyEnabled = value;
                OnPropertyChanged(nameof(IsHotKeyEnabled));
            }
        }

        public char UserEditorShortcutKey
        {
            get { return _userEditorShortcutKey; }
            set
            {
                _userEditorShortcutKey = value;
                OnPropertyChanged(nameof(UserEditorShortcutKey));
            }
        }

        public string AboutUpdateTabName
        {
            get { return _aboutUpdateTabName; }
            set
            {
                _aboutUpdateTabName = value;
                OnPropertyChanged(nameof(AboutUpdateTabName));
            }
        }

        public ICommand LoginClk
        {
            get
            {
                // Each command is created on first read and cached through ??=, so every binding
                // receives the same instance.
                return _loginClk ??= new CommandHandler(Login, true);
            }
        }

        public ICommand DuplicateFixCommand
        {
            // Plain settable property; this class never creates a command for it, so it stays null
            // unless assigned from outside.
            get { return _duplicateFixCommand; }
            set { _duplicateFixCommand = value; }
        }

        public ICommand SignupClk
        {
            get
            {
                // The Signup command is cached in the _signOutClk field.
                return _signOutClk ??= new CommandHandler(Signup, true);
            }
        }

        public ICommand LogoutClk
        {
            get
            {
                return _logoutClk ??= new CommandHandler(Logout, true);
            }
        }

        public ICommand AccountClick
        {
            get
            {
                return _accountClick ??= new CommandHandler(OpenAccount, true);
            }
        }

        public ICommand DictionaryClick
        {
            get
            {
                return _dictionaryClick ??= new CommandHandler(OpenDictionary, true);
            }
        }

        public ICommand StopBtnClk
        {
            get { return _stopBtnClk ??= new CommandHandler(() => StopApp(), true); }
        }

        public ICommand EnableStartUpTask
        {
            get { return _enableStartUpTask ??= new CommandHandler(EnableStartUpHandler, true); }
        }

        public ICommand DisableStartUpTask
        {
            get { return _disableStartUpTask ??= new CommandHandler(DisableStartUpHandler, true); }
        }

        public ICommand MotherTongueSelectionChangedCommand
        {
            get { return _MotherTongueSelectionChangedCommand ??= new CommandHandler(MotherTongueSelectionChanged, true); }
        }

        public ICommand LangVariantEnglishSelectionChangedCommand
        {
            get { return _LangVariantEnglishSelectionChangedCommand ??= new CommandHandler(() => LanguageVariantEnglishSelectionChanged(), true); }
        }

        public ICommand LangVariantGermanSelectionChangedCommand
        {
            get { return _langVariantGermanSelectionChangedCommand ??= new CommandHandler(() => LanguageVariantGermanSelectionChanged(), true); }
        }

        public ICommand LangVariantPortugueseSelectionChangedCommand
        {
            get { return _LangVariantPortugueseSelectionChangedCommand ??= new CommandHandler(() => LanguageVariantPortugueseSelectionChanged(), true); }
        }

        public ICommand LangVariantCatalanSelectionChangedCommand
        {
            get { return _LangVariantCatalanSelectionChangedCommand ??= new CommandHandler(() => LanguageVariantCatalanSelectionChanged(), true); }
        }

        public ICommand CheckUpdate
        {
            get { return _checkUpdate ??= new CommandHandler(CheckForUpdate, true); }
        }
        public ICommand PressUpdate
        {
            get { return _pressUpdate ??= new CommandHandler(ApplyUpdate, true); }
        }
        public ICommand IsCheckBoxEnableDisable
        {
            // RelayCommand<object> passes the binding's CommandParameter to CheckBoxEnableDisable,
            // which casts it to string, so the parameter must be the application name.
            get { return _isCheckBoxEnableDisable ??= new RelayCommand<object>(CheckBoxEnableDisable); }
        }
        public ICommand ActivatedCommand
        {
            get { return _activatedCommand ??= new CommandHandler(OnActivatedCommand, true); }
        }
        public ICommand UpdateUserEditorShortcut
        {
            get { return _updateUserEditorShortcut ??= new CommandHandler(() => ChangeUserEditorShortcut(), true); }
        }
        public ICommand UpdateUserEditorShortcutKey
        {
            get { return _updateUserEditorShortcutKey ??= new CommandHandler(() => ChangeUserEditorShortcutKey(), true); }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// One NLog logger shared by all instances of this class.
        /// </summary>
        static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IAppSettings _appSettingsContext;
        private readonly IAnalytics _analytics;
        private readonly IHotKeyManager _hotKeyManager;
        /// <summary>
        /// EnabledAppsChanged, EditorNavigation and ApplyUpdate are called directly as delegates:
        /// with no arguments, with a URL string, and with no arguments.
        /// </summary>
        private readonly EnabledAppsChanged _enabledAppsChanged;
        private readonly EditorNavigation _editorNavigation;
        private readonly IBrandSpecificConstants _brandSpecificConstants;
        private readonly IBrandSpecificMethods _brandSpecificMethods;
        private readonly ApplyUpdate _applyUpdate;

        /// <summary>
        /// Assigns the injected services first, because every following call reads them.
        /// BindLanguageDropDown runs before BindSelectLanguageDropDown so the item lists are filled
        /// before the selected items are set. The basic and premium defaults are set before
        /// CheckForUserLogin, which overwrites them when a user is logged in.
        /// </summary>
        public AppSettingViewModel(
          IAppSettings appSettingsContext,
          IHotKeyManager hotKeyManager,
          EnabledAppsChanged enabledAppsChanged,
          EditorNavigation editorNavigation,
          IAnalytics analytics,
          IBrandSpecificConstants brandSpecificConstants,
          IBrandSpecificMethods brandSpecificMethods,
          ApplyUpdate applyUpdate
          )
        {
            _analytics = analytics;
            _appSettingsContext = appSettingsContext;
            _hotKeyManager = hotKeyManager;
            _enabledAppsChanged = enabledAppsChanged;
            _editorNavigation = editorNavigation;
            _brandSpecificConstants = brandSpecificConstants;
            _brandSpecificMethods = brandSpecificMethods;
            _applyUpdate = applyUpdate;
            // Collapsed rather than Hidden, so insider-only elements take no layout space when
            // insider mode is off.
            InsiderVisibility = _appSettingsContext.GetInsiderMode() ? Visibility.Visible : Visibility.Collapsed;
            TestGroupNumber = _appSettingsContext.GetTestingGroup().ToString();
            AccountTypeBasic = Visibility.Visible;
            AccountTypePremium = Visibility.Hidden;
            CheckForUserLogin();
            RefreshProcessList();
            BindLanguageDropDown();
            BindSelectLanguageDropDown();
            // Matches on Description through CommonMethods.EqualTo instead of object equality,
            // because the stored HotKey is a different instance from the list entries. The setter
            // then writes the match back to settings.
            SelectedHotKey = AvailableHotKeys.Find(x => CommonMethods.EqualTo(x.Description, _appSettingsContext.GetEditorShortcutKey().Description));
            var assembly = Assembly.GetEntryAssembly();
            // Null if the process has no entry assembly or the assembly has no version; the ?.
            // chain turns either case into a null text instead of an exception.
            CurrentVersionText = assembly?.GetName().Version?.ToString();
            IsHotKeyEnabled = _appSettingsContext.GetEditorShortcutEnabled();
            // Starts the initial update check. UpdateCheckResult receives the outcome and sets the
            // panel visibilities.
            PackageUpdaterImpl.CheckForUpdate(UpdateCheckResult);
            AboutUpdateTabName = LocalizationProvider.GetLocalizedString("Update");
            // CheckStartupTask is async void, so the constructor returns at its first await.
            // IsOpenOnSysStart and AllowedToChangeStartup are filled in later.
            CheckStartupTask();
        }

        /// <summary>
        /// Callback for every update check. It hides the progress indicator, stamps the current
        /// time, and then switches exactly one result panel on. Available and Required both show
        /// the update panel and hide the check button, so the user can only apply the update. Error
        /// and Unknown show the failure panel, hide the timestamp and keep the check button so the
        /// user can retry. The message argument is not read. Any other enum value leaves the result
        /// flags as they were.
        /// </summary>
        private void UpdateCheckResult(UpdateAvailability availability, string message)
        {
            UpdateCheckInProgressVisibility = Visibility.Hidden;
            RefreshUpdateCheckTimestamp();
            switch (availability)
            {
                case UpdateAvailability.UpToDate:
                    UpdateAvailableVisibility = Visibility.Collapsed;
                    NoUpdateVisibility = Visibility.Visible;
                    UpdateCheckFailedVisibility = Visibility.Hidden;
                    UpdateCheckTimestampVisibility = Visibility.Visible;
                    CheckForUpdateVisibility = Visibility.Visible;
                    break;
                case UpdateAvailability.Available:
                case UpdateAvailability.Required:
                    UpdateAvailableVisibility = Visibility.Visible;
                    NoUpdateVisibility = Visibility.Hidden;
                    UpdateCheckFailedVisibility = Visibility.Hidden;
                    UpdateCheckTimestampVisibility = Visibility.Visible;
                    CheckForUpdateVisibility = Visibility.Hidden;
                    break;
                case UpdateAvailability.Error:
                case UpdateAvailability.Unknown:
                    UpdateAvailableVisibility = Visibility.Hidden;
                    NoUpdateVisibility = Visibility.Hidden;
                    UpdateCheckFailedVisibility = Visibility.Visible;
                    UpdateCheckTimestampVisibility = Visibility.Hidden;
                    CheckForUpdateVisibility = Visibility.Visible;
                    break;
            }
        }
        /// <summary>
        /// Hides every update-result element, including the check button.
        /// </summary>
        private void HideUpdateCheck()
        {
            UpdateAvailableVisibility = Visibility.Hidden;
            NoUpdateVisibility = Visibility.Hidden;
            UpdateCheckFailedVisibility = Visibility.Hidden;
            UpdateCheckTimestampVisibility = Visibility.Hidden;
            CheckForUpdateVisibility = Visibility.Hidden;
        }
        /// <summary>
        /// Maps the platform StartupTaskState to the checkbox value and to whether the user may
        /// change it. Both policy states lock the setting: for example, EnabledByPolicy gives
        /// IsOpenOnSysStart true and AllowedToChangeStartup false. An unlisted state only logs an
        /// error and leaves both values unchanged.
        /// </summary>
        private async void CheckStartupTask()
        {
            var startupTask = await _brandSpecificMethods.GetStartupTaskAsync();

            switch (startupTask.State)
            {
                case Windows.ApplicationModel.StartupTaskState.Disabled:
                case Windows.ApplicationModel.StartupTaskState.DisabledByUser:
                    IsOpenOnSysStart = false;
                    AllowedToChangeStartup = true;
                    break;

                case Windows.ApplicationModel.StartupTaskState.Enabled:
                    IsOpenOnSysStart = true;
                    AllowedToChangeStartup = true;
                    break;

                case Windows.ApplicationModel.StartupTaskState.DisabledByPolicy:
                    IsOpenOnSysStart = false;
                    AllowedToChangeStartup = false;
                    break;

                case Windows.ApplicationModel.StartupTaskState.EnabledByPolicy:
                    IsOpenOnSysStart = true;
                    AllowedToChangeStartup = false;
                    break;

                default:
                    Logger.Error("failed to get StartUp-Task status");
                    break;
            }
        }
        private void RefreshUpdateCheckTimestamp()
        {
            DateTimeFormatInfo dateInfo = CultureInfo.CurrentCulture.DateTimeFormat;
            // Uses the current culture's format provider with the default general pattern, so the
            // timestamp follows the user's regional date and time layout.
            UpdateCheckTimestamp = DateTime.Now.ToString(dateInfo);
        }

        /// <summary>
        /// Reloads the enabled applications from settings. They are sorted by name in descending
        /// order, so names B, C and A are listed as C, B, A.
        /// </summary>
        public void RefreshProcessList()
        {
            SupportedApplicationList = _appSettingsContext.GetEnabledApps().OrderByDescending(x => x.Name).ToList();
        }

        /// <summary>
        /// Fills the language lists. AllLanguages maps display name to language id. Ordering
        /// descending on the boolean puts popular languages (true) before the rest, and each group
        /// is then sorted alphabetically. ToDictionary throws ArgumentException if two languages
        /// share a name.
        /// </summary>
        private void BindLanguageDropDown()
        {
            AllLanguages = CommonMethods.GetDefaultLanguages()
              .OrderByDescending(x => x.IsPopularLanguage)
              .ThenBy(x => x.LanguageName)
              .ToDictionary(x => x.LanguageName, x => x.LanguageId);

            MotherTounge = CommonMethods.GetMotherTongueLanguages();
            // Each variant list holds the dialects of one base language, looked up by the enum
            // member's name as a string.
            LanguagesEnglish = CommonMethods.GetLanguageDialects(LanguagesIDForVariants.English.ToString());
            LanguagesGerman = CommonMethods.GetLanguageDialects(LanguagesIDForVariants.German.ToString());
            LanguagesPortuguese = CommonMethods.GetLanguageDialects(LanguagesIDForVariants.Portuguese.ToString());
            LanguagesCatalan = CommonMethods.GetLanguageDialects(LanguagesIDForVariants.Catalan.ToString());
        }

        /// <summary>
        /// Loads the stored selections. The preferred languages follow the same name-to-id mapping
        /// and the same duplicate-name rule as AllLanguages. The selected language objects come
        /// from settings and are separate from the list items built in BindLanguageDropDown.
        /// </summary>
        private void BindSelectLanguageDropDown()
        {
            SelectedPreferredLanguages = _appSettingsContext.GetAllPreferredLanguages().ToDictionary(x => x.LanguageName, x => x.LanguageId);
            SMotherTounge = _appSettingsContext.GetMotherTongue();
            SLanguagesEnglish = _appSettingsContext.GetLanguageVariantEnglish();
            SLanguagesGerman = _appSettingsContext.GetLanguageVariantGerman();
            SLanguagesPortuguese = _appSettingsContext.GetLanguageVariantPortuguese();
            SLanguagesCatalan = _appSettingsContext.GetLanguageVariantCatalan();
        }

        /// <summary>
        /// Runs when an application's checkbox is toggled. The state written through
        /// SetAppEnabledState is the CheckingEnabled value that GetEnabledApps reports for that
        /// name, so the stored list must already hold the new value. Listeners are then notified,
        /// and the same value chooses the app_enabled or app_disabled analytics event. If no app
        /// has that name, Find returns null and reading CheckingEnabled throws
        /// NullReferenceException.
        /// </summary>
        private void CheckBoxEnableDisable(object sender)
        {
            var name = (string)sender;
            // Name comparison uses string.Equals, which is ordinal and case-sensitive.
            var status = _appSettingsContext.GetEnabledApps().Find(e => e.Name.Equals(name)).CheckingEnabled;
            _appSettingsContext.SetAppEnabledState(name, status);
            _enabledAppsChanged?.Invoke();

            _analytics.TrackEvent(status ? "app_enabled" : "app_disabled", "settings", "action", name, "", null);
        }

        private void Login()
        {
            _analytics.TrackEvent("login_page_opened", "settings", "action", "", "", null);
            // UseShellExecute hands the URL to the system's default handler. UriBuilder adds an
            // http scheme if the configured string has none. Process.Start can return null when no
            // new process is started, hence the ?. before Dispose.
            Process.Start(new ProcessStartInfo { FileName = new UriBuilder(_brandSpecificConstants.LoginUrl).ToString(), UseShellExecute = true })?.Dispose();
        }

        private void Signup()
        {
            _analytics.TrackEvent("sign_up_page_opened", "settings", "action", "", "", null);
            Process.Start(new ProcessStartInfo { FileName = new UriBuilder(_brandSpecificConstants.SignUpUrl).ToString(), UseShellExecute = true })?.Dispose();
        }

        /// <summary>
        /// Switches between the login and logout panels from the stored session. When logged in,
        /// the user's premium flag chooses the profile label and which account badge shows. When
        /// logged out, the name and label are cleared, but AccountTypePremium and AccountTypeBasic
        /// keep their last values.
        /// </summary>
        public void CheckForUserLogin()
        {
            var isUserLoggedIn = _appSettingsContext.IsUserLoggedIn();
            if (isUserLoggedIn)
            {
                var loginUser = _appSettingsContext.GetLoginUser();
                UserName = loginUser.UserName;
                if (loginUser.IsPremium)
                {
                    ProfileType = "Premium";
                    AccountTypePremium = Visibility.Visible;
                    AccountTypeBasic = Visibility.Hidden;
                }
                else
                {
                    ProfileType = "Basic";
                    AccountTypePremium = Visibility.Hidden;
                    AccountTypeBasic = Visibility.Visible;
                }
                GrdLogin = Visibility.Hidden;
                GrdLogOut = Visibility.Visible;
            }
            else
            {
                GrdLogin = Visibility.Visible;
                GrdLogOut = Visibility.Hidden;
                UserName = string.Empty;
                ProfileType = string.Empty;
            }
        }

        /// <summary>
        /// Deletes the stored user first and then re-runs CheckForUserLogin, which now takes the
        /// logged-out branch and switches the panels.
        /// </summary>
        private void Logout()
        {
            _analytics.TrackEvent("logout", "settings", "user");
            _appSettingsContext.DeleteLoginUser();
            CheckForUserLogin();
        }

        /// <summary>
        /// Closes the settings window before navigating the editor to the account page; the
        /// navigation target is a fixed URL.
        /// </summary>
        private void OpenAccount()
        {
            _analytics.TrackEvent("open_account", "settings", "user");
            CloseAction();
            _editorNavigation("https://app.example/editor/settings/account");
        }

        /// <summary>
        /// Same order as OpenAccount: close first, then navigate the editor to the dictionary
        /// settings page.
        /// </summary>
        private void OpenDictionary()
        {
            _analytics.TrackEvent("open_dictionary", "settings", "user");
            CloseAction();
            _editorNavigation("https://app.example/editor/settings/dictionary");
        }

        /// <summary>
        /// Only closes the settings window by invoking CloseAction.
        /// </summary>
        public void StopApp()
        {
            CloseAction();
        }

        /// <summary>
        /// Writes only the selected language's id. A null selection is skipped, so clearing the
        /// combo box keeps the stored mother tongue.
        /// </summary>
        public void MotherTongueSelectionChanged()
        {
            if (SMotherTounge != null)
            {
                _appSettingsContext.SetMotherTongue(SMotherTounge.LanguageId);
            }
        }

        /// <summary>
        /// The variant handlers read LanguageVariantId with no null check, so a null selection
        /// throws NullReferenceException instead of being skipped.
        /// </summary>
        public void LanguageVariantEnglishSelectionChanged()
        {
            _appSettingsContext.SetLanguageVariantEnglish(SLanguagesEnglish.LanguageVariantId);
        }

        public void LanguageVariantGermanSelectionChanged()
        {
            _appSettingsContext.SetLanguageVariantGerman(SLanguagesGerman.LanguageVariantId);
        }

        public void LanguageVariantPortugueseSelectionChanged()
        {
            _appSettingsContext.SetLanguageVariantPortuguese(SLanguagesPortuguese.LanguageVariantId);
        }

        public void LanguageVariantCatalanSelectionChanged()
        {
            _appSettingsContext.SetLanguageVariantCatalan(SLanguagesCatalan.LanguageVariantId);
        }

        /// <summary>
        /// Saves SelectedHotKey again. If hotkeys are enabled, it removes the current registration
        /// before registering the new combination, so the old one does not stay active. When
        /// hotkeys are disabled, the choice is only stored and takes effect the next time they are
        /// enabled.
        /// </summary>
        public void ChangeUserEditorShortcutKey()
        {
            _analytics.TrackEvent("change_hotkey", "settings", "user");
            _appSettingsContext.SetEditorShortcut(SelectedHotKey);
            if (IsHotKeyEnabled)
            {
                _hotKeyManager.Remove();
                _hotKeyManager.EnableHotKey(SelectedHotKey);
            }
        }
        /// <summary>
        /// Stores the on/off flag. Enabling registers the shortcut read back from settings, which
        /// equals SelectedHotKey because that setter persists every change. Disabling removes the
        /// registration.
        /// </summary>
        private void ChangeUserEditorShortcut()
        {
            _appSettingsContext.SetEditorShortcutEnabled(IsHotKeyEnabled);
            if (IsHotKeyEnabled)
            {
                _hotKeyManager.EnableHotKey(_appSettingsContext.GetEditorShortcutKey());
            }
            else
            {
                _hotKeyManager.Remove();
            }
            _analytics.TrackEvent(IsHotKeyEnabled ? "enable_hotkey" : "disbled_hotkey", "settings", "user");
        }

        /// <summary>
        /// RequestEnableAsync returns the resulting state, which can still be a disabled or policy
        /// state, for example when the user has turned the task off in system settings. Any result
        /// other than Enabled is logged and tracked as a failure. CheckStartupTask then runs either
        /// way, so the checkbox reflects the real state and not the request.
        /// </summary>
        private async void EnableStartUpHandler()
        {
            _analytics.TrackEvent("enabled_startup_task", "settings", "user");
            var startupTask = await _brandSpecificMethods.GetStartupTaskAsync();
            var result = await startupTask.RequestEnableAsync();
            Logger.Info($"result of changing : ${result}");
            if (result != Windows.ApplicationModel.StartupTaskState.Enabled)
            {
                _analytics.TrackEvent("enable_startup_task_failed", "settings", "user");
                Logger.Error("StartUp Task failed to enable");
            }
            CheckStartupTask();
        }

        /// <summary>
        /// Disable is called without awaiting any result, and CheckStartupTask then re-reads the
        /// state to refresh the checkbox and the lock flag.
        /// </summary>
        private async void DisableStartUpHandler()
        {
            _analytics.TrackEvent("disabled_startup_task", "settings", "user");
            var startupTask = await _brandSpecificMethods.GetStartupTaskAsync();
            startupTask.Disable();
            CheckStartupTask();
        }

        /// <summary>
        /// Shows the progress indicator and clears earlier no-update and failure messages before
        /// starting a new check. UpdateCheckResult hides the indicator again when the outcome
        /// arrives.
        /// </summary>
        private void CheckForUpdate()
        {
            _analytics.TrackEvent("search_for_update", "settings", "user");
            NoUpdateVisibility = Visibility.Collapsed;
            UpdateCheckInProgressVisibility = Visibility.Visible;
            UpdateCheckFailedVisibility = Visibility.Collapsed;
            PackageUpdaterImpl.CheckForUpdate(UpdateCheckResult);
        }
        private void ApplyUpdate()
        {
            _analytics.TrackEvent("apply_update", "settings", "user");
            // Set before the update delegate runs, so any code reading Flags.RestartApplication
            // while the update is applied already sees true.
            Flags.RestartApplication = true;
            _applyUpdate();
        }
        #endregion

        /// <summary>
        /// Re-reads the enabled applications and the login state from IAppSettings, so the window
        /// shows changes stored after it was constructed.
        /// </summary>
        private void OnActivatedCommand()
        {
            RefreshProcessList();
            CheckForUserLogin();
        }
    }
}
