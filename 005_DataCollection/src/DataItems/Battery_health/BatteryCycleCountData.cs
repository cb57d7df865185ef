/*
 * Reports the battery cycle count from HardwareInfo as text through a single shared Instance; the
 * private constructor keeps Instance the only object.
 */
using Logging;
using CyviVio.SKU;
using System;
using System.Management;

namespace DataCollection.DataItems.Battery_health
{
    public class BatteryCycleCountData : DataBase
    {
        public static BatteryCycleCountData Instance { get; } = new BatteryCycleCountData();

        private BatteryCycleCountData()
        {

        }

        public string BatteryCycleCount
        {
            get
            {
                try
                {
                    // For example, a count of 312 comes back as "312". On any exception the getter
                    // logs it and returns an empty string instead.
                    int cycleCount = HardwareInfo.GetBatteryCycleCount();

                    return cycleCount.ToString();
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogSeverity.Error, "BatteryCycleCount Getter has exception: " + e.Message);
                }

                return string.Empty;
            }

        }

    }
}
