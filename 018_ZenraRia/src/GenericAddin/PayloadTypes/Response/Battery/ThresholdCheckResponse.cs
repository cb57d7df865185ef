/*
 * Response for the threshold-check commands: Success and CheckVal form the JSON payload, while the
 * base Code and Desc travel only in the response envelope.
 */
using Newtonsoft.Json;
using ZenraRia.PayloadTypes.Response;  

namespace GenericAddin.PayloadTypes.Response.Battery
{
    public class ThresholdCheckResponse : BaseResponse<ThresholdCheckResponse>
    {
        public ThresholdCheckResponse()
        {
            Success = false;
            // Empty rather than null, so a failed read still serializes a string.
            CheckVal = string.Empty;
        }

        [JsonProperty("Success")]
        public bool Success { get; set; }

        [JsonProperty("CheckVal")]
        public string CheckVal { get; set; }

        protected override string PayloadObject()
        {
            return this.ToJson();
        }
    }
}
