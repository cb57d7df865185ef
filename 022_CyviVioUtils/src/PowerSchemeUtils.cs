/*
 * Reads the active power scheme's display-off and sleep timeouts, for AC and for DC power, and a
 * scheme's friendly name, through powrprof.dll. Each of the four timeout getters first asks
 * GetCurrentPowerScheme for the active scheme GUID. It then reads one subgroup and setting pair
 * for that scheme and divides the value by 60 to give minutes. It returns -1 when either call
 * fails. Only the static GUID fields are shared, so the methods can be called in any order.
 */
using System;
using System.Runtime.InteropServices;

namespace CyviVio.Utils
{
    internal class PowerSchemeUtils
    {

        /// <summary>
        /// The suspend getters pair this subgroup with GUID_STANDBY_TIMEOUT, and the blackout
        /// getters pair the video subgroup with GUID_VIDEO_POWERDOWN_TIMEOUT.
        /// </summary>
        static System.Guid GUID_SLEEP_SUBGROUP = new System.Guid(0x238C9FA8, 0x0AAD, 0x41ED, 0x83, 0xF4, 0x97, 0xBE, 0x24, 0x2C, 0x8F, 0x20);

        static System.Guid GUID_VIDEO_SUBGROUP = new System.Guid(0x7516B95F, 0xF776, 0x4464, 0x8C, 0x53, 0x06, 0x16, 0x7F, 0x40, 0xCC, 0x99);
            
        static Guid GUID_STANDBY_TIMEOUT = new Guid(0x29F6C1DB, 0x86DA, 0x48C5, 0x9F, 0xDB, 0xF2, 0xB6, 0x7B, 0x1F, 0x44, 0xDA);
         
        static Guid GUID_VIDEO_POWERDOWN_TIMEOUT = new Guid(0x3C0BC021, 0xC8A8, 0x4E07, 0xA9, 0x73, 0x6B, 0x14, 0xCB, 0xCB, 0x2B, 0x7E);

        /// <summary>
        /// Buffer is declared ref IntPtr, so the native call writes the setting's bytes straight
        /// into the caller's IntPtr variable instead of into allocated memory; the getters pass a
        /// BufferSize of four bytes for this.
        /// </summary>
        [DllImport("powrprof.dll")]
        static extern uint PowerReadACValue(IntPtr RootPowerKey, Guid SchemeGuid, Guid SubGroupOfPowerSettingGuid, Guid PowerSettingGuid, ref int Type, ref IntPtr Buffer, ref uint BufferSize);

        [DllImport("powrprof.dll")]
        static extern uint PowerReadDCValue(IntPtr RootPowerKey, Guid SchemeGuid, Guid SubGroupOfPowerSettingGuid, Guid PowerSettingGuid, ref int Type, ref IntPtr Buffer, ref uint BufferSize);

        [DllImport("powrprof.dll")]
        static extern uint PowerGetActiveScheme(IntPtr UserRootPowerKey, ref IntPtr ActivePolicyGuid);

        // https://docs.microsoft.com/en-us/windows/win32/api/powrprof/nf-powrprof-powerreadfriendlyname
        [DllImport("PowrProf.dll")]
        public static extern uint PowerReadFriendlyName(
              IntPtr RootPowerKey,
              ref Guid SchemeGuid,
              IntPtr SubGroupOfPowerSettingGuid,
              IntPtr PowerSettingGuid,                          // optional
              IntPtr Buffer,
              ref uint BufferSize
        );

        /// <summary>
        /// Example: a stored value of 300 gives 5, and 90 gives 1, because integer division drops
        /// the remainder.
        /// </summary>
        internal static int GetPowerBlackoutTimeAC()
        {
            int powerBlackoutTime = -1; //in minutes
            System.Guid schemeGuid = System.Guid.Empty;

            if (GetCurrentPowerScheme(ref schemeGuid))
            {
                int Type = 0;
                IntPtr localPtr = new IntPtr(0);
                uint size = sizeof(uint);

                // Only a status of 0 counts as success; any other status leaves the result at -1.
                if (PowerReadACValue(IntPtr.Zero, schemeGuid, GUID_VIDEO_SUBGROUP, GUID_VIDEO_POWERDOWN_TIMEOUT, ref Type, ref localPtr, ref size) == 0)
                {
                    // ToInt32 reads back the integer that PowerReadACValue wrote into localPtr
                    // itself.
                    powerBlackoutTime = localPtr.ToInt32() / 60;
                }
            }

            return powerBlackoutTime;
        }

