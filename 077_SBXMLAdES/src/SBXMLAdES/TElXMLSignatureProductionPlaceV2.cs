/*
 * Holds five parts of a signature production place (street address, city, state or province,
 * postal code and country name) as strings and moves them to and from an XML element in the
 * object's namespace. LoadFromXML resets the fields, checks the element's name and namespace, then
 * reads each child that is present. SaveToXML builds a new element and writes one child per
 * non-empty field, in a fixed order. It follows the same load, save and assign pattern as
 * TElXMLSignatureProductionPlace, with StreetAddress added as the first child. A MetaClass
 * singleton lets shared code create instances by version and name.
 */
using System;

using SBXMLDefs;
using SBXMLUtils;
using SBXMLCore;
using SBXMLSec;
using SBUtils;
using SBStrUtils;
using SBSharedResource;

namespace SBXMLAdES
{
    public class TElXMLSignatureProductionPlaceV2 : TElXMLAdESElement
    {

        /// <summary>
        /// The fields are protected, so subclasses can read them directly, as Assign does on its
        /// source.
        /// </summary>
        protected string FPostalCode;

        protected string FStreetAddress;

        protected string FStateOrProvince;

        protected string FCountryName;

        protected string FCity;

        public TElXMLSignatureProductionPlaceV2(short AVersion) :
            this(AVersion, "SignatureProductionPlaceV2", false)
        {
        }

        public TElXMLSignatureProductionPlaceV2(short AVersion, string AName) :
            this(AVersion, AName, false)
        {
        }

        /// <summary>
        /// Every field starts as EmptyXMLString. The shorter constructors default the element name
        /// to "SignatureProductionPlaceV2" and SupportedV141 to false, so loading a differently
        /// named element needs that name passed here.
        /// </summary>
        public TElXMLSignatureProductionPlaceV2(short AVersion, string AName, bool SupportedV141) :
            base(AVersion, AName, SupportedV141)
        {
            FStreetAddress = SBXMLDefs.__Global.EmptyXMLString;
            FCity = SBXMLDefs.__Global.EmptyXMLString;
            FStateOrProvince = SBXMLDefs.__Global.EmptyXMLString;
            FPostalCode = SBXMLDefs.__Global.EmptyXMLString;
            FCountryName = SBXMLDefs.__Global.EmptyXMLString;
        }

        public override void Destroy()
        {
            // Each of the five string fields is released before the base class tears down its own
            // state.
            SBUtils.__Global.ReleaseString(ref FStreetAddress);
            SBUtils.__Global.ReleaseString(ref FCity);
            SBUtils.__Global.ReleaseString(ref FStateOrProvince);
            SBUtils.__Global.ReleaseString(ref FPostalCode);
            SBUtils.__Global.ReleaseString(ref FCountryName);
            base.Destroy();
        }

        public override void Assign(TElXMLAdESElement Source)
        {
            // Only a TElXMLSignatureProductionPlaceV2 or a subclass of it is accepted, so an
            // instance of TElXMLSignatureProductionPlace fails. The check throws before
            // base.Assign, which leaves this object unchanged.
            if (!(Source is TElXMLSignatureProductionPlaceV2))
                throw new EElXMLAdESError(726275, "Invalid type cast");
            base.Assign(Source);
            FStreetAddress = ((TElXMLSignatureProductionPlaceV2)Source).FStreetAddress;
            FCity = ((TElXMLSignatureProductionPlaceV2)Source).FCity;
            FStateOrProvince = ((TElXMLSignatureProductionPlaceV2)Source).FStateOrProvince;
            FPostalCode = ((TElXMLSignatureProductionPlaceV2)Source).FPostalCode;
            FCountryName = ((TElXMLSignatureProductionPlaceV2)Source).FCountryName;
        }

        public override void Clear()
        {
            base.Clear();
            FStreetAddress = SBXMLDefs.__Global.EmptyXMLString;
            FCity = SBXMLDefs.__Global.EmptyXMLString;
            FStateOrProvince = SBXMLDefs.__Global.EmptyXMLString;
            FPostalCode = SBXMLDefs.__Global.EmptyXMLString;
            FCountryName = SBXMLDefs.__Global.EmptyXMLString;
        }

        public override bool IsEmpty()
        {
            // A field counts as empty when it is null or has length zero, so fields set to null
            // through the properties still count as empty. Any one non-empty field makes the
            // result false.
            return (FStreetAddress == null || FStreetAddress.Length == 0) &&
                (FCity == null || FCity.Length == 0) &&
                (FStateOrProvince == null || FStateOrProvince.Length == 0) &&
                (FPostalCode == null || FPostalCode.Length == 0) &&
                (FCountryName == null || FCountryName.Length == 0);
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLDOMElement lSubElement;

            // Clear runs before the checks, so if the element is null or invalid the previous
            // values are already gone and the object stays cleared.
            Clear();

            if (Element == null)
                throw new EElXMLAdESError(725003, "No XML element available.");

            // The local name is compared against FName without regard to case, but the namespace
            // must match exactly. An element named "SignatureProductionPlace" without the V2 fails
            // unless FName was set to that name.
            if (!(Element is TElXMLDOMElement) ||
                (SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(this.FName)) ||
                (Element.NamespaceURI != FNamespaceURI))
                throw new EElXMLAdESError(725009, "Invalid XML element.");

            // Records the element being read in FXMLElement, just as SaveToXML records the element
            // it builds.
            FXMLElement = Element;

            // Each child is optional and is found by name. A missing child leaves its field at the
            // value Clear set.
            lSubElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "StreetAddress", FNamespaceURI);
            if (lSubElement != null)
            {
                FStreetAddress = SBXMLUtils.__Global.GetStrictTextFromXMLElement(lSubElement);
            }

