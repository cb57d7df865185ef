/*
 * Base for the typed responses. It keeps an error code and description out of the JSON and builds
 * the host Response envelope. Each subclass supplies the payload text by overriding PayloadObject.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace ZenraRia.PayloadTypes.Response
{
    public class BaseResponse<T> : Serialization<T>
    {
        public BaseResponse()
        {
            // Code 0 with Desc "Succeed" is the default; handlers overwrite both only when an
            // exception is caught.
            Code = 0;
            Desc = "Succeed";
        }

        [JsonIgnore]
        public int Code { get; set; }

        [JsonIgnore]
        public string Desc { get; set; }

        protected virtual string PayloadObject()
        {
            // A subclass that does not override this sends an empty payload.
            return "";
        }

        public Evritra.VantageService.Utilities.Contract.Response CreateResponseObject()
        {
            var response = new Evritra.VantageService.Utilities.Contract.Response
            {
                ErrorCode = Code,
                ErrorDesc = Desc,
                Payload = "",
                Type = ResponseType.Sync
            };
            // Runs when the envelope is built, so the payload reflects the property values at that
            // moment.
            response.Payload = this.PayloadObject();
            return response;
        }
    }
}
