using Microsoft.Win32;
using System;
using System.Linq;
using System.Management;
using CyviVio.Utils;

namespace CyviVio.SKU
{
    /// <summary>
    /// Hardware facts: the BIOS and CPU names from the registry, memory, battery and panel size
    /// from WMI.
    /// </summary>
    public class HardwareInfo
    {
        const string BIOS = @"HARDWARE\DESCRIPTION\System\BIOS";

        public static string GetSystemProductName() => RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, BIOS, "SystemProductName")?.ToString() ?? string.Empty;

        public static string GetSystemSKU() => RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, BIOS, "SystemSKU")?.ToString() ?? string.Empty;

        public static string GetSystemFamily() => RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, BIOS, "SystemFamily")?.ToString() ?? string.Empty;

        public static string GetCPUDescription() =>
            (RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString")?.ToString() ?? string.Empty).Trim();

        /// <summary>
        /// Installed memory in GB, summed over the memory modules.
        /// </summary>
        public static long GetPhysicalMemory() => (long)(Query(@"root\cimv2", "SELECT Capacity FROM Win32_PhysicalMemory").Sum(o => Convert.ToDouble(o["Capacity"])) / (1024L * 1024 * 1024));

        public static int GetBatteryDesignCapacity() => First(@"root\wmi", "SELECT DesignedCapacity FROM BatteryStaticData", "DesignedCapacity");

        public static int GetBatteryFullChargeCapacity() => First(@"root\wmi", "SELECT FullChargedCapacity FROM BatteryFullChargedCapacity", "FullChargedCapacity");

        public static int GetBatteryCycleCount() => First(@"root\wmi", "SELECT CycleCount FROM BatteryCycleCount", "CycleCount");

        public static int GetBatteryEstimatedChargeRemaining() => First(@"root\cimv2", "SELECT EstimatedChargeRemaining FROM Win32_Battery", "EstimatedChargeRemaining");

        /// <summary>
        /// The diagonal of the first monitor in inches with one decimal, from its image size in cm.
        /// </summary>
        public static string GetDisplaySize()
        {
            var monitor = Query(@"root\wmi", "SELECT MaxHorizontalImageSize, MaxVerticalImageSize FROM WmiMonitorBasicDisplayParams").First();
            double w = Convert.ToDouble(monitor["MaxHorizontalImageSize"]), h = Convert.ToDouble(monitor["MaxVerticalImageSize"]);
            return Math.Round(Math.Sqrt(w * w + h * h) / 2.54, 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        static int First(string scope, string query, string property) => Convert.ToInt32(Query(scope, query).First()[property]);

        static ManagementBaseObject[] Query(string scope, string query)
        {
            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                return searcher.Get().Cast<ManagementBaseObject>().ToArray();
            }
        }
    }
}
