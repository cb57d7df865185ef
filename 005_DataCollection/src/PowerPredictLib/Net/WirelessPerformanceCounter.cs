using PowerPredictLib.Counter;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace PowerPredictLib.Net
{
    /// <summary>
    /// Bytes received per second (read as kb/s) on the wireless adapters.
    /// </summary>
    public class WirelessPerformanceCounter : PerformanceCounterSet
    {
        protected override string Category => "Network Interface";
        protected override string CounterName => "Bytes Received/sec";

        protected override IEnumerable<string> PickInstances(string[] instances) => WirePerformanceCounter.AdapterInstances(instances, NetworkInterfaceType.Wireless80211);
    }
}
