using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using DraleDex.Common.Models;
using NLog;

namespace DraleDex.WindowsApi;

/// <summary>
/// Registers the global hot key for the calling (UI) thread and calls <see cref="HotKeyDelegate"/> when it is pressed.
/// </summary>
public class HotKeyManager : IHotKeyManager, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public delegate void HotKeyDelegate();

    private const int HotKeyId = 0x4C54;

    private readonly HotKeyDelegate _hotKeyDelegate;
    private bool _registered;

    public HotKeyManager(HotKeyDelegate hotKeyDelegate)
    {
        _hotKeyDelegate = hotKeyDelegate;
        ComponentDispatcher.ThreadFilterMessage += OnThreadFilterMessage;
    }

    public void EnableHotKey(HotKey hotKey)
    {
        Remove();

        var virtualKey = (uint)KeyInterop.VirtualKeyFromKey(hotKey.Key);
        var modifiers = (uint)(hotKey.KeyModifiers | KeyModifier.NoRepeat);
        _registered = NativeMethods.RegisterHotKey(IntPtr.Zero, HotKeyId, modifiers, virtualKey);
        if (_registered)
        {
            Logger.Debug($"Hot key registered: {hotKey.Description}");
        }
        else
        {
            Logger.Warn($"Hot key {hotKey.Description} could not be registered (error {Marshal.GetLastWin32Error()}); another app may use it");
        }
    }

    public void Remove()
    {
        if (!_registered)
        {
            return;
        }

        NativeMethods.UnregisterHotKey(IntPtr.Zero, HotKeyId);
        _registered = false;
        Logger.Debug("Hot key removed");
    }

    private void OnThreadFilterMessage(ref MSG msg, ref bool handled)
    {
        if (handled || msg.message != NativeMethods.WM_HOTKEY || (int)msg.wParam != HotKeyId)
        {
            return;
        }

        try
        {
            _hotKeyDelegate();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Hot key handler failed");
        }

        handled = true;
    }

    public void Dispose()
    {
        Remove();
        ComponentDispatcher.ThreadFilterMessage -= OnThreadFilterMessage;
    }
}
