/*
 * XML shape of the subscription section: Service elements under Services and Addin elements under
 * Addins. GetSubscription merges both lists into one map.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.ConfigService.Entity
{
    public class ServiceSubscription : Serialization<ServiceSubscription>
    {
        [XmlArray("Services"), XmlArrayItem("Service")]
        public List<AbRollOutComponent> Services { get; set; }

        [XmlArray("Addins"), XmlArrayItem("Addin")]
        public List<AbRollOutComponent> Addins { get; set; }
    }
}
