/*
 * Models two XML-DSig elements, SignatureMethod and SignedInfo, each of which can read itself from
 * a DOM element and write itself into a DOM document. TElXMLSignedInfo owns a
 * TElXMLSignatureMethodType, a TElXMLReferenceList and an optional extra reference, and it loads
 * and saves them in the child order that XML-DSig gives SignedInfo. Loading always begins with
 * Clear, so an instance holds only what the last element read contained. Saving stores the new
 * element in FXMLElement. The property getters create child objects on demand, so Clear can free
 * them and later reads still get fresh, empty ones.
 */
using System;
using System.Runtime.InteropServices;
namespace SBXMLSig
{
	using SBXMLSec;
	using SBXMLCore;
	using SBXMLDefs;
	using SBUtils;

	/// <summary>
	/// Contains definition of signature method element.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLSignatureMethodType : TElXMLCustomElement
	{
		#region Internal variables

		/// <summary>
		/// Algorithm URI taken from or written to the Algorithm attribute; null and empty both mean
		/// no attribute.
		/// </summary>
		protected internal string FAlgorithm;
		/// <summary>
		/// Truncation length read from the HMACOutputLength child. Zero or less means the child is
		/// absent, and SaveToXML then writes no child.
		/// </summary>
		protected internal int FHMACOutputLength;
		#endregion

		#region Methods

		/// <summary>
		/// Resets the contents of the class.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FAlgorithm = "";
			FHMACOutputLength = 0;
		}

