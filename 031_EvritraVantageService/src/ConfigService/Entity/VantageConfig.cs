/*
 * Root of the XML config: the subscription and front-end sections plus the Feature and Setting
 * lists, which VantageConfigExtensions turns into filtered, keyed maps for the roll code.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.ConfigService.Entity
{
    public class VantageConfig : Serialization<VantageConfig>
    {
        public ServiceSubscription Subscription { get; set; }
        public FrontEndSubscription FrontEnd { get; set; }

        [XmlArray("Features"), XmlArrayItem("Feature")]
        public List<Feature> Features { get; set; }

        [XmlArray("Settings"), XmlArrayItem("Setting")]
        public List<Setting> Settings { get; set; }
    }
}
