/*
 * Maps a subscription XML document onto objects for XmlSerializer. The root holds a PackageList of
 * Package elements, and each Package carries a PackageInformation element and an
 * ApplicabilityFilter list of Filter entries.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Evritra.Modern.CoreTypes.Models;

namespace Evritra.Vantage.SetupUtility.Model
{
    /// <summary>
    /// The empty namespace makes the root element match only when it has no XML namespace.
    /// </summary>
    [XmlRoot(ElementName = "ImControllerSubscription",Namespace ="")]
    public class PackageSubscription
    {
        [XmlArray("PackageList")]
        [XmlArrayItem("Package")]
        public List<Package> PackageList { get; set; }
    }

    [Serializable()]
    [System.Xml.Serialization.XmlRoot("Package")]
    public sealed class Package
    {
        [XmlElement("PackageInformation")]
        public PackageInformation PackageInformation { get; set; }

        /// <summary>
        /// The wrapper element is ApplicabilityFilter and each child element is Filter.
        /// </summary>
        [XmlArray("ApplicabilityFilter")]
        [XmlArrayItem("Filter")]
        public Filter[] ApplicabilityFilter { get; set; }
    }
    [Serializable()]
    [System.Xml.Serialization.XmlRoot("PackageInformation")]
    public sealed class PackageInformation
    {
        /// <summary>
        /// The name comes from an XML attribute, not a child element.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
