/*
 * Reports the fixed physical disk access rate through a FixPhysicDiskCounter held by the instance.
 * Initialize starts the counter and Finialize disposes it. SsdHddAccessRate and RefreshData both
 * call NewValue. RefreshData discards the result, which its log message describes as clearing the
 * value after a resume, so the next reading starts from that point.
 */
using Logging;
using PowerPredictLib.Counter;
using System;

namespace DataCollection.DataItems.Usage_situation_1
{
    public class SsdHddAccessRateData : DataBase
    {
        static public SsdHddAccessRateData Instance { get; } = new SsdHddAccessRateData();
        /// <summary>
        /// Created with the instance; it is started only in Initialize.
        /// </summary>
        FixPhysicDiskCounter fixPhysicDiskCounter = new FixPhysicDiskCounter();
        public SsdHddAccessRateData() { }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();
                // nameof yields the literal "fixPhysicDiskCounter", which is used as the counter's
                // name.
                fixPhysicDiskCounter.StartCounter(nameof(fixPhysicDiskCounter));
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
                fixPhysicDiskCounter.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "Finialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Finialize end");
        }

        public override void RefreshData()
        {
            Logger.Log(Logger.LogSeverity.Info, "FixPhysicDiskCounter RefreshData, Resume form system, clear fixPhysicDiskCounter value");
            // Overrides without calling base.RefreshData; the only work is reading and discarding
            // the counter value.
            fixPhysicDiskCounter.NewValue();
        }
        public double SsdHddAccessRate
        {
            get
            {
                // Each read calls NewValue, so two consecutive reads give two separate samples;
                // the log labels the value kb/s.
                double value = fixPhysicDiskCounter.NewValue();
                Logger.Log(Logger.LogSeverity.Info, $"fixPhysicDiskCounter {value} kb/s");
                return value;
            }
        }
        
    }
}
