/*
 * Response for both setting and getting the active power plan, serializing Success and the
 * PowerScheme object as the payload.
 */
using Newtonsoft.Json;
using ZenraRia.PayloadTypes.Response;
using static CALTETIXBatteryUtils.Utils;

namespace ZenraRia.PayloadTypes.Response
{
    public class PowerSchemeResponse : BaseResponse<PowerSchemeResponse>
    {
        public PowerSchemeResponse()
        {
            Success = false;
            // Stays null for the set command and on failure, so the payload then carries a null
            // scheme.
            ActivePowerSchemeGuid = null;
        }

        [JsonProperty("Success")]
        public bool Success { get; set; }

        [JsonProperty("ActivePowerSchemeGuid")]
        public PowerScheme ActivePowerSchemeGuid { get; set; }

        /// <summary>
        /// 将对象转换为Json字符串
        /// </summary>
        /// <returns>Json字符串</returns>
        protected override string PayloadObject()
        {
            return this.ToJson();
        }
    }
}
