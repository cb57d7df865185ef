/*
 * XML shape of the front-end section: main apps as MainApp elements under Entries and sub-apps as
 * SubApp elements under SubApps, all read as AbRollOutComponent.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.ConfigService.Entity
{
    public class FrontEndSubscription : Serialization<FrontEndSubscription>
    {
        [XmlArray, XmlArrayItem("MainApp")]
        public List<AbRollOutComponent> Entries { get; set; }

        [XmlArray("SubApps"), XmlArrayItem("SubApp")]
        public List<AbRollOutComponent> SubApps { get; set; }
    }
}
