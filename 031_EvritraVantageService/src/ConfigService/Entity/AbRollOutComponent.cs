/*
 * XML-mapped rollout entry that inherits from FilterAble and carries a name attribute, a runAs
 * attribute, and a Choices element holding Choice items read as VersionChoice.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.Addin;

namespace Evritra.VantageService.ConfigService.Entity
{
    public class AbRollOutComponent : FilterAble
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlArray("Choices")]
        [XmlArrayItem("Choice")]
        public List<VersionChoice> Choices { get; set; }

        [XmlAttribute("runAs")]
        public RunAs RunAs { get; set; }
    }
}
