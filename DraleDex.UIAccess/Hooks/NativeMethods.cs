/*
 * WinEvent constants for the window-event hooks (SetWinEventHook event ids and object ids).
 * The two OBJECT_SCROLLING values span the window's scroll start to its content-scrolled event, so one
 * range reports both the start of a scroll-bar drag and each scroll of the content.
 */
namespace DraleDex.UIAccess.Hooks;

public static class NativeMethods
{
    public enum SWEH_Events : uint
    {
        EVENT_SYSTEM_FOREGROUND = 0x0003,
        EVENT_SYSTEM_MOVESIZESTART = 0x000A,
        EVENT_SYSTEM_MOVESIZEEND = 0x000B,
        EVENT_SYSTEM_SCROLLINGSTART = 0x0012,
        EVENT_SYSTEM_SCROLLINGEND = 0x0013,
        EVENT_OBJECT_FOCUS = 0x8005,
        EVENT_OBJECT_CONTENTSCROLLED = 0x8015,
        EVENT_OBJECT_SCROLLINGSTART = EVENT_SYSTEM_SCROLLINGSTART,
        EVENT_OBJECT_SCROLLINGEND = EVENT_OBJECT_CONTENTSCROLLED,
    }

    public enum SWEH_ObjectId : int
    {
        OBJID_WINDOW = 0,
    }
}
