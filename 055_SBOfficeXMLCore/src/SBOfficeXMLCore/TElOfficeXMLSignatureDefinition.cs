/*
 * Reads and writes an OXPS SignatureDefinition element: SpotID and SignerName attributes, plus
 * optional SpotLocation, Intent, SignBy and SigningLocation child elements. LoadFromXML clears all
 * fields, checks the root's name against the signature-definitions namespace, then fills each
 * field from its child if present, looking children up in the root's own namespace. SaveToXML
 * writes in the namespace's DefaultVersion, adds SpotLocation only when its PageURI is non-empty,
 * and always writes the three text children. When a formatter is supplied, children are appended
 * through it; otherwise they are appended directly. The spot location object is owned: it is
 * created in the constructor, cleared in Clear and freed in Destroy.
 */
using System;
using SBXMLCore;
using SBXMLUtils;
using SBOfficeCommon;
using static SBXMLUtils.__Global;
using static SBXMLDefs.__Global;
using static SBUtils.__Global;
using static SBOfficeXMLCore.__Global;

namespace SBOfficeXMLCore
{
    /// <summary>
    /// The SignBy string and the SignByUTC DateTime view share the single field FSignBy.
    /// </summary>
    public class TElOfficeXMLSignatureDefinition : TElXMLCustomElement
    {
        private string FIntent;
        /// <summary>
        /// Sign-by time kept as XML date-time text; SignByUTC parses and formats it on demand.
        /// </summary>
        private string FSignBy;
        private string FSigningLocation;
        private string FSignerName;
        private string FSpotID;
        /// <summary>
        /// Owned spot location; it is reused in place rather than replaced on load.
        /// </summary>
        private TElOfficeXMLSpotLocation FSpotLocation;
        private DateTime GetSignByUTC()
        {
            // Parses the stored text on every read, so the result follows whatever string SignBy
            // last held.
            return XMLStringToDateTime(FSignBy);
        }

        private void SetSignByUTC(DateTime Value)
        {
            // Formats with the date-time-with-Z pattern and overwrites the SignBy string.
            FSignBy = DateTimeToXMLString(Value, TSBXMLDateTimeFormat.sbxdtfDateTimeZ);
        }
        public TElOfficeXMLSignatureDefinition() : base()
        {
            FSpotLocation = new TElOfficeXMLSpotLocation();
            FIntent = EmptyXMLString;
            FSignBy = EmptyXMLString;
            FSignerName = EmptyXMLString;
            FSigningLocation = EmptyXMLString;
            FSpotID = EmptyXMLString;
        }

        public override void Destroy()
        {
            object T_O_obj;
            T_O_obj = FSpotLocation;
            FreeAndNil(ref T_O_obj);
            FSpotLocation = (TElOfficeXMLSpotLocation)T_O_obj;
            ReleaseString(ref FIntent);
            ReleaseString(ref FSignBy);
            ReleaseString(ref FSignerName);
            ReleaseString(ref FSigningLocation);
            ReleaseString(ref FSpotID);
            base.Destroy();
        }

        public override void Clear()
        {
            base.Clear();
            // The spot location is reset in place, so the reference from the SpotLocation property
            // stays valid.
            FSpotLocation.Clear();
            FIntent = EmptyXMLString;
            FSignBy = EmptyXMLString;
            FSignerName = EmptyXMLString;
            FSigningLocation = EmptyXMLString;
            FSpotID = EmptyXMLString;
        }

        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLDOMElement child;
            Clear();
            if (Element == null)
            {
                throw new EElOfficeXMLParseError(734211, "No XML element available");
            }

            if (!((Element is TElXMLDOMElement) && (((TElXMLDOMElement)Element).LocalName == "SignatureDefinition")) || 
                !oxpsSignatureDefinitionsNamespace.IsEqual(Element.NamespaceURI))
            {
                throw new EElOfficeXMLParseError(734210, "Invalid XML element");
            }

