/*
 * Defines the settings window, which binds to its view model. It passes the settings store to the
 * multi-select combo box and handles the minimize and maximize buttons. It also limits numeric
 * text boxes to digits.
 */
using DesktopErrorFinder.AppSettings;
using DesktopErrorFinder.UIOverlay.ViewModels;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace DesktopErrorFinder.UIOverlay.CustomWindow;

/// <summary>
/// Interaction logic for AppSetting.xaml
/// </summary>
public partial class AppSetting : Window
{
    public AppSettingViewModel _viewModel;

    public AppSetting(AppSettingViewModel viewModel, IAppSettings appSettingsContext)
    {
        _viewModel = viewModel;
        InitializeComponent();
        DataContext = _viewModel;
        ucMultiSelectComboBox._appSettingsContext = appSettingsContext;
        MinimizeButton.Click += (s, e) => WindowState = WindowState.Minimized;
        MaximizeButton.Click += MaximizeButton_Click;
        // ??= keeps any close action already set, so the view model closes this window only when
        // nothing else handled closing.
        _viewModel.CloseAction ??= () =>
        {
            Close();
        };
    }
    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Any run of non-digits marks the input as handled, which drops it. For example, "4a" is
        // rejected and "42" is let through.
        Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
        e.Handled = regex.IsMatch(e.Text);
    }
    private void MaximizeButton_Click(object s, RoutedEventArgs e)
    {
        WindowState = (WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
    }
}
