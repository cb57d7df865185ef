using System;
using System.Linq;
using System.Management;
using CyviVio.Utils;

namespace CyviVio
{
    public class UsageSituation
    {
        public static int GetPowerBlackoutTimeAC() => PowerSchemeUtils.GetPowerBlackoutTimeAC();

        public static int GetPowerBlackoutTimeDC() => PowerSchemeUtils.GetPowerBlackoutTimeDC();

        public static int GetPowerSuspendTimeAC() => PowerSchemeUtils.GetPowerSuspendTimeAC();

        public static int GetPowerSuspendTimeDC() => PowerSchemeUtils.GetPowerSuspendTimeDC();

        /// <summary>
        /// The current brightness in percent of the panel with that index.
        /// </summary>
        public static int GetLCDBrightness(int index)
        {
            using (var searcher = new ManagementObjectSearcher(@"root\wmi", "SELECT CurrentBrightness FROM WmiMonitorBrightness"))
            {
                return Convert.ToInt32(searcher.Get().Cast<ManagementBaseObject>().ElementAt(index)["CurrentBrightness"]);
            }
        }
    }
}
