/*
 * Represents a SAML 2.0 BaseID element that holds two optional qualifier strings and reads them
 * from, or writes them to, the XML DOM. LoadFromXML checks the element name, resets state through
 * Clear, and then copies the NameQualifier and SPNameQualifier attributes. SaveToXML builds a new
 * element in the assertion namespace and writes only the qualifiers that differ from the empty
 * string. CompareTo treats two BaseIDs as equal when both qualifiers match.
 */
using System;
using SBXMLCore;

namespace SBXMLSAMLCore
{
	public class TElSAMLBaseIDElement : TElSAMLID
	{
		protected String FNameQualifier;
		protected String FSPNameQualifier;

		/// <summary>
		/// Releases both qualifier strings. Destroy and Clear share it, so a reload never keeps a
		/// value from an earlier load.
		/// </summary>
		void Cleanup()
		{
			SBUtils.__Global.ReleaseString(ref FNameQualifier);
			SBUtils.__Global.ReleaseString(ref FSPNameQualifier);
		}

		public override void Destroy()
		{
			Cleanup();
			base.Destroy();
		}

		public override void Clear()
		{
			Cleanup();
			base.Clear();
		}

		public override Boolean CompareTo(TElSAMLID Other)
		{
			TElSAMLBaseIDElement AELHashOther;
			Boolean Result;
			
			Result = false;
			if (!(Other is TElSAMLBaseIDElement))
				return Result;

			AELHashOther = Other as TElSAMLBaseIDElement;
			// Equality uses only the two qualifiers. C# string == compares by value, so two null
			// qualifiers also count as equal.
			return ((FNameQualifier == AELHashOther.FNameQualifier) && (FSPNameQualifier == AELHashOther.FSPNameQualifier));			
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if (Element == null)
				throw new EElSAMLError(725003, "No XML element available.");
			
			if (Element.LocalName != "BaseID")
				throw new EElSAMLError(725009, "Invalid XML element.");

			// Clear runs before FXMLElement is set, so an attribute missing from this element
			// leaves its qualifier released.
			Clear();
			FXMLElement = Element;

			var temp = Element.Attributes.GetNamedItem("NameQualifier");
			if (temp != null)
				FNameQualifier = (temp as TElXMLDOMAttr).Value;

			temp = Element.Attributes.GetNamedItem("SPNameQualifier");
			if (temp != null)
				FSPNameQualifier = (temp as TElXMLDOMAttr).Value;
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			// A new element is created on every call. FXMLElement is neither read nor updated
			// here.
			var result = __Global.CreateElementNS(Document, "urn:oasis:names:tc:SAML:2.0:assertion", "BaseID");
			if (FNameQualifier != SBStrUtils.__Global.EmptyString)
				result.SetAttribute("NameQualifier", FNameQualifier);
			if (FSPNameQualifier != SBStrUtils.__Global.EmptyString)
				result.SetAttribute("SPNameQualifier", FSPNameQualifier);

			return result;
		}

		public String NameQualifier { get { return FNameQualifier; } set { FNameQualifier = value; } }
		public String SPNameQualifier { get { return FSPNameQualifier; } set { FSPNameQualifier = value; } }
	}
}
