/*
 * Hosts a hidden WebView2 that loads Core/index.html from the assembly's folder. Once its engine
 * is ready, the WebView2 is handed to the checker. The tray window hides when it loses focus and
 * moves to the bottom-right of the work area whenever its size changes.
 */
using DesktopErrorFinder.CoreChecker;
using DesktopErrorFinder.UIOverlay.ViewModels;
using Microsoft.Web.WebView2.Core;
using System.IO;
using System.Reflection;
using System.Windows;

namespace DesktopErrorFinder.UIOverlay.CustomWindow;

/// <summary>
/// Interaction logic for TrayAppWindow.xaml
/// </summary>
public partial class TrayAppWindow : Window
{
    private readonly IChecker _checker;
    private Microsoft.Web.WebView2.Wpf.WebView2 webView;

    public TrayAppWindow(TrayAppWindowViewModel viewModel, IChecker checker)
    {
        webView = new Microsoft.Web.WebView2.Wpf.WebView2();
        // The handler is attached before Source is set, and setting Source starts initialization,
        // so the completion event is not missed.
        webView.CoreWebView2InitializationCompleted += WebView_OnInitialized;
        webView.Width = 1;
        webView.Height = 1;
        webView.Visibility = Visibility.Collapsed;
        DataContext = viewModel;

        InitializeComponent();
        MainGrid.Children.Add(webView);
        _checker = checker;
        var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        var uri = new System.Uri("file:///" + folder + "/Core/index.html");
        webView.Source = uri;
    }

    private void WebView_OnInitialized(object sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        // If initialization fails, the checker never gets the WebView2 or a message receiver.
        if (e.IsSuccess)
        {
            _checker.WebView2 = webView;
            _checker.AddWebMessageReceiver();
        }
    }

    private void TrayApp_Deactivated(object sender, System.EventArgs e)
    {
        this.Visibility = Visibility.Hidden;
    }

    private void TrayApp_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // With a work area whose right edge is at 1920 and a window 300 wide, Left is 1620, so the
        // right edge meets the work area's edge.
        Left = SystemParameters.WorkArea.Right - ActualWidth;
        Top = SystemParameters.WorkArea.Bottom - ActualHeight;
    }

    internal void OpenDevTools()
    {
        // CoreWebView2 exists only after initialization completes.
        webView.CoreWebView2.OpenDevToolsWindow();
    }
}
