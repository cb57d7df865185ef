using Newtonsoft.Json;
using solvetra.projects.eDelivery;

namespace solvetra.ParamsParser {
    /// <summary>
    /// Params of the e-delivery workflow: the letter to send, under "Model".
    /// </summary>
    public class EDeliveryParser : BaseParser {
        [JsonProperty]
        internal EDeliveryModel Model = new EDeliveryModel();
    }
}
