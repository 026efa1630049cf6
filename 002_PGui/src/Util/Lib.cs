/*
 * Declares the user32 PostMessage import and a RECT struct whose sequential fields follow the
 * Win32 rectangle layout.
 */
using System.Runtime.InteropServices;

namespace PGui.Util;

/// <summary>
/// The user32 calls that MainForm.WndProc needs.
/// </summary>
public static class Lib
{
    [DllImport("user32.dll")]
    public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
