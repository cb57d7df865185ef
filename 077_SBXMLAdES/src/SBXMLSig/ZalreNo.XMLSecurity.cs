/*
 * Represents XML-DSig SignatureMethod, SignedInfo, Manifest, SignatureProperties and Object
 * elements as objects that read from and write to DOM elements. Each LoadFromXML calls Clear
 * first, then checks the element's local name and its namespace or "ds" prefix. It remembers the
 * element and fills fields from attributes and child elements. Each SaveToXML builds a new element
 * in the given document, writes only non-empty values, and appends children either directly or
 * through an optional formatter. SignedInfo nests a SignatureMethod and a reference list; Object
 * keeps a mixed list of parsed children and cloned DOM nodes.
 */
using System;
using SBUtils;
using SBStrUtils;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLCore;
using SBXMLSec;

namespace SBXMLSig
{

/// <summary>
/// Holds the Algorithm URI, an optional HMAC output length and optional algorithm parameters read
/// from, or written into, the child elements of a SignatureMethod element.
/// </summary>
public class TElXMLSignatureMethodType : TElXMLCustomElement
{
	
	protected internal string FAlgorithm;
	
	/// <summary>
	/// Zero means no HMACOutputLength child; SaveToXML writes the child only when the value is
	/// positive.
	/// </summary>
	protected internal int FHMACOutputLength;
	
	/// <summary>
	/// Owned by this object: Clear and Destroy free it. It holds either the ParametersR3411
	/// parameters or the RSAPSSParams parameters, never both.
	/// </summary>
	protected internal TElXMLAlgorithmParameters FParameters;
	
	public TElXMLSignatureMethodType() : base()
	{
		FAlgorithm = SBXMLDefs.__Global.EmptyXMLString;
		FParameters = null;
		FHMACOutputLength = 0;
	}
	
	public override void  Destroy()
	{
		object tmpObject = null;
		tmpObject = FParameters;
		SBUtils.__Global.FreeAndNil(ref tmpObject);
		FParameters =(TElXMLAlgorithmParameters) tmpObject;
		// Releases the string only after the owned parameters are freed, then lets the base class
		// finish teardown.
		SBUtils.__Global.ReleaseString(ref FAlgorithm);
		base.Destroy();
	}
	
	public override void  Clear()
	{
		object tmpObject = null;
		
		base.Clear();
		FAlgorithm = SBXMLDefs.__Global.EmptyXMLString;
		FHMACOutputLength = 0;
		tmpObject = FParameters;
		SBUtils.__Global.FreeAndNil(ref tmpObject);
		FParameters =(TElXMLAlgorithmParameters) tmpObject;
	}
	
	/// <summary>
	/// Counts as empty when Algorithm is null or "" and the HMAC length is not positive. Parameters
	/// are not checked, so an object holding only parameters still reports empty.
	/// </summary>
	public bool IsEmpty()
	{
		string tempStr = null;
		System.Boolean VarEmpty1 = false;
		tempStr = FAlgorithm;
		VarEmpty1 =((tempStr != null)?tempStr.Length:0) == 0 && !(FHMACOutputLength > 0);
		return  VarEmpty1;
	}
	
