using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using DraleDex.Threading;
using NLog;
using Windows.Win32;

namespace DraleDex.Hooks;

/// <summary>
/// Global low-level mouse hook (WH_MOUSE_LL). It hands mouse moves (at most one per <see cref="MouseMoveThrottleMs"/>)
/// and button events to its <see cref="Listener"/>, and swallows a left click that
/// <see cref="UnderlineClickInterceptor"/> says lands on an underline. The hook is installed while a listener is set,
/// on its own thread whose message loop runs the hook callback.
/// </summary>
public class MouseHook : IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private const int WH_MOUSE_LL = 14;
    public const int WM_MOUSEMOVE = 0x0200;
    public const int WM_LBUTTONDOWN = 0x0201;
    public const int WM_LBUTTONUP = 0x0202;

    private delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

    [StructLayout(LayoutKind.Sequential)]
    private struct MSLLHOOKSTRUCT
    {
        public int X;
        public int Y;
        public uint MouseData;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, uint dwThreadId);

    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetModuleHandle(string? lpModuleName);

    private readonly UnderlineClickInterceptor _clickInterceptor;
    private readonly IWorkerThread _hookThread;
    private readonly LowLevelMouseProc _hookProc;
    private readonly object _sync = new();
    private UnhookWindowsHookExSafeHandle? _hookHandle;
    private IMouseHookListener? _listener;
    private long _lastMoveTicks;
    private bool _swallowNextLeftUp;

    /// <summary>
    /// Mouse moves closer together than this are not handed on (50 ms ≈ 20 updates per second).
    /// </summary>
    public int MouseMoveThrottleMs { get; set; } = 50;

    /// <summary>
    /// Setting a listener installs the hook; setting null removes it.
    /// </summary>
    public IMouseHookListener? Listener
    {
        get => _listener;
        set
        {
            _listener = value;
            if (value != null)
            {
                Install();
            }
            else
            {
                Uninstall();
            }
        }
    }

    public MouseHook(UnderlineClickInterceptor clickInterceptor)
    {
        _clickInterceptor = clickInterceptor;
        _hookProc = HookCallback;
        _hookThread = WorkerThreadFactory.GetThread("MouseHookThread", ApartmentState.STA);
    }

    private void Install()
    {
        _hookThread.Run(() =>
        {
            lock (_sync)
            {
                if (_hookHandle is { IsInvalid: false })
                {
                    return;
                }

                using var module = Process.GetCurrentProcess().MainModule;
                var handle = SetWindowsHookEx(WH_MOUSE_LL, _hookProc, GetModuleHandle(module?.ModuleName), 0);
                if (handle == IntPtr.Zero)
                {
                    Logger.Error($"Installing the mouse hook failed (error {Marshal.GetLastWin32Error()})");
                    return;
                }

                _hookHandle = new UnhookWindowsHookExSafeHandle(handle);
                Logger.Debug("Mouse hook installed");
            }
        });
    }

    private void Uninstall()
    {
        _hookThread.Run(() =>
        {
            lock (_sync)
            {
                _hookHandle?.Dispose();
                _hookHandle = null;
            }
        });
    }

    private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        if (nCode < 0)
        {
            return CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
        }

        try
        {
            var message = (int)wParam;
            var data = Marshal.PtrToStructure<MSLLHOOKSTRUCT>(lParam);
            var point = new Point(data.X, data.Y);

            if (message == WM_MOUSEMOVE)
            {
                var now = Environment.TickCount64;
                if (now - Interlocked.Read(ref _lastMoveTicks) < MouseMoveThrottleMs)
                {
                    return CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
                }

                Interlocked.Exchange(ref _lastMoveTicks, now);
            }

            var swallow = false;
            if (message == WM_LBUTTONDOWN)
            {
                swallow = _clickInterceptor.ShouldSwallowClick(point);
                _swallowNextLeftUp = swallow;
            }
            else if (message == WM_LBUTTONUP && _swallowNextLeftUp)
            {
                // The button-up that belongs to a swallowed button-down is swallowed too.
                _swallowNextLeftUp = false;
                swallow = true;
            }

            Notify(message, point);

            if (swallow)
            {
                return 1;
            }
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, "Mouse hook callback failed");
        }

        return CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
    }

    /// <summary>
    /// The listener runs off the hook thread: Windows drops a low-level hook that answers too slowly.
    /// </summary>
    private void Notify(int message, Point point)
    {
        var listener = _listener;
        if (listener == null)
        {
            return;
        }

        ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                listener.OnMouseEvent(message, point);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Mouse hook listener failed");
            }
        });
    }

    public void Dispose()
    {
        _listener = null;
        Uninstall();
        GC.SuppressFinalize(this);
    }
}