		/// <summary>
		/// Determines whether the contents of the instance is empty (default).
		/// </summary>
		/// <returns>True if it is.</returns>
		public bool IsEmpty()
		{
			// A null algorithm counts the same as an empty one, and a negative output length also
			// counts as empty. This matches SaveToXML, which writes neither part in these cases.
			string tempAlgorithm = FAlgorithm;
			return 
				(tempAlgorithm == null ? 0 : tempAlgorithm.Length) == 0 && 
				(!(FHMACOutputLength > 0));
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new EElXMLSecurityError("No XML element available.");
			
			// Because && binds tighter than ||, the element is accepted when its local name is
			// SignatureMethod and either its namespace is the XML-DSig one or its prefix is ds.
			if (Element.LocalName != "SignatureMethod" || Element.NamespaceURI != 
				"http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds")
				throw new EElXMLSecurityError("Invalid XML element.");
			
			FXMLElement = Element;
			FAlgorithm = Element["Algorithm"];
			// Only a direct child is searched. Its text is trimmed before conversion, so
			// whitespace around the number is accepted.
			TElXMLDOMElement tmpelem = SBXMLSec.__Global.FindChildElementSig(Element, "HMACOutputLength");
			if (tmpelem != null)
				FHMACOutputLength = SBStrUtils.__Global.StrToInt(SBUtils.__Global.Trim(
					SBXMLSec.__Global.GetStrictTextFromXMLElement(tmpelem)));
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLSecurityError("No XML document available.");
			
			TElXMLDOMElement tmpelem;
			string tmpstr;
			TElXMLDOMElement tmpret = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#",
				"SignatureMethod");
			FXMLElement = tmpret;
			string tempAlgorithm = FAlgorithm;
			if ((tempAlgorithm == null ? 0 : tempAlgorithm.Length) > 0)
				tmpret["Algorithm"] = FAlgorithm;
			// With a formatter, the child is added through it; without one, the text is attached
			// and the child appended directly.
			if (FHMACOutputLength > 0)
			{
				tmpelem = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "HMACOutputLength");
				tmpstr = SBStrUtils.__Global.IntToStr(FHMACOutputLength);
				if (Formatter != null)
					Formatter.AppendElementWithText(tmpret, tmpelem, tmpstr, 0);
				else
				{
					SBXMLSec.__Global.AddTextToXMLElement(tmpstr, tmpelem);
					tmpret.AppendChild(tmpelem);
				}
			}
			return tmpret;
		}
		#endregion

		#region Properties
		/// <summary>
		/// The Algorithm, as specified in specification.
		/// </summary>
		public string Algorithm
		{
			get
			{
				return FAlgorithm;
			}
			set
			{
				FAlgorithm = value;
			}
		}

		/// <summary>
		/// The HMAC output length.
		/// </summary>
		public int HMACOutputLength
		{
			get
			{
				return FHMACOutputLength;
			}
			set
			{
				FHMACOutputLength = value;
			}
		}
		#endregion

		#region Constructor and destructor

		public TElXMLSignatureMethodType()
		{
		}
		#endregion
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLSignedInfo : TElXMLCustomElement
	{
		#region Internal variables

		protected internal string FID;
		protected internal string FCanonicalizationMethod;
		protected internal TElXMLSignatureMethodType FSignatureMethod;
		protected internal TElXMLReferenceList FReferences;
		protected internal TElXMLReference FSigPropRef;
		protected internal TElXMLDOMElement FSigPropRefDigestElement;
		#endregion

		#region Internal Methods

		/// <summary>
		/// Builds the element in a new, empty document and returns its canonical form for aMethod.
		/// The caller's own tree is never serialized here.
		/// </summary>
		protected internal string GetXMLCanonical(short aMethod)
		{
			TElXMLDOMDocument tmpdoc = new TElXMLDOMDocument();
			TElXMLDOMElement tmpelem = null;

			try
			{
				tmpelem = SaveToXML(tmpdoc);
				// The detached element has no ancestors to take namespace bindings from, so the
				// default and ds prefixes are declared on it explicitly before canonicalization.
				tmpelem.SetAttributeNS("", "xmlns", "http://www.w3.org/2000/09/xmldsig#");
				tmpelem.SetAttributeNS("", "xmlns:ds", "http://www.w3.org/2000/09/xmldsig#");
				return tmpelem.GetOuterXMLCanonical(aMethod);
				
			}
			finally
			{
				// The element and its temporary document are both released, even when saving or
				// canonicalization throws.
				object tmpobj = tmpelem;
				SBUtils.__Global.FreeAndNil(ref tmpobj);
				tmpelem = tmpobj as TElXMLDOMElement;
				tmpobj = tmpdoc;
				SBUtils.__Global.FreeAndNil(ref tmpobj);
				tmpdoc = tmpobj as TElXMLDOMDocument;
			}

		}

		/// <summary>
		/// Creates the list on first access. Because of this, the References property never returns
		/// null, even after Clear.
		/// </summary>
		protected internal TElXMLReferenceList GetReferences()
		{
			if (FReferences == null)
			{
				FReferences = new TElXMLReferenceList();
				
			}

			return FReferences;

		}

		protected internal TElXMLSignatureMethodType GetSignatureMethod()
		{

			if (FSignatureMethod == null)
			{
				FSignatureMethod = new TElXMLSignatureMethodType();
				
			}

			return FSignatureMethod;

		}
		#endregion

		#region Methods

		/// <summary>
		/// Resets the contents of the class.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			FID = "";
			FCanonicalizationMethod = "";
			// FreeAndNil leaves each field null. The lazy getters then build new, empty children
			// on their next access.
			object tmpobj = FSigPropRef;
			SBUtils.__Global.FreeAndNil(ref tmpobj);
			FSigPropRef = tmpobj as TElXMLReference;
			
			tmpobj = FSignatureMethod;
			SBUtils.__Global.FreeAndNil(ref tmpobj);
			FSignatureMethod = tmpobj as TElXMLSignatureMethodType;
			
			tmpobj = FReferences;
			SBUtils.__Global.FreeAndNil(ref tmpobj);
			FReferences = tmpobj as TElXMLReferenceList;
			
		}

		/// <summary>
		/// Determines whether the contents of the instance is empty (default).
		/// </summary>
		/// <returns>True if it is.</returns>
		public bool IsEmpty()
		{
			string tempID = FID;
			string tempCanonicalizationMethod = FCanonicalizationMethod;

			// Null children count as empty. A set SigPropRef always makes the instance non-empty.
			return (tempID == null ? 0 : tempID.Length) == 
				0 && 
				(tempCanonicalizationMethod == null ? 0 : tempCanonicalizationMethod.Length) == 
				0 && 
				((FSignatureMethod != null) ? FSignatureMethod.IsEmpty() : true) && 
				((FReferences != null) ? FReferences.Count <= 0 : true) && 
				FSigPropRef == null;
			
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new EElXMLSecurityError("No XML element available.");
			
			if (Element.LocalName != "SignedInfo" || Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" 
				&& Element.Prefix != "ds")
				throw new EElXMLSecurityError("Invalid XML element.");
			
			FXMLElement = Element;
			FID = Element["Id"];
			
			// Only the Algorithm attribute of CanonicalizationMethod is kept; any child content is
			// not read.
			TElXMLDOMElement tmpelem = SBXMLSec.__Global.FindChildElementSig(Element, "CanonicalizationMethod");
			if (tmpelem != null)
				FCanonicalizationMethod = tmpelem["Algorithm"];
			
			tmpelem = SBXMLSec.__Global.FindChildElementSig(Element, "SignatureMethod");
			// Goes through the property, so the SignatureMethod object is created only when the
			// element actually has one.
			if (tmpelem != null)
				SignatureMethod.LoadFromXML(tmpelem);
			
			// Only direct children are scanned; Reference elements nested deeper are ignored.
			// NodeType 1 is the DOM element type.
			TElXMLDOMNode prev = Element.FirstChild;
			
			while ((prev != null))
			{
				if ((prev.NodeType == 1) && (prev.LocalName == "Reference") 
					&& (prev.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#"
					|| prev.Prefix == "ds"))
				{
					TElXMLReference reference = new TElXMLReference();
					// The reference is added before it loads. If its LoadFromXML throws, the list
					// keeps that partly filled entry.
					References.Add(reference);
					reference.LoadFromXML(prev as TElXMLDOMElement);
				}
				
				prev = prev.NextSibling;
				
			}

		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLSecurityError("No XML document available.");
			
			TElXMLDOMElement elem;
			int i;

			TElXMLDOMElement tmpret = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#",
				"SignedInfo");
			FXMLElement = tmpret;
			string tempID = FID;
			if ((tempID == null ? 0 : tempID.Length) > 0)
				tmpret["Id"] = FID;
			
			string tempCanonicalizationMethod = FCanonicalizationMethod;
			if ((tempCanonicalizationMethod == null ? 0 : tempCanonicalizationMethod.Length) > 0)
			{
				// Children are written in schema order: CanonicalizationMethod, then
				// SignatureMethod, then each Reference, with SigPropRef last.
				elem = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", 
					"CanonicalizationMethod");
				elem["Algorithm"] = FCanonicalizationMethod;
				
				if (Formatter != null)
					Formatter.AppendElement(tmpret, elem);
				else
					tmpret.AppendChild(elem);
				
			}

			try
			{
				// An empty signature method is left out entirely rather than written as a bare
				// element.
				if (FSignatureMethod != null && !FSignatureMethod.IsEmpty())
				{
					if (Formatter != null)
						Formatter.AppendElement(tmpret, FSignatureMethod, Document);
					else
						tmpret.AppendChild(FSignatureMethod.SaveToXML(Document));
					
				}
				if (FReferences != null)
					for (i = 0; i <= FReferences.Count - 1; i++)
					{
						if (Formatter != null)
							Formatter.AppendElement(tmpret, FReferences[i], Document);
						else
							tmpret.AppendChild(FReferences[i].SaveToXML(Document));
					}
				if (FSigPropRef != null)
				{
					if (Formatter != null)
						elem = Formatter.AppendElement(tmpret, FSigPropRef, Document);
					else
					{
						elem = FSigPropRef.SaveToXML(Document);
						tmpret.AppendChild(elem);
					}
					// The DigestValue element inside the output is kept so that code with access
					// to this field can reach it after saving.
					FSigPropRefDigestElement = SBXMLSec.__Global.FindChildElementSig(elem, "DigestValue");
					
				}
			}
			catch
			{
				// The partly built SignedInfo element is released before the exception propagates.
				object tmpobj = tmpret;
				SBUtils.__Global.FreeAndNil(ref tmpobj);
				tmpret = tmpobj as TElXMLDOMElement;
				throw;
			}
			
			return tmpret;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Stores the ID of the SignedInfo element.
		/// </summary>
		public string ID 
		{							
			get
			{
				return FID;
			}
			set
			{
				FID = value;
			}
		}

		/// <summary>
		/// Specifies the canonicalization method.
		/// </summary>
		public string CanonicalizationMethod 
		{							
			get
			{
				return FCanonicalizationMethod;
			}
			set
			{
				FCanonicalizationMethod = value;
			}
		}

		/// <summary>
		/// Specifies the signature method.
		/// </summary>
		public TElXMLSignatureMethodType SignatureMethod 
		{							
			get
			{
				return GetSignatureMethod();
			}
			// Stores the object as given. Clear later frees whatever is held here.
			set
			{
				FSignatureMethod = value;
			}
		}

		/// <summary>
		/// Specifies the list of references that point to the resources to get signed.
		/// </summary>
		public TElXMLReferenceList References 
		{							
			get
			{
				return GetReferences();
			}
			set
			{
				FReferences = value;
			}
		}

		public TElXMLReference SigPropRef
		{
			get
			{
				return FSigPropRef;
			}
		}
		#endregion

		public TElXMLSignedInfo()
		{
		}
	}
}
