/*
 * Holds the polling duration used by the data collection, read from a coefficient value in the
 * local machine registry. Initialize calls RetrivePollingDurationTime, which overwrites the stored
 * number only when the read succeeds. PollingDurationTime returns whatever is stored.
 * RetrivePollingDurationTime is public, so it can be called again to reread the value.
 */
using Logging;
using Microsoft.Win32;
using CyviVio.Utils;
using System;

namespace DataCollection.DataItems.Sku_sw
{
    public class PollingDurationTimeData : DataBase
    {
        public static PollingDurationTimeData Instance { get; } = new PollingDurationTimeData();

        private PollingDurationTimeData()
        {
        }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Information, "Initialize begin");
            try
            {
                base.Initialize();

                RetrivePollingDurationTime();
            }
            catch(Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Initialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "Initialize end");
        }
        public override void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Information, "Finialize begin");
            try
            {
                base.Finialize();
            }
            catch(Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Finialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "Finialize end");
        }

        public int PollingDurationTime
        {
            get
            {
                return polling_duration_time;
            }
        }
        public void RetrivePollingDurationTime()
        {
            Logger.Log(Logger.LogSeverity.Information, "RetrivePollingDurationTime begin");
            try
            {
                // The registry value is unboxed straight to int, so it must be stored as a 32-bit
                // number. A value of another type or a failed read throws, is logged, and leaves
                // the current number unchanged.
                polling_duration_time = (int)RegistryUtils.GetRegKeyValue(RegistryHive.LocalMachine, @"SOFTWARE\CALTETIX\DataCollection\Coefficient", "l_polling_duration_time");
            }
            catch(Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "RetrivePollingDurationTime has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, string.Format("RetrivePollingDurationTime end: {0}", polling_duration_time));
        }

        /// <summary>
        /// PollingDurationTime returns this default of 30 until a registry read succeeds.
        /// </summary>
        private int polling_duration_time = 30;
    }

}
