using DraleDex.UIAccess.Hooks;

namespace DraleDex.Hooks;

/// <summary>
/// One range of WinEvents for <see cref="WinHook.WinEventHook(WinHookEvent[], WinHook.WinEventDelegate)"/>;
/// a single event is a range of one.
/// </summary>
public class WinHookEvent
{
    public NativeMethods.SWEH_Events EventMin { get; }
    public NativeMethods.SWEH_Events EventMax { get; }

    public WinHookEvent(NativeMethods.SWEH_Events winEvent) : this(winEvent, winEvent)
    {
    }

    public WinHookEvent(NativeMethods.SWEH_Events eventMin, NativeMethods.SWEH_Events eventMax)
    {
        EventMin = eventMin;
        EventMax = eventMax;
    }
}
