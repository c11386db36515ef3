/*
 * Declares copies of the Win32 WINDOWPLACEMENT, POINT and RECT structures, laid out sequentially
 * so the field order matches the native definitions and the structs can be marshalled to and from
 * window-placement calls.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using DraleDex.Common.Models.AssistantSidebar;
using DraleDex.WindowsApi;
using DraleDex.WindowsApi.Models;

namespace GalvaVio.View.AssistantSidebar
{
    /// <summary>
    /// Win32 window placement structure used by the Assistant Sidebar's window interop.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Win32 expects this to hold the structure's byte size, such as
        /// Marshal.SizeOf&lt;WINDOWPLACEMENT&gt;(), before the struct is passed in.
        /// </summary>
        public uint length;
        public uint flags;
        public uint showCmd;
        public POINT ptMinPosition;
        public POINT ptMaxPosition;
        public RECT rcNormalPosition;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        /// <summary>
        /// Right and Bottom are edge coordinates, not a width and height.
        /// </summary>
        public int Right;
        public int Bottom;
    }
}
