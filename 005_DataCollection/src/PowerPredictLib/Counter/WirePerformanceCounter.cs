using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace PowerPredictLib.Counter
{
    /// <summary>
    /// Bytes received per second (read as kb/s) on the wired adapters.
    /// </summary>
    public class WirePerformanceCounter : PerformanceCounterSet
    {
        protected override string Category => "Network Interface";
        protected override string CounterName => "Bytes Received/sec";

        protected override IEnumerable<string> PickInstances(string[] instances) => AdapterInstances(instances, NetworkInterfaceType.Ethernet);

        internal static IEnumerable<string> AdapterInstances(string[] instances, NetworkInterfaceType type)
        {
            var names = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType == type)
                .Select(n => AdapterInstanceName(n.Description)).ToList();
            return instances.Where(names.Contains);
        }
    }
}
