/*
 * Holds the four parts of a signature production place (city, state or province, postal code and
 * country name) as strings and moves them to and from an XML element in the object's namespace.
 * LoadFromXML resets the fields, checks the element and reads each child that is present.
 * SaveToXML writes a child for each non-empty field, in a fixed order. Assign copies the fields
 * from another instance of this type, and the MetaClass singleton lets shared code create
 * instances by version and name.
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
    public class TElXMLSignatureProductionPlace : TElXMLAdESElement
    {

        protected string FPostalCode;

        protected string FStateOrProvince;

        protected string FCountryName;

        protected string FCity;

        public TElXMLSignatureProductionPlace(short AVersion) :
            this(AVersion, "SignatureProductionPlace", false)
        {
        }

        public TElXMLSignatureProductionPlace(short AVersion, string AName) :
            this(AVersion, AName, false)
        {
        }

        /// <summary>
        /// Every field starts as EmptyXMLString. The shorter constructors default the element name
        /// to "SignatureProductionPlace" and SupportedV141 to false.
        /// </summary>
        public TElXMLSignatureProductionPlace(short AVersion, string AName, bool SupportedV141) :
            base(AVersion, AName, SupportedV141)
        {
            FCity = SBXMLDefs.__Global.EmptyXMLString;
            FStateOrProvince = SBXMLDefs.__Global.EmptyXMLString;
            FPostalCode = SBXMLDefs.__Global.EmptyXMLString;
            FCountryName = SBXMLDefs.__Global.EmptyXMLString;
        }

        public override void Destroy()
        {
            // Each string field is released before the base class tears down its own state.
            SBUtils.__Global.ReleaseString(ref FCity);
            SBUtils.__Global.ReleaseString(ref FStateOrProvince);
            SBUtils.__Global.ReleaseString(ref FPostalCode);
            SBUtils.__Global.ReleaseString(ref FCountryName);
            base.Destroy();
        }

        public override void Assign(TElXMLAdESElement Source)
        {
            // The type check runs before base.Assign, so a wrong source throws and leaves this
            // object unchanged. The four strings are then copied by reference.
            if (!(Source is TElXMLSignatureProductionPlace))
                throw new EElXMLAdESError(726275, "Invalid type cast");
            base.Assign(Source);
            FCity = ((TElXMLSignatureProductionPlace)Source).FCity;
            FStateOrProvince = ((TElXMLSignatureProductionPlace)Source).FStateOrProvince;
            FPostalCode = ((TElXMLSignatureProductionPlace)Source).FPostalCode;
            FCountryName = ((TElXMLSignatureProductionPlace)Source).FCountryName;
        }

        public override void Clear()
        {
            base.Clear();
            FCity = SBXMLDefs.__Global.EmptyXMLString;
            FStateOrProvince = SBXMLDefs.__Global.EmptyXMLString;
            FPostalCode = SBXMLDefs.__Global.EmptyXMLString;
            FCountryName = SBXMLDefs.__Global.EmptyXMLString;
        }

        public override bool IsEmpty()
        {
            // A field counts as empty when it is null or has length zero, so a field set to null
            // through a property still counts as empty. One non-empty field makes the result
            // false.
            return (FCity == null || FCity.Length == 0) &&
                (FStateOrProvince == null || FStateOrProvince.Length == 0) &&
                (FPostalCode == null || FPostalCode.Length == 0) &&
                (FCountryName == null || FCountryName.Length == 0);
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLDOMElement lSubElement;

            // Clear runs before the checks, so after any failure below the old values are already
            // gone and the object is left cleared.
            Clear();

            if (Element == null)
                throw new EElXMLAdESError(725003, "No XML element available.");

            // The local name is compared against FName without regard to case, but the namespace
            // must match exactly. For example, an element named "signatureproductionplace" in the
            // right namespace passes.
            if (!(Element is TElXMLDOMElement) ||
                (SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(this.FName)) ||
                (Element.NamespaceURI != FNamespaceURI))
                throw new EElXMLAdESError(725009, "Invalid XML element.");

            // Records the element being read in FXMLElement, just as SaveToXML records the element
            // it builds.
            FXMLElement = Element;

            // Each child is optional and is looked up by name. A missing child leaves its field at
            // the value Clear gave it.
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
            // Null or empty fields write no child element, so a fully empty object saves as a bare
            // element. Children follow the order City, StateOrProvince, PostalCode, CountryName.
            if ((FCity != null) && (FCity.Length > 0))
            {
                lElement = Document.CreateElementNS(FNamespaceURI, "City");
                if (Formatter != null)
                {
                    // The formatter is handed the parent, the new child and the text, and it
                    // appends the child itself, so no AppendChild call follows on this path.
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

        public string City
        {
            get { return FCity; }
            // The setters accept any value without checks, including null, which IsEmpty and
            // SaveToXML treat as empty.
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
        public override TElXMLAdESElement.MetaClass GetMetaClass() { return TElXMLSignatureProductionPlace.MetaClass.fInstance; }

        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            internal static readonly TElXMLSignatureProductionPlace.MetaClass fInstance;

            public MetaClass()
            {
            }

            public static TElXMLSignatureProductionPlace.MetaClass Instance
            {
                get { return fInstance; }
            }

            public override Type ActualType { get { return typeof(TElXMLSignatureProductionPlace); } }

            /// <summary>
            /// Builds the single shared instance once, before Instance or GetMetaClass can read it.
            /// </summary>
            static MetaClass()
            {
                fInstance = new TElXMLSignatureProductionPlace.MetaClass();
            }

            public object @new(short AVersion)
            {
                return new TElXMLSignatureProductionPlace(AVersion);
            }

            public object @new(short AVersion, string AName)
            {
                return new TElXMLSignatureProductionPlace(AVersion, AName);
            }

            /// <summary>
            /// Overrides the base factory method. The two shorter overloads are extra and supply
            /// the same defaults as the constructors.
            /// </summary>
            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLSignatureProductionPlace(AVersion, AName, SupportedV141);
            }
        }
    }
}
