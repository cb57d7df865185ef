/*
 * Represents a SAML NameID-style element: a text value plus optional NameQualifier,
 * SPNameQualifier, Format and SPProvidedID attributes. LoadFromXML accepts only an element whose
 * local name equals FElementName, resets state through Clear and reads each attribute, falling
 * back to the unspecified format when Format is absent. SaveToXML rebuilds an element of that name
 * in the SAML 2.0 assertion namespace. CompareTo and Assign cover all five data fields, and Assign
 * also copies the element name.
 */
using System;
using SBXMLCore;

namespace SBXMLSAMLCore
{
	public class TElSAMLNameIDElement : TElSAMLID
	{
		/// <summary>
		/// This local name is checked on load and used on save. Only the constructor and Assign set
		/// it, and only Destroy releases it.
		/// </summary>
		protected String FElementName;
		protected String FValue;
		protected String FNameQualifier;
		protected String FSPNameQualifier;
		protected String FFormat;
		protected String FSPProvidedID;

		/// <summary>
		/// FElementName is left out here, so Clear keeps the name that loads are matched against.
		/// </summary>
		void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FValue);
			SBUtils.__Global.ReleaseString(ref FNameQualifier);
			SBUtils.__Global.ReleaseString(ref FSPNameQualifier);
			SBUtils.__Global.ReleaseString(ref FFormat);
			SBUtils.__Global.ReleaseString(ref FSPProvidedID);
		}

		public TElSAMLNameIDElement() :
			base()
		{
			FElementName = "NameID";
			// Every string field starts non-null. SaveToXML skips fields equal to EmptyString, so
			// a new element writes only the Format attribute.
			FFormat = "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified";
	
			FValue = SBStrUtils.__Global.EmptyString;
			FNameQualifier = SBStrUtils.__Global.EmptyString;
			FSPNameQualifier = SBStrUtils.__Global.EmptyString;
			FSPProvidedID = SBStrUtils.__Global.EmptyString;
		}

		public override void Destroy()
		{
			Cleanup();
			SBUtils.__Global.ReleaseString(ref FElementName);
			base.Destroy();
		}

		public override void Assign(TElSAMLElement Other)
		{
			if (!(Other is TElSAMLNameIDElement))
				throw new EElSAMLError("Invalid type cast");

			// base.Assign shares the handler and DOM element. Cleanup then releases the old
			// strings before the other element's values are copied over.
			base.Assign(Other);
			Cleanup();
			var aelhother = Other as TElSAMLNameIDElement;

			FElementName = aelhother.FElementName;
			FValue = aelhother.FValue;
			FNameQualifier = aelhother.FNameQualifier;
			FSPNameQualifier = aelhother.FSPNameQualifier;
			FFormat = aelhother.FFormat;
			FSPProvidedID = aelhother.FSPProvidedID;
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		public override Boolean CompareTo(TElSAMLID Other)
		{
			TElSAMLNameIDElement AELHashOther;
			Boolean Result;
			
			Result = false;
			if (!(Other is TElSAMLNameIDElement))
				return Result;

			AELHashOther = Other as TElSAMLNameIDElement;
			// All five data fields must match; the element name is not compared.
			return ((FValue == AELHashOther.FValue) && (FNameQualifier == AELHashOther.FNameQualifier) &&
				(FSPNameQualifier == AELHashOther.FSPNameQualifier) && (FFormat == AELHashOther.FFormat) &&
				(FSPProvidedID == AELHashOther.FSPProvidedID));
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");
			
			if (Element.LocalName != FElementName)
				throw new EElSAMLError(725009, "Invalid XML element.");

			// Clear releases prior values, so a missing attribute leaves its field released.
			// Format is the exception: it is reset to the unspecified format below.
			Clear();
			FXMLElement = Element;

			var temp = Element.Attributes.GetNamedItem("NameQualifier");
			if (temp != null)
				FNameQualifier = (temp as TElXMLDOMAttr).Value;

			temp = Element.Attributes.GetNamedItem("SPNameQualifier");
			if (temp != null)
				FSPNameQualifier = (temp as TElXMLDOMAttr).Value;

			temp = Element.Attributes.GetNamedItem("Format");
			if (temp != null)
				FFormat = (temp as TElXMLDOMAttr).Value;
			else
				FFormat = "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified";

			temp = Element.Attributes.GetNamedItem("SPProvidedID");
			if (temp != null)
				FSPProvidedID = (temp as TElXMLDOMAttr).Value;

			// Value comes from the element's text content, whereas the inherited TextValue returns
			// inner XML.
			FValue = Element.TextContent;
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			var result = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", FElementName);
			if (FNameQualifier != SBStrUtils.__Global.EmptyString)
				result.SetAttribute("NameQualifier", FNameQualifier);
			if (FSPNameQualifier != SBStrUtils.__Global.EmptyString)
				result.SetAttribute("SPNameQualifier", FSPNameQualifier);
			if (FFormat != SBStrUtils.__Global.EmptyString)
				result.SetAttribute("Format", FFormat);
			if (FSPProvidedID != SBStrUtils.__Global.EmptyString)
				result.SetAttribute("SPProvidedID", FSPProvidedID);
			// The value is written as text content, not parsed as markup.
			result.TextContent = FValue;
		    return result;
		}

		public String Value { get { return FValue; } set { FValue = value; } }
		public String NameQualifier { get { return FNameQualifier; } set { FNameQualifier = value; } }
		public String SPNameQualifier { get { return FSPNameQualifier; } set { FSPNameQualifier = value; } }
		public String Format { get { return FFormat; } set { FFormat = value; } }
		public String SPProvidedID { get { return FSPProvidedID; } set { FSPProvidedID = value; } }
	}
}
