/*
 * Holds a CPU description string for reporting. Initialize reads it once through
 * HardwareInfo.GetCPUDescription, and the Cpu property returns the stored text after that. The
 * private constructor leaves Instance as the only object.
 */
using Logging;
using CyviVio.SKU;
using System;

namespace DataCollection.DataItems.Sku_hw
{
    public class CpuData : DataBase
    {
        public static CpuData Instance { get; } = new CpuData();

        private CpuData()
        {
        }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Information, "Initialize begin");
            try
            {
                base.Initialize();

                // If the call throws, the catch logs the message and Cpu keeps its previous value,
                // which is empty before the first successful read.
                _report_cpu_data = HardwareInfo.GetCPUDescription();
            }
            catch (Exception ex)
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
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Error, "Finialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Information, "Finialize end");
        }
        public string Cpu
        {
            get
            {
                return _report_cpu_data;
            }
        }

        private string _report_cpu_data = string.Empty;
    }

}