	/// <summary>
	/// Reads the Algorithm attribute, then the optional HMACOutputLength and parameter children.
	/// Calling Clear first frees any earlier parameters, so a reload never mixes old and new data.
	/// </summary>
	public override void  LoadFromXML(TElXMLDOMElement Element)
	{
		TElXMLDOMElement Node = null;
		
		Clear();
		
		if (Element == null)
			throw new EElXMLSecurityError(725006, "No XML element available.");
		// Accepts the element if the local name matches and either the namespace is the XML-DSig
		// one or the prefix is "ds". An element with a "ds" prefix bound to another namespace
		// still passes.
		if ((!(Element.LocalName == "SignatureMethod") || (Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds")))
			throw new EElXMLSecurityError(725009, "Invalid XML element.");
		
		FXMLElement = Element;
		FAlgorithm = Element.get_AttribStrings("Algorithm");
		Node = SBXMLSec.__Global.FindChildElementSig(Element, "HMACOutputLength");
		if (Node != null)
		{
			// Surrounding whitespace in the element text is trimmed before the integer conversion,
			// so "  128 " gives 128.
			FHMACOutputLength = SBStrUtils.__Global.StrToInt(SBStrUtils.__Global.StringTrim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Node)));
		}
		
		Node = SBXMLUtils.__Global.FindChildElement(Element, "ParametersR3411", "urn:ietf:params:xml:ns:cpxmlsec", "cpxmlsec");
		if (Node != null)
		{
			// Clear has just set FParameters to null, so the first parameter child found always
			// creates a fresh object here.
			if (FParameters == null)
			{
				FParameters = new TElXMLGOSTR3411Parameters();
			}
			else if (!(FParameters is TElXMLGOSTR3411Parameters))
				throw new EElXMLError(725009, "Invalid XML element.");
			FParameters.LoadFromXML(Node);
		}
		
		
		Node = SBXMLUtils.__Global.FindChildElement(Element, "RSAPSSParams", "http://www.w3.org/2007/05/xmldsig-more#", "pss");
		if (Node != null)
		{
			if (FParameters == null)
			{
				FParameters = new TElXMLRSAPSSParameters();
			}
			else if (!(FParameters is TElXMLRSAPSSParameters))
				throw new EElXMLError(725009, "Invalid XML element.");
			FParameters.LoadFromXML(Node);
		}
	}
	
	/// <summary>
	/// Builds a new SignatureMethod element, remembers it in FXMLElement, and returns it for the
	/// caller to attach. Document must not be null.
	/// </summary>
	public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
	{
		TElXMLDOMElement Result = null;
		TElXMLDOMElement Element = null;
		string v = null;
		string tempStr = null;
		
		if (Document == null)
			throw new EElXMLSecurityError(725002, "No XML document available.");
		Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "SignatureMethod");
		FXMLElement = Result;
		
		// * optional attribs
		// Algorithm
		if ((tempStr = FAlgorithm) != null && tempStr.Length > 0)
		{
			Result.set_AttribStrings("Algorithm", FAlgorithm);
		}
		
		// The finally block releases the temporary text of the length even if creating or
		// appending the child throws.
		try
		{
			if (FHMACOutputLength > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "HMACOutputLength");
				v = SBStrUtils.__Global.IntToStr(FHMACOutputLength);
				if (Formatter != null)
				{
					// With a formatter, the formatter inserts the element with its text,
					// presumably to control layout. Without one, the text is added and the element
					// appended directly.
					Formatter.AppendElementWithText(Result, Element, v, 0);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(v, Element);
					Result.AppendChild(Element);
				}
			}
		}
		finally
		{
			SBUtils.__Global.ReleaseString(ref v);
		}
		
		if (FParameters != null)
		{
			if (Formatter != null)
			{
				Formatter.AppendElement(Result, FParameters, Document);
			}
			else
			{
				// A parameters object may return null from SaveToXML; in that case nothing is
				// appended.
				Element = FParameters.SaveToXML(Document);
				if (Element != null)
				{
					Result.AppendChild(Element);
				}
			}
		}
		return Result;
	}


    #region Properties

    public string Algorithm
    {
        get { return FAlgorithm; }
        set { FAlgorithm = value; }
    }

    public int HMACOutputLength
    {
        get { return FHMACOutputLength; }
        set { FHMACOutputLength = value; }
    }

    /// <summary>
    /// The setter does not free the object it replaces. The new value becomes owned by this object,
    /// because Clear and Destroy free whatever FParameters holds.
    /// </summary>
    public TElXMLAlgorithmParameters Parameters
    {
        get { return FParameters; }
        set { FParameters = value; }
    }

    #endregion
}


/// <summary>
/// Holds the contents of a SignedInfo element: Id, canonicalization method with an optional
/// inclusive-namespace prefix list, signature method, the list of references, and an extra
/// reference stored in FSigPropRef.
/// </summary>
public class TElXMLSignedInfo : TElXMLCustomElement
{
	
	protected internal string FID;
	
	protected internal string FCanonicalizationMethod;
	
	/// <summary>
	/// PrefixList of an exc-c14n InclusiveNamespaces child of CanonicalizationMethod. It is written
	/// only when a canonicalization method is also set.
	/// </summary>
	protected internal string FInclNSPrefixList;
	
	/// <summary>
	/// The prefix under which SaveToXML declares the exc-c14n namespace on CanonicalizationMethod.
	/// It defaults to "ec", and Clear does not reset it.
	/// </summary>
	protected internal string FExclCanonPrefix;
	
