/*
 * Exposes a value from a MaxInputDelayCounter as a double. Initialize starts the counter under the
 * name "MaxInputDelaySumData", RefreshData and every MaxInputDelaySum read call its NewValue, and
 * Finialize disposes it. Every member reaches the counter through the CounterInterface cast.
 */
using Logging;
using CyviVio.Models;
using PowerPredictLib.Counter;
using System;
using System.Collections.Concurrent;
using System.Windows;

namespace DataCollection.DataItems.State_overall
{
    public class MaxInputDelaySumData : DataBase
    {
        public static MaxInputDelaySumData Instance { get; } = new MaxInputDelaySumData();

        /// <summary>
        /// Created once with the instance and shared by every member below.
        /// </summary>
        private MaxInputDelayCounter maxInputDelayCounter = new MaxInputDelayCounter();

        public MaxInputDelaySumData() { }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();
                ((CounterInterface)maxInputDelayCounter).StartCounter("MaxInputDelaySumData");
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Initialize has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }

        public override void RefreshData()
        {
            // The result of NewValue is discarded here; only the call's effect on the counter
            // matters.
            Logger.Log(Logger.LogSeverity.Info, "MaxInputDelaySumData RefreshData, Resume form system, clear maxInputDelayCounter value");

            ((CounterInterface)maxInputDelayCounter).NewValue();
        }

        public override void Finialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Finialize begin");
            try
            {
                // If base.Finialize throws, Dispose is skipped; the exception is logged.
                base.Finialize();

                ((CounterInterface)maxInputDelayCounter).Dispose();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "Finialize has exception: " + e.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Finialize end");
        }

        public double MaxInputDelaySum
        {
            get
            {
                // Each read makes the same NewValue call that RefreshData makes, so a read goes
                // through the counter rather than returning a stored field.
                return ((CounterInterface)maxInputDelayCounter).NewValue();
            }
        }
    }
}
