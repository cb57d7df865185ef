/*
 * Reports the wireless network receive rate through a WirelessPerformanceCounter held by the
 * instance. Initialize starts the counter under the name "wirelessPerformanceCounter" and
 * Finialize disposes it. WirelessReceivedRate and RefreshData both call NewValue. RefreshData
 * discards its result, which the log message describes as clearing the value after a resume.
 */
using Logging;
using PowerPredictLib.Net;
using System;

namespace DataCollection.DataItems.Usage_situation_1
{
    public class WirelessReceivedRateData : DataBase
    {
        static public WirelessReceivedRateData Instance { get; } = new WirelessReceivedRateData();

        /// <summary>
        /// Created with the instance; it is started only in Initialize.
        /// </summary>
        WirelessPerformanceCounter wirelessPerformanceCounter = new WirelessPerformanceCounter();

        public WirelessReceivedRateData() { }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();
                wirelessPerformanceCounter.StartCounter(nameof(wirelessPerformanceCounter));
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "Initialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }

        public override void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Finialize begin");
            try
            {
                base.Finialize();
                wirelessPerformanceCounter.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "Finialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Finialize end");
        }

        public override void RefreshData()
        {
            Logger.Log(Logger.LogSeverity.Info, "WirelessReceivedRateData RefreshData, Resume form system, clear wirelessPerformanceCounter value");
            // Overrides without calling base.RefreshData; the only work is reading and discarding
            // the counter value.
            wirelessPerformanceCounter.NewValue();
        }
        public double WirelessReceivedRate
        {
            get
            {
                // Each read calls NewValue, so two consecutive reads give two separate samples;
                // the log labels the value kb/s.
                double value = wirelessPerformanceCounter.NewValue();
                Logger.Log(Logger.LogSeverity.Info, $"WirelessReceivedRate {value} kb/s");
                return value;
            }
        }
        
    }
}
