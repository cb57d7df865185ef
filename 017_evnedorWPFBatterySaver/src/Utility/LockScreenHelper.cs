/*
 * Reads the extended session information of the active console session through the Windows
 * Terminal Services API. It returns the level-1 SessionFlags, or 0 when the query fails, yields no
 * buffer, or reports a different level. MainWindow compares the result with 1 to decide whether to
 * start its auto-close timer during setup.
 */
using System;
using System.Runtime.InteropServices;

namespace evnedor.WPF.BatterySaver.Utility
{
    class LockScreenHelper
    {
        [DllImport("Wtsapi32.dll", CharSet=CharSet.Unicode)]
        public static extern bool WTSQuerySessionInformationW(IntPtr hServer, uint SessionId, WTS_INFO_CLASS WTSInfoClass, ref IntPtr ppBuffer,ref uint pBytesReturned);

        [DllImport("Wtsapi32.dll", CharSet=CharSet.Unicode)]
        public static extern void WTSFreeMemory(IntPtr pMemory);

        [DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
        public static extern uint WTSGetActiveConsoleSessionId();

        public static int IsLockScreen()
        {
            uint session = LockScreenHelper.WTSGetActiveConsoleSessionId();
            uint returned = 0;
            int flags = 0;
            IntPtr ppbbcoder = IntPtr.Zero;
            // IntPtr.Zero as the server handle targets the local server.
            if (!LockScreenHelper.WTSQuerySessionInformationW(IntPtr.Zero, session, WTS_INFO_CLASS.WTSSessionInfoEx, ref ppbbcoder, ref returned) || ppbbcoder == IntPtr.Zero)
            {
                return flags;
            }
            // PtrToStructure copies the buffer into a managed struct, so reading wtsInfo after
            // WTSFreeMemory releases the buffer does not touch freed memory.
            WTSINFOEXW wtsInfo = Marshal.PtrToStructure<WTSINFOEXW>(ppbbcoder);
            LockScreenHelper.WTSFreeMemory(ppbbcoder);
            if (wtsInfo.Level == 1)
            {
                flags = wtsInfo.Data.WTSInfoExLevel1.SessionFlags;
            }
            return flags;
        }

    }
}
