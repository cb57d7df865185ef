/*
 * Gives config items an optional JSON-logic filter that decides whether the item is kept. The
 * filter text sits in Filter for JSON and is wrapped as a CDATA section for XML. Applicable
 * evaluates it with a processor and data source shared by all instances.
 */
using System.Xml;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.Jsonlogic;
using Evritra.VantageService.Utilities.Jsonlogic.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evritra.VantageService.ConfigService.Entity
{
    public class FilterAble
    {
        [JsonProperty("filter")]
        [XmlIgnore]
        public string Filter { get; set; }

        [XmlElement("Filter")]
        [JsonIgnore]
        public XmlCDataSection FilterXmlCData
        {
            get
            {
                return Filter == null ? null : new XmlDocument().CreateCDataSection(Filter);
            }
            set
            {
                Filter = value?.Value;
            }
        }

        private static readonly LogicProcessor Processor = new LogicProcessor();
        private static readonly IEvritraFilterDataProvidor DataSource = new DefaultFilterData();

        public bool Applicable()
        {
            if (string.IsNullOrWhiteSpace(Filter))
            {
                return true;
            }

            try
            {
                // Any parse or evaluation exception counts as not applicable, so a malformed
                // filter hides the item.
                return Processor.Evaluate(JToken.Parse(Filter), DataSource).IsTruthy();
            }
            catch
            {
                return false;
            }
        }
    }
}
