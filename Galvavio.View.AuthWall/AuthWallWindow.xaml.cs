/*
 * Hosts a WPF window bound to the given view model. Closes the user starts are reported back to
 * the view model, ones it requests are not, and after closing the window unhooks and disposes it.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using DraleDex.ViewModels.AuthWall;

namespace Galvavio.View.AuthWall;

public partial class AuthWallWindow : Window
{
    private readonly AuthWallViewModel _viewModel;
    /// <summary>
    /// Set before a close the view model requests, so OnWindowClosing does not report that close
    /// back.
    /// </summary>
    private bool _closingProgrammatically;

    public AuthWallWindow(AuthWallViewModel authWallViewModel)
    {
        InitializeComponent();

        _viewModel = authWallViewModel;
        DataContext = authWallViewModel;

        authWallViewModel.OnRequestClose += OnRequestClose;
        Closing += OnWindowClosing;
        Closed += OnWindowClosed;
        Loaded += async (_, _) => await BringToFront();
    }

    private async Task BringToFront()
    {
        Topmost = true;
        // Keeping Topmost on for 100 ms lifts the window above others, then clearing it stops the
        // window staying pinned on top.
        await Task.Delay(100);
        Topmost = false;
    }

    private void CloseProgrammatically()
    {
        _closingProgrammatically = true;
        Window.GetWindow(this).Close();
    }

    private void OnRequestClose(object? sender, EventArgs e) =>
        CloseProgrammatically();

    private void OnWindowClosing(object? sender, CancelEventArgs e)
    {
        if (!_closingProgrammatically)
            _viewModel.OnWindowClosing();
    }

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        _viewModel.OnRequestClose -= OnRequestClose;
        _viewModel.Dispose();
    }
}
