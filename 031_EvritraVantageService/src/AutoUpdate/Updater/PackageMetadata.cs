/*
 * Describes the PackageMetaData.xml that AddinValidator reads: each Assembly entry gives a file
 * name and its expected hash as XML attributes.
 */
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.AutoUpdate.Updater
{
    public class PackageMetadata : Serialization<PackageMetadata>
    {
        public class Assembly
        {
            [XmlAttribute]
            public string Name { get; set; }
            [XmlAttribute]
            public string Hash { get; set; }
        }

        public PackageMetadata.Assembly[] Assemblies { get; set; }
    }
}