            FXMLElement = Element;

            lSubElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "City", FNamespaceURI);
            if (lSubElement != null)
            {
                FCity = SBXMLUtils.__Global.GetStrictTextFromXMLElement(lSubElement);
            }

            lSubElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "StateOrProvince", FNamespaceURI);
            if (lSubElement != null)
            {
                FStateOrProvince = SBXMLUtils.__Global.GetStrictTextFromXMLElement(lSubElement);
            }

            lSubElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "PostalCode", FNamespaceURI);
            if (lSubElement != null)
            {
                FPostalCode = SBXMLUtils.__Global.GetStrictTextFromXMLElement(lSubElement);
            }

            lSubElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "CountryName", FNamespaceURI);
            if (lSubElement != null)
            {
                FCountryName = SBXMLUtils.__Global.GetStrictTextFromXMLElement(lSubElement);
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            TElXMLDOMElement result;
            TElXMLDOMElement lElement;

            // Only Document is required. A null Formatter selects the plain path, which adds the
            // text and appends the child directly.
            if (Document == null)
                throw new EElXMLAdESError(725002, "No XML document available.");

            result = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = result;
            // StreetAddress is written first, then City, StateOrProvince, PostalCode and
            // CountryName. A null or empty field writes no child, so with only City set the result
            // holds a single City child.
            if ((FStreetAddress != null) && (FStreetAddress.Length > 0))
            {
                lElement = Document.CreateElementNS(FNamespaceURI, "StreetAddress");
                if (Formatter != null)
                {
                    // The formatter is handed the parent, the new child and the text, and it
                    // appends the child itself, so no AppendChild call follows on this path.
                    Formatter.AppendElementWithText(result, lElement, FStreetAddress, 0);
                }
                else
                {
                    // Without a formatter, the text is put into the child before the child is
                    // attached to the result.
                    SBXMLUtils.__Global.AddTextToXMLElement(FStreetAddress, lElement);
                    result.AppendChild(lElement);
                }
            }

            if ((FCity != null) && (FCity.Length > 0))
            {
                lElement = Document.CreateElementNS(FNamespaceURI, "City");
                if (Formatter != null)
                {
                    Formatter.AppendElementWithText(result, lElement, FCity, 0);
                }
                else
                {
                    SBXMLUtils.__Global.AddTextToXMLElement(FCity, lElement);
                    result.AppendChild(lElement);
                }
            }

            if ((FStateOrProvince != null) && (FStateOrProvince.Length > 0))
            {
                lElement = Document.CreateElementNS(FNamespaceURI, "StateOrProvince");
                if (Formatter != null)
                {
                    Formatter.AppendElementWithText(result, lElement, FStateOrProvince, 0);
                }
                else
                {
                    SBXMLUtils.__Global.AddTextToXMLElement(FStateOrProvince, lElement);
                    result.AppendChild(lElement);
                }
            }

            if ((FPostalCode != null) && (FPostalCode.Length > 0))
            {
                lElement = Document.CreateElementNS(FNamespaceURI, "PostalCode");
                if (Formatter != null)
                {
                    Formatter.AppendElementWithText(result, lElement, FPostalCode, 0);
                }
                else
                {
                    SBXMLUtils.__Global.AddTextToXMLElement(FPostalCode, lElement);
                    result.AppendChild(lElement);
                }
            }

            if ((FCountryName != null) && (FCountryName.Length > 0))
            {
                lElement = Document.CreateElementNS(FNamespaceURI, "CountryName");
                if (Formatter != null)
                {
                    Formatter.AppendElementWithText(result, lElement, FCountryName, 0);
                }
                else
                {
                    SBXMLUtils.__Global.AddTextToXMLElement(FCountryName, lElement);
                    result.AppendChild(lElement);
                }
            }

            return result;
        }

        public string StreetAddress
        {
            get { return FStreetAddress; }
            // The setters accept any value without checks, including null, which IsEmpty and
            // SaveToXML treat as empty.
            set { FStreetAddress = value; }
        }

        public string City
        {
            get { return FCity; }
            set { FCity = value; }
        }

        public string StateOrProvince
        {
            get { return FStateOrProvince; }
            set { FStateOrProvince = value; }
        }

        public string PostalCode
        {
            get { return FPostalCode; }
            set { FPostalCode = value; }
        }

        public string CountryName
        {
            get { return FCountryName; }
            set { FCountryName = value; }
        }

        /// <summary>
        /// Returns the shared singleton, so code holding only a base reference can create more
        /// instances of this type.
        /// </summary>
        public override TElXMLAdESElement.MetaClass GetMetaClass() { return TElXMLSignatureProductionPlaceV2.MetaClass.fInstance; }

        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            internal static readonly TElXMLSignatureProductionPlaceV2.MetaClass fInstance;

            public MetaClass()
            {
            }

            public static TElXMLSignatureProductionPlaceV2.MetaClass Instance
            {
                get { return fInstance; }
            }

            public override Type ActualType { get { return typeof(TElXMLSignatureProductionPlaceV2); } }

            /// <summary>
            /// Builds the single shared instance once, before Instance or GetMetaClass can read it.
            /// </summary>
            static MetaClass()
            {
                fInstance = new TElXMLSignatureProductionPlaceV2.MetaClass();
            }

            public object @new(short AVersion)
            {
                return new TElXMLSignatureProductionPlaceV2(AVersion);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLSignatureProductionPlaceV2(AVersion, AName);
            }

            /// <summary>
            /// Overrides the base factory method. The two shorter overloads are extra and supply
            /// the same defaults as the constructors.
            /// </summary>
            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLSignatureProductionPlaceV2(AVersion, AName, SupportedV141);
            }
        }
    }
}
