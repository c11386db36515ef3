using CommunityToolkit.Mvvm.ComponentModel;

namespace DraleDex.ViewModels.TrayAppWindow
{
  /// <summary>
  /// The foreground application shown in the tray window; CheckingEnabled is bound to its checking toggle.
  /// </summary>
  public partial class SupportedApplicationViewModel : ObservableObject
  {
    [ObservableProperty] private string _processName;
    [ObservableProperty] private string _applicationName;
    [ObservableProperty] private bool _checkingEnabled;
  }
}
