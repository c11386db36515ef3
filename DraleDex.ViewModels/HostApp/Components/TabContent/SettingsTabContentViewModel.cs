/*
 * Backs a settings tab: it loads language choices, the startup-on-boot toggle, the editor hotkey,
 * hide-on-startup, the account banner and the update-check state from IAppSettings, then writes
 * user edits back. Every programmatic load runs inside ApplySettingsState, which raises
 * _isApplyingSettingsState so that setters, change callbacks and commands skip persisting,
 * analytics and hotkey registration while values are being assigned. A startup toggle goes through
 * ChangeStartupTaskAsync, then CheckStartupTask re-reads the OS state, and
 * ApplyConfirmedOpenOnSystemStartState shows and stores it; failures restore the last confirmed
 * value. CheckForUpdate shows progress and hands UpdateCheckResult to the updater as its callback.
 * Dispose detaches the user-context event handler that the constructor attaches.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Commands;
using static DraleDex.Common.Constants;
using DraleDex.Common.Helpers;
using DraleDex.Common.Models;
using DraleDex.LanguageResource;
using DraleDex.PackageUpdater;
using DraleDex.ViewModels.HostApp.Components.TabContent.Banners;
using DraleDex.WindowsApi;
using DraleDex.Analytics;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Windows.ApplicationModel;

namespace DraleDex.ViewModels.HostApp.Components.TabContent
{
    public partial class SettingsTabContentViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Settings store read during construction and written by the handlers; the constructor
        /// also exposes the same instance through AppSettings.
        /// </summary>
        private readonly IAppSettings _appSettingsContext;
        private readonly IAnalytics _analytics;
        private readonly IBrandSpecificMethods _brandSpecificMethods;
        private readonly DraleDex.Common.ApplyUpdate _applyUpdate;
        private readonly DraleDex.Common.OpenAccountDetails _openAccountDetails;
        private readonly IUserContextService _userContext;
        private readonly IBannerResolver _resolver;
        private readonly IHotKeyManager _hotKeyManager;
        public IBannerViewModel? CurrentBanner { get; private set; }
        /// <summary>
        /// True only while ApplySettingsState runs its action; handlers that persist or have side
        /// effects check it and return early, so programmatic assignments never write back to
        /// settings or fire analytics.
        /// </summary>
        private bool _isApplyingSettingsState;
        /// <summary>
        /// Re-entrancy guard for ChangeStartupTaskAsync: a second request made while one is still
        /// awaiting is dropped, not queued.
        /// </summary>
        private bool _isChangingStartupTask;
        /// <summary>
        /// Last startup value known to match the system, seeded from the stored setting and
        /// replaced by each successful CheckStartupTask; used to roll the toggle back after a
        /// failure.
        /// </summary>
        private bool _lastConfirmedIsOpenOnSysStart;

        [ObservableProperty]
        private IAppSettings _appSettings;
        [ObservableProperty]
        private string _currentVersionText;
        [ObservableProperty]
        private List<Language> _motherTongue;
        [ObservableProperty]
        private Language _sMotherTongue;
        [ObservableProperty]
        private List<LanguageVariant> _languagesEnglish;
        [ObservableProperty]
        private LanguageVariant _sLanguagesEnglish;
        [ObservableProperty]
        private LanguageVariant _sLanguagesGerman;
        [ObservableProperty]
        private List<LanguageVariant> _languagesGerman;
        [ObservableProperty]
        private List<LanguageVariant> _languagesPortuguese;
        [ObservableProperty]
        private LanguageVariant _sLanguagesPortuguese;
        [ObservableProperty]
        private List<LanguageVariant> _languagesCatalan;
        [ObservableProperty]
        private LanguageVariant _sLanguagesCatalan;

        /// <summary>
        /// A change from the UI runs OnIsOpenOnSysStartChanged, which makes the real startup
        /// request; assignments made inside ApplySettingsState are ignored there.
        /// </summary>
        [ObservableProperty]
        private bool _isOpenOnSysStart;
        [ObservableProperty]
        private Dictionary<string, string> _allLanguages;
        [ObservableProperty]
        private Visibility _nonEnglishDialectsVisibility;
        [ObservableProperty]
        private bool _useOnlyPreferredLanguages;
        [ObservableProperty]
        private Dictionary<string, string> _selectedPreferredLanguages;
        /// <summary>
        /// These update visibilities all start collapsed; the constructor shows the check button,
        /// and CheckForUpdate and UpdateCheckResult switch them as a group.
        /// </summary>
        [ObservableProperty]
        private Visibility _checkForUpdateVisibility = Visibility.Collapsed;
        [ObservableProperty]
        private Visibility _updateAvailableVisibility = Visibility.Collapsed;
        [ObservableProperty]
        private Visibility _updateCheckFailedVisibility = Visibility.Collapsed;
        [ObservableProperty]
        private Visibility _noUpdateVisibility = Visibility.Collapsed;
        [ObservableProperty]
        private Visibility _updateCheckInProgressVisibility = Visibility.Collapsed;
        [ObservableProperty]
        private Visibility _updateCheckTimestampVisibility = Visibility.Collapsed;
        [ObservableProperty]
        private string _updateCheckTimestamp;
        [ObservableProperty]
        private string _findAccountRelatedSettingsText = string.Empty;
        [ObservableProperty]
        private string _hereText = string.Empty;
        [ObservableProperty]
        private bool _isHotKeyEnabled;
        [ObservableProperty]
        private bool _isHideWindowOnStartupToggled;
        [ObservableProperty]
        private Visibility _isDraleDexOnlyVisible = Visibility.Collapsed;
        /// <summary>
        /// Fixed hotkey choices; on load the stored key is matched against these by Description, so
        /// a stored key with no match yields null, which the SelectedHotKey setter ignores.
        /// </summary>
        [ObservableProperty]
        private List<HotKey> _availableHotKeys =
        [
            new(KeyModifier.Ctrl, Key.L),
            new(KeyModifier.CtrlShift, Key.L),
            new(Key.F8),
            new(KeyModifier.Ctrl, Key.Q),
            new(KeyModifier.Alt, Key.W)
        ];
        private HotKey _selectedHotKey = null!;
        /// <summary>
        /// Equality is by Description, not reference, so picking an equivalent HotKey instance does
        /// nothing; outside ApplySettingsState a real change is persisted and re-registered before
        /// PropertyChanged is raised.
        /// </summary>
        public HotKey SelectedHotKey
        {
            get => _selectedHotKey;
            set
            {
                // The backing field starts null, so the null-conditional makes the first non-null
                // value always pass this check.
                if (value is null || _selectedHotKey?.Description == value.Description)
                {
                    return;
                }
                _selectedHotKey = value;

                Logger.Info($"changed selected hotkey {value}");
                if (!_isApplyingSettingsState)
                {
                    ChangeUserEditorShortcutKey();
                }
                OnPropertyChanged(nameof(SelectedHotKey));
            }
        }

        /// <summary>
        /// Both commands are created on first access and the same instance is returned afterwards.
        /// </summary>
        public ICommand EnableStartUpTask => _enableStartUpTask ??= new CommandHandler(EnableStartUpHandler, true);
        private ICommand _enableStartUpTask = null!;

        public ICommand DisableStartUpTask => _disableStartUpTask ??= new CommandHandler(DisableStartUpHandler, true);
        private ICommand _disableStartUpTask = null!;

        public SettingsTabContentViewModel(
            IAppSettings appSettingsContext,
            IAnalytics analytics,
            IBrandSpecificMethods brandSpecificMethods,
            IUserContextService userContext,
            IBannerResolver resolver,
            DraleDex.Common.ApplyUpdate applyUpdate,
            DraleDex.Common.OpenAccountDetails openAccountDetails,
            IHotKeyManager hotKeyManager)
        {
            _analytics = analytics;
            _appSettingsContext = appSettingsContext;
            _brandSpecificMethods = brandSpecificMethods;
            _userContext = userContext;
            _resolver = resolver;
            _applyUpdate = applyUpdate;
            _openAccountDetails = openAccountDetails;
            AppSettings = appSettingsContext;
            // Seeding from the stored setting gives RestoreOpenOnSystemStartState a value to fall
            // back on if the first system query fails.
            _lastConfirmedIsOpenOnSysStart = _appSettingsContext.GetOpenOnSystemStart();
            _hotKeyManager = hotKeyManager;

            _userContext.UseContextChanged += OnUserContextChanged;
            RefreshBanner();
            CheckForUpdateVisibility = Visibility.Visible;

            // All initial values are assigned under the guard, so the SelectedHotKey setter skips
            // ChangeUserEditorShortcutKey and no setting is written back while loading.
            ApplySettingsState(() =>
            {
                IsDraleDexOnlyVisible = Flags.IsGalvavio ? Visibility.Collapsed : Visibility.Visible;
                IsHotKeyEnabled = _appSettingsContext.GetEditorShortcutEnabled();
                IsHideWindowOnStartupToggled = _appSettingsContext.GetHideWindowOnStartup();
                SelectedHotKey = AvailableHotKeys.Find(x => x.Description.EqualTo(_appSettingsContext.GetEditorShortcutKey().Description));
                UseOnlyPreferredLanguages = _appSettingsContext.GetOnlyUsePreferredLanguages();
                CurrentVersionText = CommonMethods.GetCurrentVersion();
                FindAccountRelatedSettingsText = BrandNameHelper.InsertBrandName(LocalizationProvider.GetLocalizedString("FindAccountRelatedSettings"));
                HereText = LocalizationProvider.GetLocalizedString("Here");
                // Outside Galvavio this property is never assigned and keeps default(Visibility),
                // which is Visible.
                if (Flags.IsGalvavio)
                {
                    NonEnglishDialectsVisibility = Visibility.Collapsed;
                }
                // The option lists are bound before the selected items so that each selection has
                // its list available when it is assigned.
                BindLanguageDropDown();
                BindSelectLanguageDropDown();
            });
            // Fire-and-forget: the system state arrives later and overrides IsOpenOnSysStart;
            // CheckStartupTask catches its own exceptions.
            _ = CheckStartupTask();
        }

        private void OnUserContextChanged(object? sender, EventArgs e)
        {
            RefreshBanner();
        }
        /// <summary>
        /// CurrentBanner has a plain private setter, so the change must be raised by hand; this
        /// runs at construction and on every user-context change.
        /// </summary>
        private void RefreshBanner()
        {
            CurrentBanner = _resolver.Resolve(_userContext.CurrentUserContext);
            OnPropertyChanged(nameof(CurrentBanner));
        }
        /// <summary>
        /// DateTime.ToString with a format provider uses the general "G" pattern of the current
        /// culture, for example a short date followed by a long time.
        /// </summary>
        private void RefreshUpdateCheckTimestamp()
        {
            var format = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
            UpdateCheckTimestamp = DateTime.Now.ToString(format);
        }
        private void BindLanguageDropDown()
        {
            // OrderByDescending on a bool puts popular languages first, then each group is sorted
            // by name; for example popular German and English plus non-popular Arabic give
            // English, German, Arabic. ToDictionary throws if two entries share a LanguageName.
            var dictionaryResponse = CommonMethods.GetDefaultLanguages().OrderByDescending(x => x.IsPopularLanguage).ThenBy(x => x.LanguageName).ToDictionary(x => x.LanguageName, x => x.LanguageId);
            AllLanguages = dictionaryResponse;
            MotherTongue = CommonMethods.GetMotherTongueLanguages();

            // In Galvavio only the English dialect list is loaded; the German, Portuguese and
            // Catalan lists stay unassigned.
            if (Flags.IsGalvavio)
            {
                LanguagesEnglish = CommonMethods.GetGalvaVioLanguageDialects(LanguagesIDForVariants.English.ToString());
            }
            else
            {
                LanguagesEnglish = CommonMethods.GetLanguageDialects(LanguagesIDForVariants.English.ToString());
                LanguagesGerman = CommonMethods.GetLanguageDialects(LanguagesIDForVariants.German.ToString());
                LanguagesPortuguese = CommonMethods.GetLanguageDialects(LanguagesIDForVariants.Portuguese.ToString());
                LanguagesCatalan = CommonMethods.GetLanguageDialects(LanguagesIDForVariants.Catalan.ToString());
            }
        }
        private void BindSelectLanguageDropDown()
        {
            // Keyed by LanguageName like AllLanguages, so duplicate names in the stored
            // preferences make ToDictionary throw.
            SelectedPreferredLanguages = _appSettingsContext.GetAllPreferredLanguages().ToDictionary(x => x.LanguageName, x => x.LanguageId);
            SMotherTongue = _appSettingsContext.GetMotherTongue();
            SLanguagesEnglish = _appSettingsContext.GetLanguageVariantEnglish();
            SLanguagesGerman = _appSettingsContext.GetLanguageVariantGerman();
            SLanguagesPortuguese = _appSettingsContext.GetLanguageVariantPortuguese();
            SLanguagesCatalan = _appSettingsContext.GetLanguageVariantCatalan();
        }
        /// <summary>
        /// Ignored while state is being applied; exceptions from the request itself are caught
        /// inside ChangeStartupTaskAsync.
        /// </summary>
        private async void EnableStartUpHandler()
        {
            if (_isApplyingSettingsState)
            {
                return;
            }

            await ChangeStartupTaskAsync(true);
        }
        /// <summary>
        /// Makes the request, then re-reads the real state rather than trusting the user's choice.
        /// For example, enabling while the user has blocked it in Windows returns DisabledByUser,
        /// so CheckStartupTask sets the toggle and stored setting back to false.
        /// </summary>
        private async Task ChangeStartupTaskAsync(bool enabled)
        {
            if (_isChangingStartupTask)
            {
                return;
            }

            _isChangingStartupTask = true;
            try
            {
                // The value is sent as lowercase "true" or "false".
                _analytics.TrackEvent("toggled_app_startup", "settings", "user", "", enabled.ToString().ToLowerInvariant());
                var startupTask = await _brandSpecificMethods.GetStartupTaskAsync();
                if (enabled)
                {
                    var result = await startupTask.RequestEnableAsync();
                    Logger.Info($"result of changing : ${result}");
                    // DisabledByUser is logged as information only, since the app cannot override
                    // it; any other state except Enabled is logged as an error.
                    if (result == StartupTaskState.DisabledByUser)
                    {
                        Logger.Info("StartUp Task is disabled by user in Windows settings");
                    }
                    else if (result != StartupTaskState.Enabled)
                    {
                        Logger.Error("StartUp Task failed to enable");
                    }
                }
                else
                {
                    startupTask.Disable();
                }

                // Both branches end here, so the toggle always reflects what the system reports
                // after the request.
                await CheckStartupTask();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Failed to {(enabled ? "enable" : "disable")} startup task.");
                // On any failure the toggle and stored setting return to the last confirmed value.
                RestoreOpenOnSystemStartState();
            }
            finally
            {
                // Runs on success or failure, so a thrown request never leaves further startup
                // changes blocked.
                _isChangingStartupTask = false;
            }
        }
        private async void DisableStartUpHandler()
        {
            if (_isApplyingSettingsState)
            {
                return;
            }

            await ChangeStartupTaskAsync(false);
        }
        /// <summary>
        /// Callback for PackageUpdaterImpl.CheckForUpdate: it always hides progress and refreshes
        /// the timestamp, then picks one visibility set per result. UpToDate shows the no-update
        /// text and keeps the check button; Available and Required show the update prompt and hide
        /// the check button; Unknown and Error show the failure text and hide the timestamp.
        /// </summary>
        private void UpdateCheckResult(UpdateAvailability availability, string message)
        {
            UpdateCheckInProgressVisibility = Visibility.Collapsed;

            RefreshUpdateCheckTimestamp();

            switch (availability)
            {
                case UpdateAvailability.UpToDate:
                    {
                        // Hidden rather than Collapsed keeps the element's layout space reserved.
                        UpdateAvailableVisibility = Visibility.Hidden;
                        NoUpdateVisibility = Visibility.Visible;
                        UpdateCheckFailedVisibility = Visibility.Collapsed;
                        UpdateCheckTimestampVisibility = Visibility.Visible;
                        CheckForUpdateVisibility = Visibility.Visible;
                        break;
                    }
                case UpdateAvailability.Available:
                case UpdateAvailability.Required:
                    {
                        UpdateAvailableVisibility = Visibility.Visible;
                        NoUpdateVisibility = Visibility.Collapsed;
                        UpdateCheckFailedVisibility = Visibility.Collapsed;
                        UpdateCheckTimestampVisibility = Visibility.Visible;
                        CheckForUpdateVisibility = Visibility.Collapsed;
                        break;
                    }
                case UpdateAvailability.Unknown:
                case UpdateAvailability.Error:
                    {
                        UpdateAvailableVisibility = Visibility.Collapsed;
                        NoUpdateVisibility = Visibility.Collapsed;
                        UpdateCheckFailedVisibility = Visibility.Visible;
                        UpdateCheckTimestampVisibility = Visibility.Collapsed;
                        CheckForUpdateVisibility = Visibility.Visible;
                        break;
                    }
            }
        }

        [RelayCommand]
        private void OpenAccountSettings()
        {
            _openAccountDetails();
        }

        /// <summary>
        /// Clears earlier result text with Hidden, which keeps layout stable, and shows progress
        /// before starting; the outcome arrives later through UpdateCheckResult.
        /// </summary>
        [RelayCommand]
        private void CheckForUpdate()
        {
            NoUpdateVisibility = Visibility.Hidden;
            UpdateCheckInProgressVisibility = Visibility.Visible;
            UpdateCheckFailedVisibility = Visibility.Hidden;

            PackageUpdaterImpl.CheckForUpdate(UpdateCheckResult);
        }

        [RelayCommand]
        private void ApplyUpdate()
        {
            _analytics.TrackEvent("clicked_check_updates", "settings", "user");
            // The restart flag is set before the update delegate runs.
            Flags.RestartApplication = true;
            _applyUpdate.Invoke();
        }
        /// <summary>
        /// Enabled and EnabledByPolicy count as on, the three disabled states as off; any other
        /// value is logged and treated as off but still applied. An exception leaves the last
        /// confirmed value in place instead.
        /// </summary>
        private async Task CheckStartupTask()
        {
            try
            {
                var startupTask = await _brandSpecificMethods.GetStartupTaskAsync();
                var isOpenOnSystemStart = false;
                switch (startupTask.State)
                {
                    case StartupTaskState.Enabled:
                    case StartupTaskState.EnabledByPolicy:
                        isOpenOnSystemStart = true;
                        break;
                    case StartupTaskState.Disabled:
                    case StartupTaskState.DisabledByUser:
                    case StartupTaskState.DisabledByPolicy:
                        break;
                    default:
                        Logger.Error("failed to get StartUp-Task status");
                        break;
                }

                ApplyConfirmedOpenOnSystemStartState(isOpenOnSystemStart);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to get StartUp-Task status.");
                RestoreOpenOnSystemStartState();
            }
        }

        /// <summary>
        /// The rollback value is updated first; the property is then set under the guard, so
        /// OnIsOpenOnSysStartChanged returns early instead of issuing another startup request,
        /// which would otherwise loop.
        /// </summary>
        private void ApplyConfirmedOpenOnSystemStartState(bool isOpenOnSystemStart)
        {
            _lastConfirmedIsOpenOnSysStart = isOpenOnSystemStart;
            ApplySettingsState(() =>
            {
                IsOpenOnSysStart = isOpenOnSystemStart;
                _appSettingsContext.SetOpenOnSystemStart(isOpenOnSystemStart);
            });
        }

        /// <summary>
        /// Same guarded write as ApplyConfirmedOpenOnSystemStartState, but with the stored rollback
        /// value; both the toggle and the stored setting are rolled back.
        /// </summary>
        private void RestoreOpenOnSystemStartState()
        {
            ApplySettingsState(() =>
            {
                IsOpenOnSysStart = _lastConfirmedIsOpenOnSysStart;
                _appSettingsContext.SetOpenOnSystemStart(_lastConfirmedIsOpenOnSysStart);
            });
        }

        /// <summary>
        /// Skips the write during programmatic updates, so loading values never writes them back.
        /// </summary>
        private void PersistSettingChange(Action persist)
        {
            if (_isApplyingSettingsState)
            {
                return;
            }

            persist();
        }

        /// <summary>
        /// The finally clears the flag even if the action throws; otherwise every later user edit
        /// would be silently ignored.
        /// </summary>
        private void ApplySettingsState(Action update)
        {
            _isApplyingSettingsState = true;
            try
            {
                update();
            }
            finally
            {
                _isApplyingSettingsState = false;
            }
        }
        /// <summary>
        /// Runs after IsOpenOnSysStart changes. Because it is async void, this catch keeps a
        /// failure from escaping as an unhandled exception and restores the last confirmed state.
        /// </summary>
        async partial void OnIsOpenOnSysStartChanged(bool value)
        {
            if (_isApplyingSettingsState)
            {
                return;
            }
            try
            {
                await ChangeStartupTaskAsync(value);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unhandled failure while changing startup task.");
                RestoreOpenOnSystemStartState();
            }
        }
        /// <summary>
        /// Ignored during programmatic loads; a null selection or an empty id is skipped, so a
        /// cleared combo box does not overwrite the stored choice.
        /// </summary>
        [RelayCommand]
        public void MotherTongueSelectionChanged()
        {
            if (!_isApplyingSettingsState)
            {
                if (!string.IsNullOrEmpty(SMotherTongue?.LanguageId))
                {
                    _appSettingsContext.SetMotherTongue(SMotherTongue.LanguageId);
                }
            }
        }
        /// <summary>
        /// The variant handlers follow the same pattern but persist LanguageVariantId instead of
        /// LanguageId.
        /// </summary>
        [RelayCommand]
        public void LanguageVariantEnglishSelectionChanged()
        {
            if (!_isApplyingSettingsState)
            {
                if (!string.IsNullOrEmpty(SLanguagesEnglish?.LanguageVariantId))
                {
                    _appSettingsContext.SetLanguageVariantEnglish(SLanguagesEnglish.LanguageVariantId);
                }
            }
        }
        [RelayCommand]
        public void LanguageVariantGermanSelectionChanged()
        {
            if (!_isApplyingSettingsState)
            {
                if (!string.IsNullOrEmpty(SLanguagesGerman?.LanguageVariantId))
                {
                    _appSettingsContext.SetLanguageVariantGerman(SLanguagesGerman.LanguageVariantId);
                }
            }
        }
        [RelayCommand]
        public void LanguageVariantPortugueseSelectionChanged()
        {
            if (!_isApplyingSettingsState)
            {
                if (!string.IsNullOrEmpty(SLanguagesPortuguese?.LanguageVariantId))
                {
                    _appSettingsContext.SetLanguageVariantPortuguese(SLanguagesPortuguese.LanguageVariantId);
                }
            }
        }
        [RelayCommand]
        public void LanguageVariantCatalanSelectionChanged()
        {
            if (!_isApplyingSettingsState)
            {
                if (!string.IsNullOrEmpty(SLanguagesCatalan?.LanguageVariantId))
                {
                    _appSettingsContext.SetLanguageVariantCatalan(SLanguagesCatalan.LanguageVariantId);
                }
            }
        }
        [RelayCommand]
        private void UpdateUseOnlyPreferredLanguages()
        {
            // Persists the current bound value of UseOnlyPreferredLanguages.
            PersistSettingChange(() => _appSettingsContext.SetOnlyUsePreferredLanguages(UseOnlyPreferredLanguages));
        }

        /// <summary>
        /// Does nothing in Galvavio, during programmatic loads, or with no selection. The key is
        /// always saved and tracked, but it is registered only while the hotkey is enabled; Remove
        /// runs before EnableHotKey so the old combination is released first.
        /// </summary>
        public void ChangeUserEditorShortcutKey()
        {
            if (Flags.IsGalvavio || _isApplyingSettingsState || SelectedHotKey is null)
            {
                return;
            }

            _analytics.TrackEvent("shortcut_changed", "settings", "user", "", SelectedHotKey.Description);
            _appSettingsContext.SetEditorShortcut(SelectedHotKey);

            if (!IsHotKeyEnabled)
            {
                return;
            }

            _hotKeyManager.Remove();
            _hotKeyManager.EnableHotKey(SelectedHotKey);
        }
        /// <summary>
        /// Enabling reads the key back from settings rather than from SelectedHotKey; these match
        /// because ChangeUserEditorShortcutKey saves every accepted selection.
        /// </summary>
        [RelayCommand]
        private void ChangeUserEditorShortcut()
        {
            if (Flags.IsGalvavio)
            {
                return;
            }

            if (_isApplyingSettingsState)
            {
                return;
            }

            _appSettingsContext.SetEditorShortcutEnabled(IsHotKeyEnabled);
            if (IsHotKeyEnabled)
            {
                _hotKeyManager.EnableHotKey(_appSettingsContext.GetEditorShortcutKey());
            }
            else
            {
                _hotKeyManager.Remove();
            }

            // bool.ToString sends "True" or "False", capitalized, unlike the lowercase value in
            // the startup event.
            _analytics.TrackEvent("toggled_editor_shortcut", "settings", "user", "", IsHotKeyEnabled.ToString());
        }
        [RelayCommand]
        private void ChangeHideWindowOnStartup()
        {
            // Returns during programmatic loads, so the initial value is neither written back nor
            // tracked.
            if (_isApplyingSettingsState)
            {
                return;
            }

            Logger.Trace($"Hide window on startup state changed to: {IsHideWindowOnStartupToggled}");

            _appSettingsContext.SetHideWindowOnStartup(IsHideWindowOnStartupToggled);

            _analytics.TrackEvent("toggled_hide_window_on_startup", "settings", "user", "", IsHideWindowOnStartupToggled.ToString());
        }

        /// <summary>
        /// Detaches the handler attached in the constructor, so the user-context service no longer
        /// refreshes this instance's banner.
        /// </summary>
        public void Dispose()
        {
            _userContext.UseContextChanged -= OnUserContextChanged;
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
