/*
 * Reports the wired network receive rate through a WirePerformanceCounter held by the instance.
 * Initialize starts the counter under the name "WiredReceivedRate" and Finialize disposes it.
 * WiredReceived and RefreshData both call NewValue. RefreshData discards its result, which the log
 * message describes as clearing the value after a resume.
 */
using Logging;
using PowerPredictLib.Counter;
using System;

namespace DataCollection.DataItems.Usage_situation_1
{
    public class WiredReceivedRate : DataBase
    {
        static public WiredReceivedRate Instance { get; } = new WiredReceivedRate();

        /// <summary>
        /// Created with the instance; it is started only in Initialize.
        /// </summary>
        WirePerformanceCounter wirePerformanceCounter = new WirePerformanceCounter();

        public WiredReceivedRate() { }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();
                wirePerformanceCounter.StartCounter(nameof(WiredReceivedRate));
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
                wirePerformanceCounter.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "Finialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Finialize end");
        }

        public override void RefreshData()
        {
            Logger.Log(Logger.LogSeverity.Info, "WirePerformanceCounter RefreshData, Resume form system, clear wirelessPerformanceCounter value");
            // Overrides without calling base.RefreshData; the only work is reading and discarding
            // the counter value.
            wirePerformanceCounter.NewValue();
        }
        public double WiredReceived
        {
            get
            {
                // Each read calls NewValue, so two consecutive reads give two separate samples;
                // the log labels the value kb/s.
                double value = wirePerformanceCounter.NewValue();
                Logger.Log(Logger.LogSeverity.Info, $"wirePerformanceCounter {value} kb/s");
                return value;
            }
        }

    }
}
