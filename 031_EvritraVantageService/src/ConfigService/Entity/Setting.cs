/*
 * A keyed setting with weighted string values: the key comes from the key attribute, and each
 * Choice gives a Value element and a percent attribute for the roll.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evritra.VantageService.ConfigService.Entity
{
    public class Setting : FilterAble
    {
        [XmlAttribute("key")] public string Key { get; set; }

        [XmlArray("Choices"), XmlArrayItem("Choice")]
        public List<SettingValue> Choices { get; set; }
    }

    public class SettingValue : IRollAble
    {
        [XmlElement("Value")] public string Value { get; set; }

        [XmlAttribute(AttributeName = "percent")]
        public int Percent { get; set; }
    }
}
