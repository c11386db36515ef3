/*
 * Moves the shared chat web view into this tab's WebViewHost while the tab is selected and its
 * window is active, and hands it back when the tab unloads. Loaded, window activation and
 * IsSelected changes all lead to ClaimAsync, which checks each of these conditions before it
 * claims.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DraleDex.ViewModels.HostApp.Components.TabContent;

namespace DraleDex.View.HostApp.TabsContent
{
    public partial class ChatTabView : UserControl
    {
        private Window? _parentWindow;
        private bool _isClaiming;
        private ChatTabContentViewModel? _viewModel;

        public ChatTabView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as ChatTabContentViewModel;
            // Refresh whenever the claim state could have changed:
            // the host window comes back to the front,
            // or this tab becomes visible.
            _viewModel?.PropertyChanged += OnViewModelPropertyChanged;

            _parentWindow = Window.GetWindow(this);
            if (_parentWindow != null)
                _parentWindow.Activated += OnParentWindowActivated;

            await ClaimAsync();
        }

        private async void OnParentWindowActivated(object? sender, EventArgs e)
        {
            // The claim is deferred to ContextIdle so it runs after pending dispatcher work.
            // InvokeAsync returns an operation whose result is the claim Task, so it needs two
            // awaits.
            await await Dispatcher.InvokeAsync(async () => await ClaimAsync(), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        private async void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChatTabContentViewModel.IsSelected))
                await ClaimAsync();
        }

        private async Task ClaimAsync()
        {
            // _isClaiming is set before the await and cleared in finally. A claim triggered while
            // another is still running returns at once, and a claim that fails does not block
            // later ones.
            if (_isClaiming) return;
            if (_viewModel == null) return;
            if (!_viewModel.IsSelected) return;
            if (_parentWindow?.IsActive != true) return;

            _isClaiming = true;
            try
            {
                await _viewModel.AiChat.ClaimWebViewAsync(this, WebViewHost);
            }
            finally
            {
                _isClaiming = false;
            }
        }

        /// <summary>
        /// Detaches from the window and the view model and releases the web view. Clearing both
        /// fields lets the next Loaded pick up the current DataContext and window.
        /// </summary>
        private async void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_parentWindow != null)
            {
                _parentWindow.Activated -= OnParentWindowActivated;
                _parentWindow = null;
            }

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                await _viewModel.AiChat.ReleaseWebViewAsync(this, WebViewHost);
                _viewModel = null;
            }
        }
    }
}
