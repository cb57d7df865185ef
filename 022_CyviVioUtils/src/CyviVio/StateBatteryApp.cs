using System;
using CyviVio.Utils;

namespace CyviVio
{
    public class StateBatteryApp
    {
        /// <summary>
        /// The friendly name of the active power scheme; empty when there is none.
        /// </summary>
        public static string GetCurrentPowerPlanName()
        {
            Guid scheme = Guid.Empty;
            return PowerSchemeUtils.GetCurrentPowerScheme(ref scheme) ? PowerSchemeUtils.ReadFriendlyName(scheme) : string.Empty;
        }
    }
}
