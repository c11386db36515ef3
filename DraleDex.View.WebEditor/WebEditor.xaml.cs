using System.Windows;
using DraleDex.ViewModels.WebEditor;

namespace DraleDex.View.WebEditor
{
    /// <summary>
    /// WebEditor
    /// </summary>
    public partial class WebEditor : Window
    {
        public WebEditor(WebEditorViewModel viewModel)
        {
            DataContext = viewModel;
            Width = SystemParameters.PrimaryScreenWidth > 1550 ? 1550 : SystemParameters.PrimaryScreenWidth > 1400 ? 1400 : 1200;
            Height = SystemParameters.PrimaryScreenHeight > 700 ? 700 : 600;
            InitializeComponent();
            Activated += (_, _) => viewModel.ActivatedCommand.Execute(null);
            // The view model's one WebView2 goes to the next editor window, so a closed one lets it go
            Closed += (_, _) => ClearValue(ContentProperty);
            IsKeyboardFocusedChanged += (sender, args) =>
            {
                if ((bool)args.NewValue)
                {
                    viewModel.webView.Focus();
                }
            };
        }
    }
}