        /// <summary>
        /// Same steps as GetPowerBlackoutTimeAC, but reads the DC value of the same setting.
        /// </summary>
        internal static int GetPowerBlackoutTimeDC()
        {
            int powerBlackoutTime = -1; //in minutes
            System.Guid schemeGuid = System.Guid.Empty;

            if (GetCurrentPowerScheme(ref schemeGuid))
            {
                int Type = 0;
                IntPtr localPtr = new IntPtr(0);
                uint size = sizeof(uint);

                if (PowerReadDCValue(IntPtr.Zero, schemeGuid, GUID_VIDEO_SUBGROUP, GUID_VIDEO_POWERDOWN_TIMEOUT, ref Type, ref localPtr, ref size) == 0)
                {
                    powerBlackoutTime = localPtr.ToInt32() / 60;
                }
            }

            return powerBlackoutTime;
        }

        /// <summary>
        /// Same pattern as the blackout getters, but uses the sleep subgroup and standby timeout
        /// setting.
        /// </summary>
        internal static int GetPowerSuspendTimeAC()
        {
            int powerSuspendTime = -1; //in minutes
            System.Guid schemeGuid = System.Guid.Empty;

            if (GetCurrentPowerScheme(ref schemeGuid))
            {
                int Type = 0;
                IntPtr localPtr = new IntPtr(0);
                uint size = sizeof(uint);

                if (PowerReadACValue(IntPtr.Zero, schemeGuid, GUID_SLEEP_SUBGROUP, GUID_STANDBY_TIMEOUT, ref Type, ref localPtr, ref size) == 0)
                {
                    powerSuspendTime = localPtr.ToInt32() / 60;
                }
            }

            return powerSuspendTime;
        }

        internal static int GetPowerSuspendTimeDC()
        {
            int powerSuspendTime = -1; //in minutes
            System.Guid schemeGuid = System.Guid.Empty;

            if (GetCurrentPowerScheme(ref schemeGuid))
            {
                int Type = 0;
                IntPtr localPtr = new IntPtr(0);
                uint size = sizeof(uint);

                if (PowerReadDCValue(IntPtr.Zero, schemeGuid, GUID_SLEEP_SUBGROUP, GUID_STANDBY_TIMEOUT, ref Type, ref localPtr, ref size) == 0)
                {
                    powerSuspendTime = localPtr.ToInt32() / 60;
                }
            }

            return powerSuspendTime;
        }

        /// <summary>
        /// Returns false and leaves powerSchemeGuid unchanged when PowerGetActiveScheme reports a
        /// nonzero status.
        /// </summary>
        internal static bool GetCurrentPowerScheme(ref Guid powerSchemeGuid)
        {
            bool ret = false;
            IntPtr pwrGuidPtr = IntPtr.Zero;

            if (PowerGetActiveScheme(IntPtr.Zero, ref pwrGuidPtr) == 0)
            {
                // The native call returns a pointer to a GUID, and this line copies that GUID into
                // the caller's variable.
                powerSchemeGuid = (Guid)(Marshal.PtrToStructure(pwrGuidPtr, typeof(Guid)));
                ret = true;
            }

            return ret;
        }

        internal static string ReadFriendlyName(Guid powerSchemeGuid)
        {
            // 1024 bytes holds up to 512 UTF-16 characters, including the terminating null.
            uint size = 1024;
            string friendlyName = String.Empty;
            IntPtr localPtr = Marshal.AllocHGlobal((int)size);
            try
            {
                PowerReadFriendlyName(IntPtr.Zero, ref powerSchemeGuid, IntPtr.Zero, IntPtr.Zero, localPtr, ref size);
                // PtrToStringUni reads UTF-16 characters up to the first null character.
                friendlyName = Marshal.PtrToStringUni(localPtr);
            }
            finally
            {
                // The buffer is freed in finally, so it is released even if reading the string
                // throws.
                Marshal.FreeHGlobal(localPtr);
            }
            return friendlyName;
        }

    }
}
