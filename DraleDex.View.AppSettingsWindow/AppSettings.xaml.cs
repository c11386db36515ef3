/*
 * Sets up the settings window. It binds the view model, gives the Languages tab's selector the
 * settings store it saves to, and hides the hotkey panel and its separator when Flags.IsGalvavio
 * is set.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.ViewModels.AppSettings;

namespace DraleDex.View.AppSettingsWindow;

public partial class AppSetting : Window
{
    public AppSetting(AppSettingViewModel viewModel, IAppSettings appSettingsContext)
    {
        InitializeComponent();
        AutomationProperties.SetHelpText(this, "Settings");
        DataContext = viewModel;
        // This must follow InitializeComponent, because that call creates the named tab controls
        // reached through here.
        LanguagesTabContent.ucMultiSelectComboBox._appSettingsContext = appSettingsContext;

        // A CloseAction the view model already has is kept; only a missing one is set to close
        // this window.
        viewModel.CloseAction ??= Close;
        Activated += (_, _) => viewModel.ActivatedCommand.Execute(null);

        if (Flags.IsGalvavio)
        {
            GeneralTabContent.HotKeyPanel.Visibility = Visibility.Collapsed;
            GeneralTabContent.HotKeyPanelSeparator.Visibility = Visibility.Collapsed;
        }
    }
}
