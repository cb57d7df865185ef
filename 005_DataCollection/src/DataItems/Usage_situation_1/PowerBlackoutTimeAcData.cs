/*
 * Exposes UsageSituation's AC power blackout time as a string; a failing read is logged and yields
 * an empty string.
 */
using Logging;
using CyviVio;
using System;

namespace DataCollection.DataItems.Usage_situation_1
{
    public class PowerBlackoutTimeAcData : DataBase
    {
        static public PowerBlackoutTimeAcData Instance { get; } = new PowerBlackoutTimeAcData();
        private PowerBlackoutTimeAcData() { }
        public string PowerBlackoutTimeAc
        {
            get
            {
                try
                {
                    // Nothing is cached: each read queries UsageSituation again, so two reads can
                    // differ.
                    int time = UsageSituation.GetPowerBlackoutTimeAC();
                    return time.ToString();
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "PowerBlackoutTimeAc Getter has exception: " + ex.Message);
                }
                return string.Empty;
            }
        }
    }
}
