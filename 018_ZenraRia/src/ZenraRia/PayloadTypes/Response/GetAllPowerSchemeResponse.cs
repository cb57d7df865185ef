/*
 * Response listing every power scheme; Success and the scheme list form the JSON payload.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ZenraRia.PayloadTypes.Response;
using static CALTETIXBatteryUtils.Utils;

namespace ZenraRia.PayloadTypes.Response
{
    public class GetAllPowerSchemeResponse : BaseResponse<GetAllPowerSchemeResponse>
    {
        public GetAllPowerSchemeResponse()
        {
            // Starts empty, so the payload shows an empty list rather than null when fetching
            // fails.
            PowerSchemeGuidList = new List<PowerScheme>();
        }

        [JsonProperty("Success")]
        public bool Success { get; set; }

        [JsonProperty("PowerSchemeGuidList")]
        public IList<PowerScheme> PowerSchemeGuidList { get; set; }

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
