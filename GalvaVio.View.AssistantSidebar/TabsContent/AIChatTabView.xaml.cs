using System.Windows;
using System.Windows.Controls;
using DraleDex.ViewModels.AssistantSidebar.Components.TabsContent;

namespace GalvaVio.View.AssistantSidebar.TabsContent
{
    /// <summary>
    /// The sidebar's AI chat tab. The tab control keeps only the selected tab loaded, so the tab
    /// takes the chat web view over from the host app while it is loaded and gives it back when unloaded.
    /// </summary>
    public partial class AIChatTabView : UserControl
    {
        private AIChatTabContentViewModel? _viewModel;

        public AIChatTabView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as AIChatTabContentViewModel;
            if (_viewModel != null)
                await _viewModel.AiChat.ClaimWebViewAsync(this, WebViewHost);
        }

        private async void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
                await _viewModel.AiChat.ReleaseWebViewAsync(this, WebViewHost);
            _viewModel = null;
        }
    }
}
