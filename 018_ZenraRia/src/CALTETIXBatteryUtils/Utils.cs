/*
 * Reads and switches Windows power plans by calling powrprof.dll through P/Invoke, returning each
 * plan as a PowerScheme holding its GUID text and friendly name. GetActivePowerPlan and
 * GetAllPowerPlan first obtain plan GUIDs from Windows, then pass each one to ReadFriendlyName to
 * fill in the name. SetActivePowerPlan goes the other way: it parses GUID text and hands it back
 * to Windows. All native memory is freed in finally blocks, so exceptions do not leak it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CALTETIXBatteryUtils
{
    /// <summary>
    /// Power plans through the Windows power API (powrprof): list them, read and set the active one.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// A power plan: its GUID text and its friendly name.
        /// </summary>
        public class PowerScheme
        {
            public string Guid { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Access flag that makes PowerEnumerate list power schemes.
        /// </summary>
        private const uint ACCESS_SCHEME = 16;
        /// <summary>
        /// Win32 code that PowerEnumerate returns once the index passes the last scheme.
        /// </summary>
        private const uint ERROR_NO_MORE_ITEMS = 259;

        [DllImport("powrprof.dll")]
        private static extern uint PowerGetActiveScheme(IntPtr userRootPowerKey, out IntPtr activePolicyGuid);

        [DllImport("powrprof.dll")]
        private static extern uint PowerSetActiveScheme(IntPtr userRootPowerKey, ref Guid schemeGuid);

        [DllImport("powrprof.dll")]
        private static extern uint PowerEnumerate(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupOfPowerSettingsGuid,
            uint accessFlags, uint index, ref Guid buffer, ref uint bufferSize);

        [DllImport("powrprof.dll")]
        private static extern uint PowerReadFriendlyName(IntPtr rootPowerKey, ref Guid schemeGuid, IntPtr subGroupOfPowerSettingsGuid,
            IntPtr powerSettingGuid, IntPtr buffer, ref uint bufferSize);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// Throws FormatException for a GUID that can't be parsed; false when Windows refuses.
        /// </summary>
        public static bool SetActivePowerPlan(string schemeGuid)
        {
            var guid = new Guid(schemeGuid);
            return PowerSetActiveScheme(IntPtr.Zero, ref guid) == 0;
        }

        /// <summary>
        /// Null when the active plan can't be read.
        /// </summary>
        public static PowerScheme GetActivePowerPlan()
        {
            // On a nonzero result nothing was allocated, so returning before the try skips
            // LocalFree.
            if (PowerGetActiveScheme(IntPtr.Zero, out var pointer) != 0)
            {
                return null;
            }

            try
            {
                var guid = (Guid)Marshal.PtrToStructure(pointer, typeof(Guid));
                return new PowerScheme { Guid = guid.ToString(), Name = ReadFriendlyName(guid) };
            }
            finally
            {
                // Windows allocates the GUID buffer, so it must be released with LocalFree, even
                // if ReadFriendlyName throws.
                LocalFree(pointer);
            }
        }

        public static List<PowerScheme> GetAllPowerPlan()
        {
            var schemes = new List<PowerScheme>();
            // With three plans, indices 0 to 2 succeed and index 3 returns ERROR_NO_MORE_ITEMS.
            for (uint index = 0; ; index++)
            {
                var guid = Guid.Empty;
                // Reset on each pass because the call takes size by ref and may write to it.
                uint size = (uint)Marshal.SizeOf(typeof(Guid));
                var result = PowerEnumerate(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ACCESS_SCHEME, index, ref guid, ref size);
                if (result == ERROR_NO_MORE_ITEMS)
                {
                    break;
                }
                if (result != 0)
                {
                    // Any other error discards the plans gathered so far.
                    throw new InvalidOperationException("PowerEnumerate failed: " + result);
                }
                schemes.Add(new PowerScheme { Guid = guid.ToString(), Name = ReadFriendlyName(guid) });
            }
            return schemes;
        }

        private static string ReadFriendlyName(Guid schemeGuid)
        {
            // 1024 bytes holds 512 UTF-16 characters, including the terminator.
            uint size = 1024;
            var buffer = Marshal.AllocHGlobal((int)size);
            try
            {
                // Any nonzero result gives an empty name rather than an exception.
                return PowerReadFriendlyName(IntPtr.Zero, ref schemeGuid, IntPtr.Zero, IntPtr.Zero, buffer, ref size) == 0
                    ? Marshal.PtrToStringUni(buffer)
                    : string.Empty;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
