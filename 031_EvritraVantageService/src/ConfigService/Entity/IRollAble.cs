/*
 * Exposes an integer Percent, stored as XML attribute "percent", which GetChoiceDiff compares.
 */
using System.Xml.Serialization;

namespace Evritra.VantageService.ConfigService.Entity
{
    public interface IRollAble
    {
        [XmlAttribute(AttributeName = "percent")]
        int Percent { get; set; }
    }
}
