/*
 * Declares the native calls used by the window and the entry point: user32 functions to find a
 * window and send it a message, to read and edit a window's system menu, and a function from a
 * bundled native library that reports whether a package family is installed.
 */
using System;
using System.Runtime.InteropServices;

namespace evnedor.WPF.BatterySaver.Utility
{
    class PinvokeHelper
    {
        [DllImport("user32.dll", EntryPoint="FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint="SendMessage")]
        public static extern int SendMessage(IntPtr hWnd,int Msg,int wParam,int lParam);

        /// <summary>
        /// MF_BYPOSITION makes RemoveMenu treat its index as a position rather than a command id.
        /// </summary>
        public const int MF_BYPOSITION = 0x0400;
        public const int MF_DISABLED = 0x00000002;
        [DllImport("user32.dll", EntryPoint = "GetSystemMenu")]
        public static extern IntPtr GetSystemMenu(IntPtr hwnd, int revert);

        [DllImport("user32.dll", EntryPoint = "GetMenuItemCount")]
        public static extern int GetMenuItemCount(IntPtr hmenu);

        [DllImport("user32.dll", EntryPoint = "RemoveMenu")]
        public static extern int RemoveMenu(IntPtr hmenu, int npos, int wflags);

        [DllImport("user32.dll", EntryPoint = "DrawMenuBar")]
        public static extern int DrawMenuBar(IntPtr hwnd);

        /// <summary>
        /// The answer comes back through isInstalled; Entry.IsUWPInstalled reads only that out
        /// value, not the uint result.
        /// </summary>
        [DllImport(@"Libraries\NaviHelper.dll", CharSet = CharSet.Unicode)]
        public static extern uint NvhIsInstalledW(string szPackageFamilyName, out bool isInstalled);
    }
}
