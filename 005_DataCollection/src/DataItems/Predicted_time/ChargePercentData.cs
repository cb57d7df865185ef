/*
 * Tracks the battery charge percentage across a reporting interval and feeds the drop to
 * EnergyConsumptionData. Initialize and RefreshData store the current percentage, rounded to one
 * decimal, as the start value. Reading ChargePercentEnd samples the percentage again and passes
 * start minus end to EnergyConsumptionData.UpdateTotalConsumedCapacity. It then moves the start up
 * to the new reading. Because that getter changes state, ChargePercentStart must be read before
 * ChargePercentEnd within one report. Reading the end value twice makes the second drop close to
 * zero.
 */
using Microsoft.Win32;
using CyviVio;
using CyviVio.SKU;
using CyviVio.Utils;
using System;

namespace DataCollection.DataItems.Predicted_time
{
    /// <summary>
    /// 上報の残量[%]頻度[回]
    /// </summary>
    public class ChargePercentData : DataBase
    {
        public static ChargePercentData Instance { get; } = new ChargePercentData();

        /// <summary>
        /// This is the start of the current interval, in percent with one decimal. Initialize,
        /// RefreshData and the ChargePercentEnd getter overwrite it.
        /// </summary>
        float _charge_percent_start = 0;
        float _charge_percent_end = 0;

        private ChargePercentData()
        { }

        /// <summary>
        /// 初始化，其中包含了初始化具体每个数据的操作。
        /// </summary>
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize begin");

            try
            {
                base.Initialize();
                //残量[%]算出開始時
                float rawCharacterPercent = CyviVio.PredictedTime.GetBatteryLifePercent();
                // Math.Round to one decimal, for example 80.46 becomes 80.5, so start and end are
                // compared at the same precision.
                _charge_percent_start = (float)Math.Round(rawCharacterPercent, 1);
                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize _charge_percent_start:{_charge_percent_start}");

            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"Initialize has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize end");
        }

        /// <summary>
        /// 刷新数据，和数据的上报时间相关。被标记为需要上报的数据，在需要上报的时候，会被刷新。
        /// 同时在开始计算数据前，方便开发获取数据，会刷新一次。
        /// </summary>
        public override void RefreshData()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"RefreshData begin");
            try
            {
                base.RefreshData();
                //残量[%]算出開始時
                float rawCharacterPercent = CyviVio.PredictedTime.GetBatteryLifePercent();
                // Each refresh opens a new interval from the present charge, discarding the
                // earlier start.
                _charge_percent_start = (float)Math.Round(rawCharacterPercent, 1);
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"RefreshData has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"RefreshData end");
        }
        /// <summary>
        /// 上報される行為: 
        /// 残量[%]頻度[回]　開始時
        /// </summary>
        public string ChargePercentStart
        {
           
            get
            {
                try
                {
                    //残量[%]算出開始時
                    return _charge_percent_start.ToString();
                }
                catch (Exception ex)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"ChargePercentStart Getter has exception: {ex.Message}");
                }
                // The empty string marks a failed read.
                return string.Empty;
            }
        }
        public string ChargePercentEnd
        {
            get
            {
                try
                {
                    // The getter samples the battery on every read rather than returning a cached
                    // value.
                    float rawCharacterPercent = CyviVio.PredictedTime.GetBatteryLifePercent();
                    _charge_percent_end = (float)Math.Round(rawCharacterPercent, 1);
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"_charge_percent_end:{_charge_percent_end}");
                    //残量[%]算出終了時
                    float consumedPercent = (float)Math.Round(_charge_percent_start - _charge_percent_end, 1);
                    EnergyConsumptionData.Instance.UpdateTotalConsumedCapacity(consumedPercent);
                    // The next interval is measured from this reading, so consecutive intervals do
                    // not overlap.
                    _charge_percent_start = _charge_percent_end;
                      
                    return _charge_percent_end.ToString();
                }
                catch (Exception ex)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"ChargePercentEnd Getter has exception: {ex.Message}");
                }
                // If reading the battery throws, the start stays unchanged, so the next successful
                // read covers the longer span.
                return string.Empty;
            }
        }
   
    }
}
