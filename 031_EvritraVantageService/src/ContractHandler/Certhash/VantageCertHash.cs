/*
 * Cert hash list read from repeated "Hash" XML elements and written to JSON as "hashList".
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.VantageService.ContractHandler.Certhash
{
    [XmlRoot(ElementName = "VantageCertHash")]
    public class VantageCertHash : Serialization<VantageCertHash>
    {
        [XmlElement(ElementName = "Hash")]
        [JsonProperty("hashList")]
        public List<string> Hash { get; set; }
    }
}
