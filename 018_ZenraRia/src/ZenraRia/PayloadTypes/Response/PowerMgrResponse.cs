/*
 * Response for the PowerMgr start command: its payload is just the Success flag, which stays false
 * until the handler sets it.
 */
using Newtonsoft.Json;

namespace ZenraRia.PayloadTypes.Response
{
    public class PowerMgrResponse : BaseResponse<PowerMgrResponse>
    {
        public PowerMgrResponse()
        {
            Success = false;
        }

        [JsonProperty("Success")]
        public bool Success { get; set; }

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
