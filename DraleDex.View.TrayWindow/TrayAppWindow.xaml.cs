/*
 * Code-behind for the tray popup: the constructor binds the given view model, collapses the hotkey
 * and general panels when a flag is set, and writes the brand line, while the handlers hide the
 * window on focus loss and re-anchor it to the work area's corner after every resize.
 */
using DraleDex.Common.BrandSpecific;
using DraleDex.ViewModels.TrayAppWindow;
using NLog;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace DraleDex.View.TrayWindow;

public partial class TrayAppWindow
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    [SuppressMessage("Interoperability", "CA1422:Validate platform compatibility")]
    public TrayAppWindow(TrayAppWindowViewModel viewModel, IBrandSpecificConstants brandSpecificConstants)
    {
        DataContext = viewModel;
        InitializeComponent();

        if (Common.Flags.IsGalvavio)
        {
            HotkeyInformationPanel.Visibility = Visibility.Collapsed;
            GeneralInformationPanel.Visibility = Visibility.Collapsed;
        }

        BrandName.Text = " by " + brandSpecificConstants.BrandName;

        Logger.Info("TrayAppWindow created");
    }

    #region Events
    private void TrayApp_Deactivated(object sender, EventArgs e)
    {
        // Hidden rather than closed, so the same instance can be shown again.
        Visibility = Visibility.Hidden;
    }

    private void TrayApp_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Position the window
        Left = SystemParameters.WorkArea.Right - ActualWidth;
        // Example: a 1920×1040 work area and a 300×400 window give Left 1620 and Top 640.
        Top = SystemParameters.WorkArea.Bottom - ActualHeight;
    }
    #endregion
}
