using CyviVio.Utils;

namespace CyviVio
{
    public class PredictedTime
    {
        /// <summary>
        /// The remaining battery charge in percent.
        /// </summary>
        public static float GetBatteryLifePercent() => PowerModeUtils.GetBatteryLifePercentPercent();
    }
}
