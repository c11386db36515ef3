/*
 * A WPF window that registers itself with a z-order manager as a non-topmost overlay and gives its
 * view model a callback that reports the window's screen bounds. The constructor wires the data
 * context, the callback and the registration. Visibility changes and source initialization ask the
 * manager to refresh ordering, and closing unregisters the window and clears the callback.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using DraleDex.ViewModels.AssistantSidebar;
using DraleDex.WindowsApi.ZOrderManager;

namespace GalvaVio.View.AssistantSidebar;

/// <summary>
/// Window for the Assistant Sidebar component.
/// </summary>
public partial class AssistantSidebar : Window, IManagedOverlay
{
    private readonly IZOrderManager _zOrderManager;
    private readonly AssistantSidebarViewModel _viewModel;

    /// <summary>
    /// Window handle for positioning the sidebar.
    /// </summary>
    public nint WindowHandle => new WindowInteropHelper(this).Handle;

    /// <summary>
    /// Unique identifier for this overlay.
    /// </summary>
    public string OverlayId => "Sidebar";

    /// <summary>
    /// The sidebar is not topmost.
    /// </summary>
    public bool IsTopmost => false;

    /// <summary>
    /// Registration happens before the native handle exists, so WindowHandle reads zero until
    /// source initialization.
    /// </summary>
    public AssistantSidebar(AssistantSidebarViewModel viewModel, IZOrderManager zOrderManager)
    {
        InitializeComponent();
        this._viewModel = viewModel;
        this.DataContext = viewModel;

        // Initialize the positioning callback for the TextFields offscreen check
        viewModel.RequestBoundingRectangle = GetBoundingRectangle;

        this._zOrderManager = zOrderManager;
        this._zOrderManager.RegisterOverlay(this);

        IsVisibleChanged += (_, _) => _zOrderManager.RefreshZOrder();
        Closed += OnClosed;
    }

    private Rectangle GetBoundingRectangle()
    {
        // The callback may run on any thread; Send priority makes the caller block until the UI
        // thread returns the rectangle.
        if (!Dispatcher.CheckAccess())
            return Dispatcher.Invoke(GetBoundingRectangle, System.Windows.Threading.DispatcherPriority.Send);

        // An empty rectangle stands for a hidden or minimized sidebar.
        if (!IsVisible || WindowState == WindowState.Minimized)
            return Rectangle.Empty;

        // ActualWidth is 0 before layout, so Width is used, which is NaN when auto-sized and then
        // rejected below.
        double w = ActualWidth > 0 ? ActualWidth : Width;
        double h = ActualHeight > 0 ? ActualHeight : Height;

        if (double.IsNaN(w) || double.IsNaN(h) || w <= 0 || h <= 0)
            return Rectangle.Empty;

        // PointToScreen maps device-independent units to screen pixels; at 150% scaling, a width
        // of 300 becomes 450.
        var topLeft = PointToScreen(new System.Windows.Point(0, 0));
        var bottomRight = PointToScreen(new System.Windows.Point(w, h));

        int left = (int)Math.Round(topLeft.X);
        int top = (int)Math.Round(topLeft.Y);
        int width = (int)Math.Round(bottomRight.X - topLeft.X);
        int height = (int)Math.Round(bottomRight.Y - topLeft.Y);

        return new Rectangle(left, top, width, height);
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // The handle now exists, so ordering is refreshed.
        _zOrderManager.RefreshZOrder();
    }

    private void OnClosed(object sender, EventArgs e)
    {
        // Unregister from z-order management
        this._zOrderManager.UnregisterOverlay(this);

        // Clear the callback
        _viewModel.RequestBoundingRectangle = null;

        Closed -= OnClosed;
    }
}
