using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using DesktopErrorFinder.Analysis;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.WindowsApi;
using NLog;
using Application = System.Windows.Application;
using Point = System.Drawing.Point;

namespace DesktopErrorFinder.UIOverlay;

public partial class Overlay 
{
    NLog.Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly IAnalyzer _analyzer;
    public double dpi;
    
    public Overlay(IAnalyzer analyzer)
    {
        InitializeComponent();
        _analyzer = analyzer;
    }
    
    private void Window_SourceInitialized(object sender, EventArgs e)
    {
        IntPtr handle = new WindowInteropHelper(this).Handle;
        WinHook.MakeWindowTransparent(handle);
    }

    private void Overlay_OnLoaded(object sender, RoutedEventArgs e)
    {
        var handle = new WindowInteropHelper(this).Handle;
        WinHook.HideWindowFromAltTab(handle);

        Logger.Info($"Number of Screens: {System.Windows.Forms.Screen.AllScreens.Length}");
        
        _analyzer.TrackEvent("number_of_screens_",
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
        
        DpiScale source = VisualTreeHelper.GetDpi(this);
        ScreenHelper.OverlayPixelsPerInchX = source.PixelsPerInchX;
        ScreenHelper.OverlayPixelsPerInchY = source.PixelsPerInchY;
    }

    protected override void OnDpiChanged(DpiScale oldDpiScaleInfo, DpiScale newDpiScaleInfo)
    {
        ScreenHelper.OverlayPixelsPerInchX = newDpiScaleInfo.PixelsPerInchX;
        ScreenHelper.OverlayPixelsPerInchY = newDpiScaleInfo.PixelsPerInchY;
    }

    public Rectangle GetSuggPopupRect()
    {
        var hwndSource = PresentationSource.FromVisual(this.grdSuggPopup) as HwndSource;
        var handle = hwndSource.Handle;

        NativeMethods.Rect rect = new NativeMethods.Rect();
        NativeMethods.GetWindowRect(handle, ref rect);
        return rect.ToRectangle();
    }
}
