/*
 * Holds one issuer-name and serial-number pair for a certificate reference and converts it to and
 * from an XML element. LoadFromXML clears the object, checks the element, then fills the issuer
 * RDN and the serial bytes from the X509IssuerName and X509SerialNumber children. SaveToXML writes
 * the same two children back, issuer name first. Clear keeps the element name, namespace and
 * prefix set by the constructor, so an instance can be reloaded many times.
 */
using System;
using SBConstants;
using SBUtils;
using SBX509;
using SBRDN;
using SBStrUtils;
using SBXMLUtils;
using SBXMLDefs;
using SBXMLCore;
using SBCryptoProv;

namespace SBXMLSec
{
	public class TElXMLIssuerSerial : TElXMLCustomElement
	{
		
		/// <summary>
		/// The two child elements are always created in this XML Signature namespace, even when the
		/// outer element uses another namespace given to the constructor.
		/// </summary>
		private const String XMLDSigNamespace = "http://www.w3.org/2000/09/xmldsig#";
		
		private const short FormatPlainText = 0;
		
		protected String FName;
		
		protected String FNamespaceURI;
		
		protected String FPrefix;
		
		protected TElRelativeDistinguishedName FIssuerRDN;
		
		protected byte[] FSerialNumber;
		
		protected Boolean FHexSerialNumber;
		
		public TElXMLIssuerSerial()
			: base()
		{
			FIssuerRDN = new TElRelativeDistinguishedName();
			FName = "X509IssuerSerial";
			FNamespaceURI = XMLDSigNamespace;
			FPrefix = "ds";
			SBUtils.__Global.SetLength(ref FSerialNumber, 0);
			FHexSerialNumber = false;
		}
		
		public TElXMLIssuerSerial(String AName, String ANamespaceURI, String APrefix)
			: base()
		{
			FIssuerRDN = new TElRelativeDistinguishedName();
			FName = AName;
			FNamespaceURI = ANamespaceURI;
			FPrefix = APrefix;
			SBUtils.__Global.SetLength(ref FSerialNumber, 0);
			FHexSerialNumber = false;
		}
		
		public override void Destroy()
		{
			object __tmpvar__;
			__tmpvar__ = FIssuerRDN;
			SBUtils.__Global.FreeAndNil(ref __tmpvar__);
			FIssuerRDN = (TElRelativeDistinguishedName)__tmpvar__;
			SBUtils.__Global.ReleaseArray(ref FSerialNumber);
			SBUtils.__Global.ReleaseString(ref FName);
			SBUtils.__Global.ReleaseString(ref FNamespaceURI);
			SBUtils.__Global.ReleaseString(ref FPrefix);
			base.Destroy();
		}
		
		/// <summary>
		/// Empties the RDN and the serial but keeps the name, namespace and prefix, which
		/// LoadFromXML still needs for its check.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FIssuerRDN.Clear();
			SBUtils.__Global.SetLength(ref FSerialNumber, 0);
		}
		
		public Boolean IsEmpty()
		{
			// A null serial and a zero-length serial both count as no serial, so the object is
			// empty only when the RDN also has no entries.
			return FIssuerRDN.Count == 0 && (FSerialNumber == null || FSerialNumber.Length == 0);
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement AElement;
			// Clearing comes before the checks, so a rejected element leaves this object empty
			// rather than holding older values.
			Clear();
			if (Element == null)
			{
				throw new EElXMLSecurityError(725003, "No XML element available.");
			}
			// An element passes when its local name matches and either its namespace or its prefix
			// matches; it is rejected only when both differ.
			if (!(Element is TElXMLDOMElement) || Element.LocalName != FName || Element.NamespaceURI != FNamespaceURI && Element.Prefix != FPrefix)
			{
				throw new EElXMLSecurityError(725009, "Invalid XML element.");
			}
			FXMLElement = Element;
			AElement = SBXMLSec.__Global.FindChildElementSig(Element, "X509SerialNumber");
			if (AElement != null)
			{
				// A missing X509SerialNumber child leaves the serial empty from Clear; whitespace
				// around the text is trimmed before conversion.
				FSerialNumber = SBXMLUtils.__Global.ConvertBigIntToBinary(SBStrUtils.__Global.StringTrim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(AElement)), true);
			}
			AElement = SBXMLSec.__Global.FindChildElementSig(Element, "X509IssuerName");
			if (AElement != null)
			{
				SBXMLSec.__Global.ExtractRDN(SBXMLUtils.__Global.GetStrictTextFromXMLElement(AElement), FIssuerRDN);
			}
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Element;
			TElXMLDOMElement ChildElement;
			String Text = null;
			if (Document == null)
			{
				throw new EElXMLError(725002, "No XML document available.");
			}
			Element = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Element;
			try
			{
				ChildElement = Document.CreateElementNS(XMLDSigNamespace, "X509IssuerName");
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(Element, ChildElement, SBXMLSec.__Global.FormatRDN(FIssuerRDN), FormatPlainText);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(SBXMLSec.__Global.FormatRDN(FIssuerRDN), ChildElement);
					Element.AppendChild(ChildElement);
				}
				ChildElement = Document.CreateElementNS(XMLDSigNamespace, "X509SerialNumber");
				// With HexSerialNumber set, the bytes are written with BinaryToString; otherwise
				// ConvertBinaryToBigInt turns them into number text. A null serial is passed with
				// a length of zero.
				if (HexSerialNumber)
				{
					Text = SBUtils.__Global.BinaryToString(FSerialNumber, 0, FSerialNumber != null ? FSerialNumber.Length : 0);
				}
				else
				{
					Text = SBXMLUtils.__Global.ConvertBinaryToBigInt(FSerialNumber, true);
				}
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(Element, ChildElement, Text, FormatPlainText);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(Text, ChildElement);
					Element.AppendChild(ChildElement);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref Text);
			}
			return Element;
		}
		
		public TElRelativeDistinguishedName IssuerRDN
		{
			get
			{
				return FIssuerRDN;
			}
		}
		
		public byte[] SerialNumber
		{
			get
			{
				return FSerialNumber;
			}
			set
			{
				// Stores the array passed in, not a copy, so later changes the caller makes to it
				// show up here.
				FSerialNumber = value;
			}
		}
		
		public Boolean HexSerialNumber
		{
			get
			{
				return FHexSerialNumber;
			}
			set
			{
				FHexSerialNumber = value;
			}
		}
	}
}
