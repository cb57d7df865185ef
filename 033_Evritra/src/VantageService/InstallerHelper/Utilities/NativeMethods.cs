/*
 * P/Invoke declarations for the Windows lockdown (S mode) query, MoveFileEx and its flags, and
 * SendMessageTimeout with constants for broadcasting a settings change.
 */
#region

using System;
using System.Runtime.InteropServices;

#endregion

namespace Evritra.VantageService.InstallerHelper.Utilities
{
    internal static class NativeMethods
    {
        internal const int WM_SETTINGCHANGE = 0x001A;
        internal const int SMTO_ABORTIFHUNG = 0x0002;
        internal static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        [DllImport("Wldp.dll")]
        public static extern Hresult WldpQueryWindowsLockdownMode(out LockdownMode param);

        /// <summary>
        /// Values 0 to 3 follow declaration order, matching the native enum; OsInfo treats anything
        /// other than Unlocked (0) as locked.
        /// </summary>
        public enum LockdownMode
        {
            Unlocked,
            Trail,
            Locked,
            Max
        }

        /// <summary>
        /// OsInfo treats any result other than Ok as a failed query.
        /// </summary>
        public enum Hresult : uint
        {
            False = 0x1,
            Ok = 0x0u,
            InvalidArg = 0x80070057u,
            OutOfMemory = 0x8007000Eu
        }

        /// <summary>
        /// With a null new name and MOVEFILE_DELAY_UNTIL_REBOOT, Windows records the path in
        /// PendingFileRenameOperations for deletion at the next boot, which is the value Setup
        /// filters.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        [Flags]
        internal enum MoveFileFlags
        {
            MOVEFILE_REPLACE_EXISTING = 0x00000001,
            MOVEFILE_COPY_ALLOWED = 0x00000002,
            MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,
            MOVEFILE_WRITE_THROUGH = 0x00000008
        }

        [DllImport("user32.dll", EntryPoint = "SendMessageTimeout", SetLastError = true)]
        internal static extern IntPtr SendMessageTimeout(
            IntPtr hWnd,
            Int32 Msg,
            IntPtr wParam,
            string lParam,
            uint fuFlags,
            uint uTimeout,
            IntPtr lpdwResult);
    }
}
