using Logging;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace evnedor.WPF.BatterySaver.Utility
{
    /// <summary>
    /// Whether the user lets notifications show: the toast switch in HKCU, and the Focus Assist
    /// (quiet hours) profile that the shell publishes as a WNF state.
    /// </summary>
    class FocusAssistHelper
    {
        const ulong WNF_SHEL_QUIETHOURS_ACTIVE_PROFILE_CHANGED = 0x0D83063EA3BF1C75;

        [DllImport("ntdll.dll")]
        static extern int NtQueryWnfStateData(ref ulong stateName, IntPtr typeId, IntPtr explicitScope, out uint changeStamp, out int buffer, ref uint bufferSize);

        /// <summary>
        /// False only when the toast switch is set to 0; a missing value means toasts are on.
        /// </summary>
        public static bool CheckToastEnable()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\PushNotifications"))
            {
                bool enabled = key == null || Convert.ToInt32(key.GetValue("ToastEnabled", 1)) != 0;
                Logger.Log(Logger.LogSeverity.Information, $"CheckToastEnable: {enabled}");
                return enabled;
            }
        }

        /// <summary>
        /// True when Focus Assist is on (priority only or alarms only); false when it is off or
        /// can't be read.
        /// </summary>
        public static bool CheckFocusAssist()
        {
            try
            {
                ulong state = WNF_SHEL_QUIETHOURS_ACTIVE_PROFILE_CHANGED;
                uint size = sizeof(int);
                int profile;
                uint stamp;
                bool on = NtQueryWnfStateData(ref state, IntPtr.Zero, IntPtr.Zero, out stamp, out profile, ref size) == 0 && profile != 0;
                Logger.Log(Logger.LogSeverity.Information, $"CheckFocusAssist: {on}");
                return on;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Warning, "CheckFocusAssist has exception: " + e.Message);
                return false;
            }
        }
    }
}
