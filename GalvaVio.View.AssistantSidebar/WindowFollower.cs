using System;
using DraleDex.Hooks;
using DraleDex.UIAccess.Hooks;

namespace GalvaVio.View.AssistantSidebar
{
    /// <summary>
    /// Follows the window the side panel is docked to through WinEvent hooks on its thread:
    /// reports each move or resize, and its closing or minimizing (true when minimized).
    /// Start and Stop run on the UI thread, which pumps the hooks' messages.
    /// </summary>
    public sealed class WindowFollower : IDisposable
    {
        private const uint EVENT_SYSTEM_MINIMIZESTART = 0x0016;
        private const uint EVENT_OBJECT_DESTROY = 0x8001;
        private const uint EVENT_OBJECT_LOCATIONCHANGE = 0x800B;

        private IntPtr[] _hooks = [];
        private nint _target;
        private Action? _onMoved;
        private Action<bool>? _onClosed;

        public bool Start(nint target, Action onMoved, Action<bool> onClosed)
        {
            Stop();
            _target = target;
            _onMoved = onMoved;
            _onClosed = onClosed;

            var processId = WinHook.GetWindowThreadProcessId(target);
            var threadId = WinHook.GetWindowThread(target);
            _hooks = WinHook.WinEventHook(
            [
                new WinHookEvent((NativeMethods.SWEH_Events)EVENT_SYSTEM_MINIMIZESTART),
                new WinHookEvent((NativeMethods.SWEH_Events)EVENT_OBJECT_DESTROY),
                new WinHookEvent((NativeMethods.SWEH_Events)EVENT_OBJECT_LOCATIONCHANGE)
            ], OnWinEvent, processId, threadId);

            return Array.TrueForAll(_hooks, hook => hook != IntPtr.Zero);
        }

        private void OnWinEvent(IntPtr hook, NativeMethods.SWEH_Events eventType, IntPtr hwnd, NativeMethods.SWEH_ObjectId idObject,
            long idChild, uint thread, uint time)
        {
            if (hwnd != _target || idObject != NativeMethods.SWEH_ObjectId.OBJID_WINDOW || idChild != 0)
                return;

            switch ((uint)eventType)
            {
                case EVENT_OBJECT_LOCATIONCHANGE:
                    _onMoved?.Invoke();
                    break;
                case EVENT_SYSTEM_MINIMIZESTART:
                    _onClosed?.Invoke(true);
                    break;
                case EVENT_OBJECT_DESTROY:
                    _onClosed?.Invoke(false);
                    break;
            }
        }

        public void Stop()
        {
            foreach (var hook in _hooks)
                WinHook.WinEventUnhook(hook);

            _hooks = [];
            _target = nint.Zero;
            _onMoved = null;
            _onClosed = null;
        }

        public void Dispose() => Stop();
    }
}