            FXMLElement = Element;
            // SpotID and SignerName are read as unprefixed attributes; a missing one leaves the
            // field as set by Clear.
            FSpotID = Element.get_AttribStrings("SpotID");
            FSignerName = Element.get_AttribStrings("SignerName");
            // Child elements are searched in the namespace the root was actually read with. A
            // missing child keeps its field at the Clear default.
            child = FindChildElement(Element, "SpotLocation", Element.NamespaceURI, "");
            if (child != null)
            {
                // Loads into the existing owned object instead of creating a new one.
                FSpotLocation.LoadFromXML(child);
            }

            child = FindChildElement(Element, "Intent", Element.NamespaceURI, "");
            if (child != null)
            {
                // Intent, SignBy and SigningLocation hold the text of their elements as returned
                // by GetStrictTextFromXMLElement.
                FIntent = GetStrictTextFromXMLElement(child);
            }

            child = FindChildElement(Element, "SignBy", Element.NamespaceURI, "");
            if (child != null)
            {
                FSignBy = GetStrictTextFromXMLElement(child);
            }

            child = FindChildElement(Element, "SigningLocation", Element.NamespaceURI, "");
            if (child != null)
            {
                FSigningLocation = GetStrictTextFromXMLElement(child);
            }
        }

        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            TElXMLDOMElement child;
            TElXMLDOMElement result;
            if (Document == null)
            {
                throw new EElOfficeXMLError(734212, "No XML document available");
            }

            // The element is created in the namespace's DefaultVersion, whichever accepted
            // namespace URI was used on load.
            result = Document.CreateElementNS(oxpsSignatureDefinitionsNamespace.DefaultVersion, "SignatureDefinition");
            FXMLElement = result;
            result.set_AttribStrings("SpotID", FSpotID);
            result.set_AttribStrings("SignerName", FSignerName);
            // SpotLocation is written only when its PageURI is non-empty, so a definition without
            // a page carries no SpotLocation child.
            if ((FSpotLocation.PageURI == null ? 0 : FSpotLocation.PageURI.Length) > 0)
            {
                // With a formatter, the formatter appends the child; without one, the spot
                // location saves itself and is appended directly.
                if (Formatter != null)
                {
                    Formatter.AppendElement(result, FSpotLocation, Document);
                }
                else
                {
                    child = FSpotLocation.SaveToXML(Document);
                    result.AppendChild(child);
                }
            }

            // Intent is written on every save, even when empty, as are SignBy and SigningLocation
            // below.
            child = Document.CreateElementNS(oxpsSignatureDefinitionsNamespace.DefaultVersion, "Intent");
            if (Formatter != null)
            {
                Formatter.AppendElementWithText(result, child, FIntent, 0);
            }
            else
            {
                AddTextToXMLElement(FIntent, child);
                result.AppendChild(child);
            }

            // SignBy writes the stored string unchanged; it is not reformatted through SignByUTC.
            child = Document.CreateElementNS(oxpsSignatureDefinitionsNamespace.DefaultVersion, "SignBy");
            if (Formatter != null)
            {
                Formatter.AppendElementWithText(result, child, FSignBy, 0);
            }
            else
            {
                AddTextToXMLElement(FSignBy, child);
                result.AppendChild(child);
            }

            child = Document.CreateElementNS(oxpsSignatureDefinitionsNamespace.DefaultVersion, "SigningLocation");
            if (Formatter != null)
            {
                Formatter.AppendElementWithText(result, child, FSigningLocation, 0);
            }
            else
            {
                AddTextToXMLElement(FSigningLocation, child);
                result.AppendChild(child);
            }

            return result;
        }

        public string Intent
        {
            get { return FIntent; }

            set { FIntent = value; }
        }

        public string SignBy
        {
            get { return FSignBy; }

            set { FSignBy = value; }
        }

        public DateTime SignByUTC
        {
            get { return GetSignByUTC(); }

            set { SetSignByUTC(value); }
        }

        public string SigningLocation
        {
            get { return FSigningLocation; }

            set { FSigningLocation = value; }
        }

        public string SignerName
        {
            get { return FSignerName; }

            set { FSignerName = value; }
        }

        public string SpotID
        {
            get { return FSpotID; }

            set { FSpotID = value; }
        }


        /// <summary>
        /// Read-only; callers change the owned spot location object in place.
        /// </summary>
        public TElOfficeXMLSpotLocation SpotLocation
        {
            get { return FSpotLocation; }
        }
    }
}