	protected internal TElXMLSignatureMethodType FSignatureMethod;
	
	protected internal TElXMLReferenceList FReferences;
	
	/// <summary>
	/// Freed by Clear and Destroy. SaveToXML writes it after all entries of FReferences.
	/// </summary>
	protected internal TElXMLReference FSigPropRef;
	
	/// <summary>
	/// Not owned. SaveToXML points it at the DigestValue child of the element just saved for
	/// FSigPropRef, so that node can be reached after saving.
	/// </summary>
	protected internal TElXMLDOMElement FSigPropRefDigestElement;
	
	/// <summary>
	/// True only when this object created FReferences itself in GetReferences. It decides whether
	/// Clear, Destroy and SetReferences free the list or just drop it.
	/// </summary>
	protected internal bool FOwnReferences;
	
	/// <summary>
	/// Creates the list on first access and marks it as owned, so reading References never returns
	/// null.
	/// </summary>
	protected internal TElXMLReferenceList GetReferences()
	{
		TElXMLReferenceList Result = null;
		if (FReferences == null)
		{
			FReferences = new TElXMLReferenceList();
			FOwnReferences = true;
		}
		Result = FReferences;
		return Result;
	}
	
	/// <summary>
	/// Creates the signature method on first access. LoadFromXML relies on this through the
	/// SignatureMethod property.
	/// </summary>
	protected internal TElXMLSignatureMethodType GetSignatureMethod()
	{
		TElXMLSignatureMethodType Result = null;
		if (FSignatureMethod == null)
		{
			FSignatureMethod = new TElXMLSignatureMethodType();
		}
		Result = FSignatureMethod;
		return Result;
	}
	
	/// <summary>
	/// Returning early when the same list is assigned again keeps an owned list from being freed
	/// and then stored. An assigned list is never owned, so this object will not free it later.
	/// </summary>
	protected internal void SetReferences(TElXMLReferenceList Value)
	{
		object tmpObject = null;
		
		if (Value == FReferences)
			return;
		
		if (FOwnReferences)
		{
			tmpObject = FReferences;
			SBUtils.__Global.FreeAndNil(ref tmpObject);
			FReferences =(TElXMLReferenceList) tmpObject;
		}
		FOwnReferences = false;
		FReferences = Value;
	}
	
	public TElXMLSignedInfo() : base()
	{
		FID = SBXMLDefs.__Global.EmptyXMLString;
		FCanonicalizationMethod = SBXMLDefs.__Global.EmptyXMLString;
		FInclNSPrefixList = SBXMLDefs.__Global.EmptyXMLString;
		// "ec" is the prefix used unless the ExclusiveCanonicalizationPrefix property is changed.
		FExclCanonPrefix = "ec";
		FSignatureMethod = null;
		FReferences = null;
		FOwnReferences = false;
		FSigPropRef = null;
		FSigPropRefDigestElement = null;
	}
	
	public override void  Destroy()
	{
		object tmpObject = null;
		
		tmpObject = FSignatureMethod;
		SBUtils.__Global.FreeAndNil(ref tmpObject);
		FSignatureMethod =(TElXMLSignatureMethodType) tmpObject;
		// A list supplied from outside is only detached, never freed, because its owner is the
		// caller.
		if (FOwnReferences)
		{
			tmpObject = FReferences;
			SBUtils.__Global.FreeAndNil(ref tmpObject);
			FReferences =(TElXMLReferenceList) tmpObject;
		}
		else
		{
			FReferences = null;
		}
		tmpObject = FSigPropRef;
		SBUtils.__Global.FreeAndNil(ref tmpObject);
		FSigPropRef =(TElXMLReference) tmpObject;
		SBUtils.__Global.ReleaseString(ref FID);
		SBUtils.__Global.ReleaseString(ref FCanonicalizationMethod);
		SBUtils.__Global.ReleaseString(ref FInclNSPrefixList);
		SBUtils.__Global.ReleaseString(ref FExclCanonPrefix);
		FSigPropRefDigestElement = null;
		base.Destroy();
	}
	
