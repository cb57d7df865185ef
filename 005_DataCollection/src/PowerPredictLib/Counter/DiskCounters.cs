using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace PowerPredictLib.Counter
{
    /// <summary>
    /// Bytes per second (read as kb/s) of the physical disks that are built in.
    /// </summary>
    public class FixPhysicDiskCounter : PerformanceCounterSet
    {
        protected override string Category => "PhysicalDisk";
        protected override string CounterName => "Disk Bytes/sec";

        protected override IEnumerable<string> PickInstances(string[] instances) => DiskInstances(instances, external: false);

        /// <summary>
        /// The PhysicalDisk instances ("0 C:") whose disk number is a drive on (or off) the USB bus.
        /// </summary>
        internal static IEnumerable<string> DiskInstances(string[] instances, bool external)
        {
            var usb = new HashSet<int>();
            using (var searcher = new ManagementObjectSearcher("SELECT Index, InterfaceType FROM Win32_DiskDrive"))
            {
                foreach (var drive in searcher.Get().Cast<ManagementBaseObject>())
                {
                    if (string.Equals(Convert.ToString(drive["InterfaceType"]), "USB", StringComparison.OrdinalIgnoreCase))
                        usb.Add(Convert.ToInt32(drive["Index"]));
                }
            }
            return instances.Where(i => i != "_Total" && int.TryParse(i.Split(' ')[0], out var index) && usb.Contains(index) == external);
        }
    }

    /// <summary>
    /// Bytes per second (read as kb/s) of the USB disks.
    /// </summary>
    public class ExternalDiskCounter : PerformanceCounterSet
    {
        protected override string Category => "PhysicalDisk";
        protected override string CounterName => "Disk Bytes/sec";

        protected override IEnumerable<string> PickInstances(string[] instances) => FixPhysicDiskCounter.DiskInstances(instances, external: true);
    }

    /// <summary>
    /// The largest input delay (ms) of the user sessions.
    /// </summary>
    public class MaxInputDelayCounter : PerformanceCounterSet
    {
        protected override string Category => "User Input Delay per Session";
        protected override string CounterName => "Max Input Delay";
        protected override double Scale => 1;

        protected override IEnumerable<string> PickInstances(string[] instances) => instances.Where(i => i != "Max");
    }
}
