/*
 * Exposes UsageSituation's DC power suspend time as a string; a failing read is logged and yields
 * an empty string.
 */
using Logging;
using CyviVio;
using System;

namespace DataCollection.DataItems.Usage_situation_1
{
    public class PowerSuspendTimeDcData : DataBase
    {
        static public PowerSuspendTimeDcData Instance { get; } = new PowerSuspendTimeDcData();
        private PowerSuspendTimeDcData() { }
        public string PowerSuspendTimeDc
        {
            get
            {
                try
                {
                    // Nothing is cached: each read queries UsageSituation again, so two reads can
                    // differ.
                    int time = UsageSituation.GetPowerSuspendTimeDC();
                    return time.ToString();
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "PowerSuspendTimeDc Getter has exception: " + ex.Message);
                }
                return string.Empty;
            }
        }
    }
}
