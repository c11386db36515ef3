/*
 * Code-behind for a transparent overlay window that shows error, recommendation and toolbox cards
 * as popups. It gives each popup its own view model as data context. It hands the overlay
 * controller callbacks that report each card's screen rectangle. It registers the window with a
 * z-order manager that refreshes on request and unregisters when the window closes. Loading hides
 * the window from Alt-Tab, logs and reports the monitor setup, and publishes the window's DPI to
 * shared static ScreenHelper values.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.ViewModels.Overlay;
using DraleDex.ViewModels.Overlay.ErrorCard;
using DraleDex.ViewModels.Overlay.RecommendationCard;
using DraleDex.ViewModels.Overlay.ToolboxCardViewModel;
using DraleDex.WindowsApi;
using DraleDex.WindowsApi.ZOrderManager;
using NLog;

namespace DraleDex.View.Overlay;

public partial class Overlay : IManagedOverlay
{
    NLog.Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly IAnalytics _analytics;
    private readonly IZOrderManager _zOrderManager;
    public double dpi;

    /// <summary>
    /// A new helper is built on each read; the handle stays zero until the window's native source
    /// has been created.
    /// </summary>
    public IntPtr WindowHandle => new WindowInteropHelper(this).Handle;
    public string OverlayId => "Overlay";

    public Overlay(IOverlayOps overlayOps, IErrorCardOps errorCardOps, IRecCardOps recCardOps, IToolboxCardOps toolboxCardOps,
        IZOrderManager zOrderManager, IAnalytics analytics)
    {
        InitializeComponent();
        _analytics = analytics;
        DataContext = overlayOps;
        ErrorCardPopup.DataContext = errorCardOps;
        RecommendationCardPopup.DataContext = recCardOps;
        ToolboxCardPopup.DataContext = toolboxCardOps;

        // The controller asks for the cards' screen rectangles to tell clicks on a card from clicks beside it.
        overlayOps.RequestErrorCardBoundingRectangle = () => GetPopupRect(ErrorCardPopup);
        overlayOps.RequestRecommendationCardBoundingRectangle = () => GetPopupRect(RecommendationCardPopup);
        overlayOps.RequestToolboxCardBoundingRectangle = () => GetPopupRect(ToolboxCardPopup);
        // The drop-down list is the ComboBox template's "PART_Popup" part; if the template is not
        // applied or lacks that part, the cast gives null and the rectangle is empty.
        overlayOps.RequestToolboxDropDownBoundingRectangle = () =>
            GetPopupRect(ToolboxCardView.ToolboxComboBox.Template?.FindName("PART_Popup", ToolboxCardView.ToolboxComboBox) as Popup);

        _zOrderManager = zOrderManager;
        _zOrderManager.RegisterOverlay(this);
        // The controller can ask for a restack at any time; the manager decides the order among
        // registered overlays.
        overlayOps.EnsureOverlayIsTopmost += () => _zOrderManager.RefreshZOrder();
        // Unregistering on Closed stops the manager from restacking a window that no longer
        // exists.
        Closed += (_, _) => _zOrderManager.UnregisterOverlay(this);
    }
    
    private void Window_SourceInitialized(object sender, EventArgs e)
    {
        IntPtr handle = new WindowInteropHelper(this).Handle;
        // SourceInitialized is the first point at which the native handle exists, so the style
        // change applies before the window is shown.
        WindowTools.MakeWindowTransparent(handle);
    }

    private void Overlay_OnLoaded(object sender, RoutedEventArgs e)
    {
        var handle = new WindowInteropHelper(this).Handle;
        WindowTools.HideWindowFromAltTab(handle);

        Logger.Info($"Number of Screens: {System.Windows.Forms.Screen.AllScreens.Length}");
        
        _analytics.TrackEvent("number_of_screens_",
            "",
            System.Windows.Forms.Screen.AllScreens.Length.ToString(),
            "",
            "");
        
        int screenNumber = 1;
        foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
        {
            Logger.Info($"Screen {screenNumber} details: {screen}");
            screenNumber++;
        }

        Logger.Info($"Current Screen from control: {System.Windows.Forms.Screen.FromHandle(Process.GetCurrentProcess().MainWindowHandle)}");
        
        // Other code reads these static values; OnDpiChanged keeps them current when the window
        // moves to a monitor with another scale.
        DpiScale source = VisualTreeHelper.GetDpi(this);
        ScreenHelper.OverlayPixelsPerInchX = source.PixelsPerInchX;
        ScreenHelper.OverlayPixelsPerInchY = source.PixelsPerInchY;
    }

    protected override void OnDpiChanged(DpiScale oldDpiScaleInfo, DpiScale newDpiScaleInfo)
    {
        ScreenHelper.OverlayPixelsPerInchX = newDpiScaleInfo.PixelsPerInchX;
        ScreenHelper.OverlayPixelsPerInchY = newDpiScaleInfo.PixelsPerInchY;
    }

    /// <summary>
    /// Screen rectangle of an open popup's window; empty while it is closed.
    /// </summary>
    public Rectangle GetPopupRect(Popup? popup)
    {
        // The controller's callbacks may run off the UI thread; popups belong to the dispatcher,
        // so the call is re-run there synchronously.
        if (!Dispatcher.CheckAccess())
            return Dispatcher.Invoke(() => GetPopupRect(popup));

        if (popup == null || !popup.IsOpen || popup.Child == null)
            return Rectangle.Empty;

        // An open popup is hosted in its own native window, so that window's bounds give the
        // card's screen rectangle.
        var hwndSource = PresentationSource.FromVisual(popup.Child) as HwndSource;
        if (hwndSource == null)
            return Rectangle.Empty;

        NativeMethods.Rect rect = new NativeMethods.Rect();
        NativeMethods.GetWindowRect(hwndSource.Handle, ref rect);
        return rect.ToRectangle();
    }
}
