/*
 * Exposes UsageSituation's DC power blackout time as a string; a failing read is logged and yields
 * an empty string.
 */
using Logging;
using CyviVio;
using System;

namespace DataCollection.DataItems.Usage_situation_1
{
    public class PowerBlackoutTimeDcData : DataBase
    {
        static public PowerBlackoutTimeDcData Instance { get; } = new PowerBlackoutTimeDcData();
        private PowerBlackoutTimeDcData() { }
        public string PowerBlackoutTimeDc
        {
            get
            {
                try
                {
                    // Nothing is cached: each read queries UsageSituation again, so two reads can
                    // differ.
                    int time = UsageSituation.GetPowerBlackoutTimeDC();
                    return time.ToString();
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "PowerBlackoutTimeDc Getter has exception: " + ex.Message);
                }
                return string.Empty;
            }
        }
    }
}
