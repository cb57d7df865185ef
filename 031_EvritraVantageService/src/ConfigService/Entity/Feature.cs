using System.Xml.Serialization;

namespace Evritra.VantageService.ConfigService.Entity
{
    /// <summary>
    /// Percent is the rollout share used by the roll; the value kept per Name is stored as a bool.
    /// </summary>
    public class Feature : FilterAble, IRollAble
    {
        /// <summary>
        /// Name sample: [FeatureToggle.TheFeatureName].
        /// Name of the feature you want to give the toggle
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "percent")]
        public int Percent { get; set; }
    }
}
