/*
 * Reports the external (USB) disk access rate through an ExternalDiskCounter held in a static
 * field. Initialize starts the counter under the name "UsbAccessRateData" and Finialize disposes
 * it. UsbAccessRate and RefreshData both call NewValue. RefreshData discards its result, which the
 * log message describes as clearing the value after a resume.
 */
using Logging;
using PowerPredictLib.Counter;
using System;

namespace DataCollection.DataItems.Usage_situation_1
{
    public class UsbAccessRateData : DataBase
    {
        static public UsbAccessRateData Instance { get; } = new UsbAccessRateData();

        /// <summary>
        /// Static, so this one counter is shared by every instance of the class, including any
        /// built through the public constructor.
        /// </summary>
        static ExternalDiskCounter externalDiskcounter = new ExternalDiskCounter();

        public UsbAccessRateData() { }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();
                externalDiskcounter.StartCounter(nameof(UsbAccessRateData));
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
                externalDiskcounter.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "Finialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Finialize end");
        }

        public override void RefreshData()
        {
            Logger.Log(Logger.LogSeverity.Info, "UsbAccessRateData RefreshData, Resume form system, clear externalDiskCounters value");
            // Overrides without calling base.RefreshData; the only work is reading and discarding
            // the counter value.
            externalDiskcounter.NewValue();
        }
        public double UsbAccessRate
        {
            get
            {
                // Each read takes a new sample from the counter.
                return externalDiskcounter.NewValue();
            }
        }
    }
}
