/*
 * Converts a battery-percentage drop into consumed capacity and derives an average from it.
 * UpdateTotalConsumedCapacity, fed by the ChargePercentEnd getter in ChargePercentData, multiplies
 * the percentage by the battery's full charge capacity. EnergyConsumptionTotal formats that result
 * with one decimal. EnergyConsumptionAverage divides it by StateTimeData's StateDuration and
 * multiplies by 3600. Initialize also samples the remaining capacity into the current and previous
 * capacity fields.
 */
using System;


namespace DataCollection.DataItems.Predicted_time
{
    /// <summary>
    /// 上報のEnergyConsumption
    /// </summary>
    public class EnergyConsumptionData : DataBase
    {
        public static EnergyConsumptionData Instance { get; } = new EnergyConsumptionData();
        /// <summary>
        /// GetRemaingCapacity fills both remaining-capacity fields in Initialize, where they are
        /// set to the same value.
        /// </summary>
        float _previous_remaining_capacity = 0f; //Wh
        float _current_remaining_capacity =0f; //Wh
        /// <summary>
        /// Holds the consumed capacity for the latest interval. Each UpdateTotalConsumedCapacity
        /// call replaces it; calls do not add to it.
        /// </summary>
        float _total_consumed_capacity = 0f; //Wh


        private EnergyConsumptionData()
        {
        }

        /// <summary>
        /// 初始化，其中包含了初始化具体每个数据的操作。
        /// </summary>
        public override void Initialize()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize begin");
            try
            {
                base.Initialize();

                //初始化目前容量值
                _current_remaining_capacity = GetRemaingCapacity();
                // The previous value starts equal to the current one, so the two begin with no
                // difference.
                _previous_remaining_capacity = _current_remaining_capacity;
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"Initialize has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"Initialize end");
        }


        //残量容量算出式
        public float GetRemaingCapacity()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetRemaingCapacity begin");
            float remainingcapacity = 0;
            try
            {
                //電池残量(%)算出
                int remaingChargePersent = CyviVio.SKU.HardwareInfo.GetBatteryEstimatedChargeRemaining();
                //現在の満充電容量
                int fullChargeCapacity = CyviVio.SKU.HardwareInfo.GetBatteryFullChargeCapacity();
                //電池残量(Wh)
                remainingcapacity = (remaingChargePersent * fullChargeCapacity) / 100;

                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetRemaingCapacity,remaingChargePersent:{remaingChargePersent},fullChargeCapacity:{fullChargeCapacity},remainingcapacity:{remainingcapacity}");

            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"GetRemaingCapacity has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetRemaingCapacity end, remainingcapacity: {remainingcapacity}");
            // Returns 0 when either hardware read throws.
            return remainingcapacity;
        }
        public string EnergyConsumptionTotal
        {
            get
            {
                try
                {
                    // The "0.0" format gives one decimal, for example 2250 becomes "2250.0" and
                    // 0.125 becomes "0.1".
                    return _total_consumed_capacity.ToString("0.0");
                }
                catch (Exception ex)
                {
                    Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"EnergyConsumptionTotal Getter has exception: {ex.Message}");
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// 上報される行為: EnergyConsumptionAverage EnergyConsumptionTotal/StateDuration
        /// </summary>
        public string EnergyConsumptionAverage
        {
            get
            {
                // The average is recomputed on every read from the current total and the current
                // StateDuration.
                return GetEnergyConsumptionAverageImpl();
            }
        }

        public void  UpdateTotalConsumedCapacity(float consumedPercent)
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"UpdateTotalConsumedCapacity begin, consumedPercent:{consumedPercent}");

            try
            {
                // A negative drop means the charge rose during the interval. Clamping it to 0
                // keeps the total from going negative.
                if (consumedPercent < 0)
                {
                    consumedPercent = 0;
                }
                //現在の満充電容量
                int fullChargeCapacity = CyviVio.SKU.HardwareInfo.GetBatteryFullChargeCapacity();
                // consumedPercent is a float, so the division is not truncated. For example, 4.5
                // with 50000 gives 4.5 / 100 * 50000 = 2250.
                _total_consumed_capacity = (consumedPercent / 100 * fullChargeCapacity);

                Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"UpdateTotalConsumedCapacity, _total_consumed_capacity:{_total_consumed_capacity}");
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"UpdateTotalConsumedCapacity has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"UpdateTotalConsumedCapacity end");
        }

        private string GetEnergyConsumptionAverageImpl()
        {
            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetEnergyConsumptionAverageImpl begin");

            string energyConsumptionAverage = string.Empty;
            try
            {
                // int.Parse throws on empty or non-integer text. The catch then logs it and
                // returns the empty string.
                int stateDurationMinute = int.Parse(DataCollection.DataItems.Usage_situation_1.StateTimeData.Instance.StateDuration);
                if (stateDurationMinute != 0)
                {
                    // Example: a total of 2250 over 30 gives 2250 / 30 * 3600 = 270000.0. A
                    // duration of 0 skips the division and leaves the empty string.
                    energyConsumptionAverage = ((_total_consumed_capacity / stateDurationMinute) * 3600).ToString("0.0");
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Log(Logging.Logger.LogSeverity.Error, $"GetEnergyConsumptionAverageImpl has exception: {ex.Message}");
            }

            Logging.Logger.Log(Logging.Logger.LogSeverity.Info, $"GetEnergyConsumptionAverageImpl end, energyConsumptionAverage: {energyConsumptionAverage}");
            return energyConsumptionAverage;
    }
}
}
