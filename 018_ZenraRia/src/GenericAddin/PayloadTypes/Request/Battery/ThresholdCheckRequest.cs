/*
 * Carries a battery number and a checkbox value, read from a JSON payload, which pick and then
 * read or write one registry value per battery.
 */
using Newtonsoft.Json;

// ReSharper disable RedundantDefaultMemberInitializer

namespace GenericAddin.PayloadTypes.Request.Battery
{
    using Evritra.VantageService.Utilities.SerializeUtil;

    public class ThresholdCheckRequest : Serialization<ThresholdCheckRequest>
    {
        // ReSharper disable once NotAccessedField.Global
        [JsonProperty("BatteryNum")]
        public string BatteryNum;

        public ThresholdCheckRequest() { }

        [JsonProperty("CheckVal")]
        public string CheckVal { get; set; }
    }
}