	public override void  Clear()
	{
		object tmpObject = null;
		
		base.Clear();
		FID = SBXMLDefs.__Global.EmptyXMLString;
		FCanonicalizationMethod = SBXMLDefs.__Global.EmptyXMLString;
		FInclNSPrefixList = SBXMLDefs.__Global.EmptyXMLString;
		tmpObject = FSigPropRef;
		SBUtils.__Global.FreeAndNil(ref tmpObject);
		FSigPropRef =(TElXMLReference) tmpObject;
		tmpObject = FSignatureMethod;
		SBUtils.__Global.FreeAndNil(ref tmpObject);
		FSignatureMethod =(TElXMLSignatureMethodType) tmpObject;
		if (FOwnReferences)
		{
			tmpObject = FReferences;
			SBUtils.__Global.FreeAndNil(ref tmpObject);
			FReferences =(TElXMLReferenceList) tmpObject;
		}
		else
		{
			FReferences = null;
		}
		FOwnReferences = false;
	}
	
	/// <summary>
	/// Counts as empty only if Id and canonicalization method are empty, the signature method is
	/// absent or empty, there are no references, and there is no FSigPropRef. The prefix list is
	/// not checked.
	/// </summary>
	public bool IsEmpty()
	{
		string tempStr = null;
		System.Boolean VarEmpty1 = false;
		
		tempStr = FID;
		VarEmpty1 =((tempStr != null)?tempStr.Length:0) == 0 && ((tempStr = FCanonicalizationMethod) != null ? tempStr.Length : 0) == 0 && (FSignatureMethod == null ? true : FSignatureMethod.IsEmpty()) && (FReferences == null ? true : FReferences.Count <= 0) && FSigPropRef == null;
		return  VarEmpty1;
	}
	
