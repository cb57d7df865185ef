/*
 * Exposes UsageSituation's AC power suspend time as a string; a failing read is logged and yields
 * an empty string.
 */
using Logging;
using CyviVio;
using System;

namespace DataCollection.DataItems.Usage_situation_1
{
    public class PowerSuspendTimeAcData : DataBase
    {
        static public PowerSuspendTimeAcData Instance { get; } = new PowerSuspendTimeAcData();
        private PowerSuspendTimeAcData() { }

        public string PowerSuspendTimeAc
        {
            get
            {
                try
                {
                    // Nothing is cached: each read queries UsageSituation again, so two reads can
                    // differ.
                    int time = UsageSituation.GetPowerSuspendTimeAC();
                    return time.ToString();
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "PowerSuspendTimeAc Getter has exception: " + ex.Message);
                }
                return string.Empty;
            }
        }
    }
}
