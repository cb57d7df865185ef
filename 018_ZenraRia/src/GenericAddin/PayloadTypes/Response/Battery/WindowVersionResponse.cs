/*
 * Response for the Windows version query: only IsWindows11 goes into the JSON payload, and it
 * stays false unless the handler sets it from the registry build number.
 */
using Newtonsoft.Json;
using ZenraRia.PayloadTypes.Response;

 namespace GenericAddin.PayloadTypes.Response.Battery
{
    public class WindowVersionResponse : BaseResponse<WindowVersionResponse>
    {
        public WindowVersionResponse()
        {
            IsWindows11 = false;
        }

        [JsonProperty("IsWindows11")]
        public bool IsWindows11 { get; set; }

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
