/*
 * Reports the battery full charge capacity from HardwareInfo as text through a single shared
 * Instance; the private constructor keeps Instance the only object.
 */
using Logging;
using CyviVio.SKU;
using System;
using System.Management;

namespace DataCollection.DataItems.Battery_health
{
    public class BatteryFullChargedCapacityData : DataBase
    {
        public static BatteryFullChargedCapacityData Instance { get; } = new BatteryFullChargedCapacityData();

        private BatteryFullChargedCapacityData()
        {

        }

        public string BatteryFullchargedCapacity
        {
            get
            {
                try
                {
                    // For example, a capacity of 45000 comes back as "45000". On any exception the
                    // getter logs it and returns an empty string, so callers must treat an empty
                    // result as a missing value.
                    int fullchargedCapacity = HardwareInfo.GetBatteryFullChargeCapacity();
                    return fullchargedCapacity.ToString();
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogSeverity.Error, "BatteryFullchargedCapacity Getter has exception: " + e.Message);
                }

                return string.Empty;
            }

        }

    }
}