	/// <summary>
	/// Reads Id and CanonicalizationMethod, then SignatureMethod. It then collects every direct
	/// Reference child, in document order, into the reference list.
	/// </summary>
	public override void  LoadFromXML(TElXMLDOMElement Element)
	{
		TElXMLSignedInfo _this = this;
		TElXMLDOMElement Node = null;
		TElXMLReference Reference = null;
		TElXMLDOMNode cur = null;
		
		Clear();
		if (Element == null)
			throw new EElXMLSecurityError(725006, "No XML element available.");
		if ((!(Element.LocalName == "SignedInfo") || (Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds")))
			throw new EElXMLSecurityError(725009, "Invalid XML element.");
		
		FXMLElement = Element;
		FID = Element.get_AttribStrings("Id");
		Node = SBXMLSec.__Global.FindChildElementSig(Element, "CanonicalizationMethod");
		if (Node != null)
		{
			FCanonicalizationMethod = Node.get_AttribStrings("Algorithm");
			// Apart from InclusiveNamespaces in the exc-c14n namespace, CanonicalizationMethod may
			// contain only text and comments; any other child throws. If several
			// InclusiveNamespaces appear, the last one's PrefixList is kept.
			cur = Node.FirstChild;
			
			while (cur != null)
			{
				if ((cur.NodeType == SBXMLCore.TXMLNodeType.ELEMENT_NODE && cur.LocalName == "InclusiveNamespaces" && cur.NamespaceURI == "http://www.w3.org/2001/10/xml-exc-c14n#"))
				{
					FInclNSPrefixList = ((TElXMLDOMElement) cur).get_AttribStrings("PrefixList");
				}
				else
				{
					if (!(cur.NodeType == SBXMLCore.TXMLNodeType.TEXT_NODE || cur.NodeType == SBXMLCore.TXMLNodeType.COMMENT_NODE))
						throw new EElXMLTransformError(725009, "Invalid XML element.");
				}
				cur = cur.NextSibling;
			}
		}
		Node = SBXMLSec.__Global.FindChildElementSig(Element, "SignatureMethod");
		if (Node != null)
		{
			// Goes through the property so the signature method is created on demand, since Clear
			// left it null.
			_this.SignatureMethod.LoadFromXML(Node);
		}
		// Scans all direct children rather than looking up one, because SignedInfo can hold any
		// number of Reference elements.
		cur = Element.FirstChild;
		while (cur != null)
		{
			if ((cur.NodeType == SBXMLCore.TXMLNodeType.ELEMENT_NODE && cur.LocalName == "Reference" && (cur.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#" || cur.Prefix == "ds")))
			{
				Reference = new TElXMLReference();
				// Goes through the References property, which creates an owned list after Clear
				// has dropped the previous one.
				_this.References.Add(Reference);
				Reference.LoadFromXML((TElXMLDOMElement) cur);
			}
			cur = cur.NextSibling;
		}
	}
	
	/// <summary>
	/// Writes the children in a fixed order: CanonicalizationMethod, then SignatureMethod, then
	/// each reference, then FSigPropRef. Each is written only when set.
	/// </summary>
	public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
	{
		int i = 0;
		
		TElXMLDOMElement Result = null;
		TElXMLDOMElement Node = null;
		TElXMLDOMElement Child = null;
		string tempStr = null;
		
		if (Document == null)
			throw new EElXMLSecurityError(725002, "No XML document available.");
		Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "SignedInfo");
		FXMLElement = Result;
		
		if ((tempStr = FID) != null && tempStr.Length > 0)
		{
			Result.set_AttribStrings("Id", FID);
		}
		
		if ((tempStr = FCanonicalizationMethod) != null && tempStr.Length > 0)
		{
			Node = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "CanonicalizationMethod");
			
			Node.set_AttribStrings("Algorithm", FCanonicalizationMethod);
			
			if (Formatter != null)
			{
				Formatter.AppendElement(Result, Node);
			}
			else
			{
				Result.AppendChild(Node);
			}
			
			if ((tempStr = FInclNSPrefixList) != null && tempStr.Length > 0)
			{
				Child = Document.CreateElementNS("http://www.w3.org/2001/10/xml-exc-c14n#", "InclusiveNamespaces");
				// The exc-c14n namespace is declared on the CanonicalizationMethod element itself,
				// under FExclCanonPrefix, so the InclusiveNamespaces child can use it.
				SBXMLUtils.__Global.AddPrefixes(Node, FExclCanonPrefix, "http://www.w3.org/2001/10/xml-exc-c14n#");
				Child.set_AttribStrings("PrefixList", FInclNSPrefixList);
				if (Formatter != null)
				{
					Formatter.AppendElement(Node, Child);
				}
				else
				{
					Node.AppendChild(Child);
				}
			}
		}
		
		try
		{
			// A signature method with no algorithm and no positive HMAC length is left out
			// entirely, even if it exists.
			if (FSignatureMethod != null && !FSignatureMethod.IsEmpty())
			{
				if (Formatter != null)
				{
					Formatter.AppendElement(Result, FSignatureMethod, Document);
				}
				else
				{
					// * save
					Result.AppendChild(FSignatureMethod.SaveToXML(Document));
				}
			}
			
			if (FReferences != null)
			{
				{
					i = 0;
					while (i <= FReferences.Count - 1)
					{
						// * save references
						if (Formatter != null)
						{
							Formatter.AppendElement(Result, FReferences[i], Document);
						}
						else
						{
							Result.AppendChild(FReferences[i].SaveToXML(Document));
						}
						++i;
					}
				}
			}
			if (FSigPropRef != null)
			{
				if (Formatter != null)
				{
					Node = Formatter.AppendElement(Result, FSigPropRef, Document);
				}
				else
				{
					Node = FSigPropRef.SaveToXML(Document);
					Result.AppendChild(Node);
				}
				// The lookup searches the element just saved for FSigPropRef and keeps its
				// DigestValue child. It is null if that child is absent.
				FSigPropRefDigestElement = SBXMLSec.__Global.FindChildElementSig(Node, "DigestValue");
			}
			
			return Result;
		}
		catch (Exception )
		{
			object fp = Result;
			SBUtils.__Global.FreeAndNil(ref fp);
			Result =(TElXMLDOMElement) fp;
			throw;
		}
	}


    #region Properties

    public string ID
    {
        get { return FID; }
        set { FID = value; }
    }

    public string CanonicalizationMethod
    {
        get { return FCanonicalizationMethod; }
        set { FCanonicalizationMethod = value; }
    }

    public string ExclusiveCanonicalizationPrefix
    {
        get { return FExclCanonPrefix; }
        set { FExclCanonPrefix = value; }
    }

    public string InclusiveNamespacesPrefixList
    {
        get { return FInclNSPrefixList; }
        set { FInclNSPrefixList = value; }
    }

    public TElXMLSignatureMethodType SignatureMethod
    {
        get { return GetSignatureMethod(); }
        set { FSignatureMethod = value; }
    }

    public TElXMLReferenceList References
    {
        get { return GetReferences(); }
        set { SetReferences(value); }
    }

    public TElXMLReference SigPropRef
    {
        get { return FSigPropRef; }
    }

    #endregion
}

/// <summary>
/// A Manifest is itself the reference list: its items are the Reference entries, and it adds only
/// an Id and the DOM element it was last loaded from or saved to.
/// </summary>
public class TElXMLManifest : TElXMLReferenceList
{
	
	protected internal TElXMLDOMElement FXMLElement;
	
	protected internal string FID;
	
	public TElXMLManifest() : base()
	{
		FID = SBXMLDefs.__Global.EmptyXMLString;
		FXMLElement = null;
	}
	
	public override void  Destroy()
	{
		SBUtils.__Global.ReleaseString(ref FID);
		FXMLElement = null;
		base.Destroy();
	}
	
	public override void  Clear()
	{
		base.Clear();
		FID = SBXMLDefs.__Global.EmptyXMLString;
		FXMLElement = null;
	}
	
	/// <summary>
	/// Counts as empty when Id is empty and the list holds no references.
	/// </summary>
	public bool IsEmpty()
	{
		TElXMLManifest _this = this;
		string tempStr = null;
		System.Boolean IsEmpty = false;
		tempStr = FID;
		IsEmpty =((tempStr != null)?tempStr.Length:0) == 0 && !(_this.Count > 0);
		return  IsEmpty;
	}
	
	/// <summary>
	/// Clear empties the inherited list first, so loading replaces earlier references rather than
	/// appending to them. Each Reference child is added before it is parsed.
	/// </summary>
	public void  LoadFromXML(TElXMLDOMElement Element)
	{
		TElXMLManifest _this = this;
		TElXMLReference Reference = null;
		TElXMLDOMNode Node = null;
		
		Clear();
		
		if (Element == null)
			throw new EElXMLSecurityError(725006, "No XML element available.");
		if ((!(Element.LocalName == "Manifest") || (Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds")))
			throw new EElXMLSecurityError(725009, "Invalid XML element.");
		
		FXMLElement = Element;
		Node = Element.FirstChild;
		while (Node != null)
		{
			if ((Node.NodeType == SBXMLCore.TXMLNodeType.ELEMENT_NODE && Node.LocalName == "Reference" && (Node.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#" || Node.Prefix == "ds")))
			{
				Reference = new TElXMLReference();
				_this.Add(Reference);
				Reference.LoadFromXML((TElXMLDOMElement) Node);
			}
			Node = Node.NextSibling;
		}
	}
	
	/// <summary>
	/// Formatter defaults to null, so Object can call this without one. Each reference is written
	/// in list order after the optional Id attribute.
	/// </summary>
	public TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter = null)
	{
		TElXMLManifest _this = this;

		int i = 0;
		string tempStr = null;
        TElXMLDOMElement Result;
		
		if (Document == null)
			throw new EElXMLSecurityError(725002, "No XML document available.");
		Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Manifest");
		FXMLElement = Result;
		
		if ((tempStr = FID) != null && tempStr.Length != 0)
		{
			Result.set_AttribStrings("Id", FID);
		}
		
		{
			for (i = 0; i <= _this.Count - 1; i++)
			{
				if (Formatter != null)
				{
					Formatter.AppendElement(Result, _this[i], Document);
				}
				else
				{
					Result.AppendChild(_this[i].SaveToXML(Document));
				}
			}
		}
		return Result;
	}


    #region Properties

    public TElXMLDOMElement XMLElement
    {
        get { return FXMLElement; }
        set { FXMLElement = value; }
    }

    public string ID
    {
        get { return FID; }
        set { FID = value; }
    }

    #endregion
}

/// <summary>
/// Sets the base class to use the "Signature" name prefix, the XML-DSig namespace and the "ds"
/// prefix, so the inherited logic handles SignatureProperties elements.
/// </summary>
public class TElXMLSignatureProperties : TElXMLProperties
{
	
	public TElXMLSignatureProperties() : base()
	{
		FNamePrefix = "Signature";
		FNamespaceURI = "http://www.w3.org/2000/09/xmldsig#";
		FPrefix = "ds";
	}
}

/// <summary>
/// Holds an Object element: Id, MimeType, Encoding and a list of content items, either parsed
/// XML-DSig structures or cloned DOM nodes.
/// </summary>
public class TElXMLObject : TElXMLCustomElement
{

	protected internal string FID;
	
	protected internal string FMimeType;

    protected internal string FEncoding;
	
	/// <summary>
	/// Items are TElXMLSignatureProperties, TElXMLManifest, TElXMLSignature or TElXMLDOMNode
	/// clones, in document order. The object owns them: ClearData disposes them.
	/// </summary>
	protected internal System.Collections.ArrayList FDataList;

    #region Methods

    /// <summary>
    /// Disposes every item that implements IDisposable and nulls each slot before emptying the
    /// list. Clear and Destroy both go through here.
    /// </summary>
    protected internal void ClearData()
    {
        for (int i = 0; i <= FDataList.Count - 1; i++)
        {
            if ((FDataList[i] is IDisposable))
                ((IDisposable)(FDataList[i])).Dispose();
            FDataList[i] = null;
        }
        FDataList.Clear();
    }

    #endregion
	
	public TElXMLObject() : base()
	{
		FDataList = new System.Collections.ArrayList();
		FID = SBXMLDefs.__Global.EmptyXMLString;
		FMimeType = SBXMLDefs.__Global.EmptyXMLString;
		FEncoding = SBXMLDefs.__Global.EmptyXMLString;
	}
	
	public override void  Destroy()
	{
		TElXMLObject _this = this;
		object tmpObject = null;
		
		_this.ClearData();
		tmpObject = FDataList;
		SBUtils.__Global.FreeAndNil(ref tmpObject);
		FDataList =(System.Collections.ArrayList) tmpObject;
		SBUtils.__Global.ReleaseString(ref FID);
		SBUtils.__Global.ReleaseString(ref FMimeType);
		SBUtils.__Global.ReleaseString(ref FEncoding);
		base.Destroy();
	}
	
	public override void  Clear()
	{
		TElXMLObject _this = this;
		base.Clear();
		_this.ClearData();
		FID = SBXMLDefs.__Global.EmptyXMLString;
		FMimeType = SBXMLDefs.__Global.EmptyXMLString;
		FEncoding = SBXMLDefs.__Global.EmptyXMLString;
	}
	
	/// <summary>
	/// Counts as empty only when all three attributes are empty and there are no content items.
	/// </summary>
	public bool IsEmpty()
	{
		string tempStr = null;
		System.Boolean VarEmpty1 = false;
		
		tempStr = FID;
		VarEmpty1 =((tempStr != null)?tempStr.Length:0) == 0 && ((tempStr = FMimeType) != null ? tempStr.Length : 0) == 0 && ((tempStr = FEncoding) != null ? tempStr.Length : 0) == 0 && FDataList.Count == 0;
		return  VarEmpty1;
	}
	
	/// <summary>
	/// Walks all child nodes. Known XML-DSig children become typed objects, other XML-DSig elements
	/// and most other nodes are kept as deep clones, and whitespace-only text is dropped.
	/// </summary>
	public override void  LoadFromXML(TElXMLDOMElement Element)
	{
		TElXMLObject _this = this;
		TElXMLDOMNode Node = null;
		TElXMLSignatureProperties SignatureProperties = null;
		TElXMLManifest Manifest = null;
		TElXMLSignature Signature = null;
		string tempStr = null;
		
		Clear();
		
		if (Element == null)
			throw new EElXMLSecurityError(725006, "No XML element available.");
		if ((!(Element.LocalName == "Object") || (Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds")))
			throw new EElXMLSecurityError(725009, "Invalid XML element.");
		
		FXMLElement = Element;
		FID = Element.get_AttribStrings("Id");
		FMimeType = Element.get_AttribStrings("MimeType");
		FEncoding = Element.get_AttribStrings("Encoding");
		Node = Element.FirstChild;
		while (Node != null)
		{
			// The namespace-or-"ds"-prefix test decides whether a child is checked against the
			// three known names. A child failing it falls to the clone path below.
			if ((Node.NodeType == SBXMLCore.TXMLNodeType.ELEMENT_NODE && (Node.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#" || Node.Prefix == "ds")))
			{
				if (Node.LocalName == "SignatureProperties")
				{
					SignatureProperties = new TElXMLSignatureProperties();
					_this.FDataList.Add(SignatureProperties);
					SignatureProperties.LoadFromXML((TElXMLDOMElement) Node);
				}
				else if (Node.LocalName == "Manifest")
				{
					Manifest = new TElXMLManifest();
					_this.FDataList.Add(Manifest);
					Manifest.LoadFromXML((TElXMLDOMElement) Node);
				}
				else if (Node.LocalName == "Signature")
				{
					Signature = new TElXMLSignature();
					_this.FDataList.Add(Signature);
					Signature.LoadFromXML((TElXMLDOMElement) Node);
				}
				else
				{
					_this.FDataList.Add(Node.CloneNode(true));
				}
			}
			else
			{
				// A text node is kept only if it is non-blank after trimming; for example "\n  "
				// is skipped but " abc " is cloned. Comments, and elements outside the XML-DSig
				// namespace, are always cloned.
				if (Node.NodeType != SBXMLCore.TXMLNodeType.TEXT_NODE || ((tempStr = SBStrUtils.__Global.StringTrim(Node.NodeValue)) != null ? tempStr.Length : 0) > 0)
				{
					_this.FDataList.Add(Node.CloneNode(true));
				}
			}
			Node = Node.NextSibling;
		}
	}
	
	/// <summary>
	/// Writes the three optional attributes, then each content item in list order, choosing how to
	/// save it from the item's type.
	/// </summary>
	public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
	{
		int i = 0;
		
		TElXMLDOMElement Result = null;
		TElXMLDOMElement temp = null;
		string tempStr = null;
		if (Document == null)
			throw new EElXMLSecurityError(725002, "No XML document available.");
		Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Object");
		FXMLElement = Result;
		
		if ((tempStr = FID) != null && tempStr.Length != 0)
		{
			Result.set_AttribStrings("Id", FID);
		}
		
		if ((tempStr = FMimeType) != null && tempStr.Length != 0)
		{
			Result.set_AttribStrings("MimeType", FMimeType);
		}
		
		if ((tempStr = FEncoding) != null && tempStr.Length != 0)
		{
			Result.set_AttribStrings("Encoding", FEncoding);
		}
		
		{
			for (i = 0; i <= FDataList.Count - 1; i++)
			{
				if (FDataList[i] is TElXMLSignatureProperties)
				{
					if (Formatter != null)
					{
						Formatter.AppendElement(Result, (TElXMLCustomElement)(FDataList[i]), Document);
					}
					else
					{
						Result.AppendChild(((TElXMLSignatureProperties) FDataList[i]).SaveToXML(Document));
					}
				}
				else
				{
					if (FDataList[i] is TElXMLManifest)
					{
						if (Formatter != null)
						{
							// A Manifest is saved with the formatter itself, bracketed by
							// Push(Result) and Pop, and the returned element is then appended
							// through the formatter.
							Formatter.Push(Result);
							temp = ((TElXMLManifest) FDataList[i]).SaveToXML(Document, Formatter);
							Formatter.Pop();
							Formatter.AppendElement(Result, temp);
						}
						else
						{
							Result.AppendChild(((TElXMLManifest) FDataList[i]).SaveToXML(Document));
						}
					}
					else
					{
						if (FDataList[i] is TElXMLSignature)
						{
							if (Formatter != null)
							{
								Formatter.AppendElement(Result, ((TElXMLSignature) FDataList[i]), Document);
							}
							else
							{
								Result.AppendChild(((TElXMLSignature) FDataList[i]).SaveToXML(Document));
							}
						}
						else
						{
							if (FDataList[i] is TElXMLDOMNode)
							{
								// Cloned nodes are copied into the target document and appended
								// without the formatter. An item of any type not checked here is
								// skipped.
								Result.AppendChild(((TElXMLDOMNode) FDataList[i]).CloneNode(true, Document));
							}
						}
					}
				}
			}
		}
		
		return Result;
	}


    #region Properties

    public string ID
    {
        get { return FID; }
        set { FID = value; }
    }

    public string MimeType
    {
        get { return FMimeType; }
        set { FMimeType = value; }
    }

    public string Encoding
    {
        get { return FEncoding; }
        set { FEncoding = value; }
    }

    /// <summary>
    /// Returns the live list, so items added here are saved by SaveToXML and disposed by Clear and
    /// Destroy.
    /// </summary>
    public System.Collections.ArrayList DataList
    {
        get { return FDataList; }
    }

    #endregion
}
}
