/*
 * Holds the battery design capacity as text for reporting. Initialize reads it once from
 * HardwareInfo and stores it, and the BatteryDesigncapacity property returns the stored value from
 * then on. Instance is the single shared object, and the private constructor keeps other code from
 * creating more.
 */
using Logging;
using CyviVio.SKU;
using System;

namespace DataCollection.DataItems.Sku_hw
{
    public class BatteryDesigncapacityData : DataBase
    {
        public static BatteryDesigncapacityData Instance { get; } = new BatteryDesigncapacityData();

        private BatteryDesigncapacityData()
        {
        }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Information, "Initialize begin");
            try
            {
                base.Initialize();

                // The numeric result is stored as a string. If the call throws, the catch logs
                // only the message and the field keeps its earlier value, which is empty until a
                // read succeeds.
                _report_battery_design_capacity = HardwareInfo.GetBatteryDesignCapacity().ToString();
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
        public string BatteryDesigncapacity
        {
            get
            {
                return _report_battery_design_capacity;
            }
        }

        private string _report_battery_design_capacity = string.Empty;
    }

}
