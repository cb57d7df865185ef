/*
 * One version of a component, read from XML attributes. The percent attribute is its rollout
 * share, and File, Hash and ManifestHash fill the UpdateComponent or AddinManifest built when this
 * version is chosen.
 */
using System.Xml.Serialization;

namespace Evritra.VantageService.ConfigService.Entity
{
    public class VersionChoice : IRollAble
    {
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }

        [XmlAttribute(AttributeName = "percent")]
        public int Percent { get; set; }

        [XmlAttribute(AttributeName = "hash")]
        public string Hash { get; set; }

        [XmlAttribute(AttributeName = "file")]
        public string File { get; set; }

        [XmlAttribute(AttributeName = "manifestHash")]
        public string ManifestHash { get; set; }
    }
}
