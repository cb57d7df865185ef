/*
 * Reads and writes the WS-Security Security header and the parts of a security token reference.
 * TElXMLWSSESecurity walks the child elements of its XML element, builds a token object for each
 * UsernameToken, BinarySecurityToken or Timestamp it recognises, and owns those tokens until
 * ClearTokens frees them. TElXMLWSSEReference and TElXMLWSSEKeyIdentifier each load from one wsse
 * element and save to a new one, keeping attribute values as strings.
 * TElXMLWSSESecurityTokenReference holds one of each plus a cloned Embedded node, and
 * ReferenceType (1, 2 or 3), set while loading, decides which of them SaveToXML writes. Each class
 * has a MetaClass singleton whose @new overloads call the matching constructors.
 */
namespace SBXMLWSSCore
{
    using System;

public class TElXMLWSSESecurity : SBXMLWSSCore.TElXMLWSSEElement
{
	/// <summary>
	/// Only a reference to the block passed to LoadFromHeaderBlock or the setter. Clear and Destroy
	/// drop it without freeing it.
	/// </summary>
	protected internal SBXMLSOAPCore.TElXMLSOAPHeaderBlock FHeaderBlock;

	/// <summary>
	/// Owns the token objects in it. Tokens reach the list through LoadFromXML or AddToken, and
	/// ClearTokens frees each of them.
	/// </summary>
	protected internal System.Collections.ArrayList FTokens;

	/// <summary>
	/// Frees every token, nulls its slot, and then empties the list, so no freed object stays
	/// reachable through the indexer.
	/// </summary>
	protected internal void  ClearTokens() 
{
		int I = 0;
		int stop = FTokens.Count - 1;
		if (I <= stop)
	{
	stop = stop + 1;
		do 
	{
			((SBUtils.TSBDisposableBase)(this.FTokens[I] as SBXMLWSSCore.TElXMLWSSEBaseToken)).Free();
			this.FTokens[I] = null;

			I++;
		}
		 while(I != stop);
	}
	
		FTokens.Clear();
	}

	/// <summary>
	/// Indexes 0 to TokenCount - 1 are valid. Any other index throws EElXMLWSSError 0xB1003, with
	/// the index in the message.
	/// </summary>
	protected internal SBXMLWSSCore.TElXMLWSSEBaseToken GetToken(int Index) 
{
		SBXMLWSSCore.TElXMLWSSEBaseToken result;
		
		if (((Index >= 0) && (Index < FTokens.Count)))
			result = this.FTokens[Index] as SBXMLWSSCore.TElXMLWSSEBaseToken;
		else
			throw new SBXMLWSSCore.EElXMLWSSError(0xB1003, "Index out of bounds ({0}).", Index);
		return result;
	}

	protected internal int GetTokenCount() 
{
		return FTokens.Count;
	}

	/// <summary>
	/// Uses the default element name Security.
	/// </summary>
	public TElXMLWSSESecurity() : this("Security")
{
	}

	public TElXMLWSSESecurity(string AName) : base(AName)
{
		FTokens = new System.Collections.ArrayList();
	}

	public TElXMLWSSESecurity(SBXMLCore.TElXMLDOMElement ParentElement) : this(ParentElement, "Security")
{
	}

	/// <summary>
	/// Only the constructors that take a parent element register the wsse prefix for the secext
	/// namespace on the new element. The name-only constructors skip this.
	/// </summary>
	public TElXMLWSSESecurity(SBXMLCore.TElXMLDOMElement ParentElement, string AName) : base(ParentElement, AName)
{
		SBXMLUtils.__Global.AddPrefixes(FXMLElement, "wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"); 
		FTokens = new System.Collections.ArrayList();
	}

	/// <summary>
	/// The tokens are freed before the list that holds them, and the list is freed before the base
	/// class tears down the element.
	/// </summary>
	public override void  Destroy() 
{
		ClearTokens();
		object __ObjRef1 = FTokens;
		SBUtils.__Global.FreeAndNil(ref __ObjRef1);
		FTokens = (System.Collections.ArrayList)__ObjRef1;
		FHeaderBlock = null;
		base.Destroy();
	}

	/// <summary>
	/// Frees the tokens and forgets the header block, but keeps this object usable.
	/// </summary>
	public override void  Clear() 
{
		base.Clear();
		ClearTokens();
		FHeaderBlock = null;
	}

	/// <summary>
	/// Only direct children that are element nodes are examined. Unrecognised elements, text and
	/// comments are skipped without error, so other header content is left alone.
	/// </summary>
	public override void  LoadFromXML(SBXMLCore.TElXMLDOMElement Element) 
{
		base.LoadFromXML(Element);
		
		SBXMLCore.TElXMLDOMNode TempNode = FXMLElement.FirstChild;
		while (TempNode != null)
	{
		
			if (TempNode.NodeType == SBXMLDefs.__Global.ntElementNode)
		{
				SBXMLWSSCore.TElXMLWSSEBaseToken TempToken = null;
				// A UsernameToken or BinarySecurityToken must be in the secext namespace, and a
				// Timestamp must be in the utility namespace. A matching local name in another
				// namespace yields no token.
				if (TempNode.NamespaceURI == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd") 
			{
					if (TempNode.LocalName == "UsernameToken") 
				TempToken = new SBXMLWSSCore.TElXMLWSSEUsernameToken();
					else if (TempNode.LocalName == "BinarySecurityToken")
				TempToken = new SBXMLWSSCore.TElXMLWSSEBinarySecurityToken();
			}
			else if (TempNode.NamespaceURI == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"  &&  TempNode.LocalName == "Timestamp")
				TempToken = new SBXMLWSSCore.TElXMLWSUTimestamp();
			
				// TempToken is still null here when the element was not recognised.
				if (TempToken != null)
			{
					// The token enters the list only after it has loaded without error. On failure
					// it is freed and the exception is rethrown, while tokens added for earlier
					// siblings stay in the list.
					try
				{
					TempToken.LoadFromXML(TempNode as SBXMLCore.TElXMLDOMElement);
					this.FTokens.Add(TempToken);
				}
					catch (Exception)
				{
					// FreeAndNil takes an object by ref, so the typed variable goes through a
					// temporary and back.
					object __ObjRef2 = TempToken;
					SBUtils.__Global.FreeAndNil(ref __ObjRef2);
					TempToken = (SBXMLWSSCore.TElXMLWSSEBaseToken)__ObjRef2;
					throw;
				}
					
				}
				
			}
			
			
			
			TempNode = TempNode.NextSibling;
		}

	}


	/// <summary>
	/// A null block throws 0xB2101. The block is stored only after LoadFromXML returns, so a failed
	/// load leaves the previous block in place.
	/// </summary>
	public void  LoadFromHeaderBlock(SBXMLSOAPCore.TElXMLSOAPHeaderBlock AHeaderBlock) 
{
		if (AHeaderBlock == null) 
			throw new SBXMLWSSCore.EElXMLWSSError(0xB2101, "No header block available.");
		
		LoadFromXML(AHeaderBlock.XMLElement);
		FHeaderBlock = AHeaderBlock;
	}

	/// <summary>
	/// The token must not have an XML element yet, or it throws 0xB2107, so a token that already
	/// has an element cannot be added or moved. A new element is made in this element's document
	/// from the token's namespace and name and is appended as the last child. The token then
	/// belongs to this object, and the return value is its list index; the first token added to an
	/// empty list gets 0.
	/// </summary>
	public int AddToken(SBXMLWSSCore.TElXMLWSSEBaseToken AToken) 
{
		int result = 0;
		
		if (AToken.XMLElement != null)
			throw new SBXMLWSSCore.EElXMLWSSError(0xB2107, "Cannot add/move token element");

			AToken.XMLElement = FXMLElement.OwnerDocument.CreateElementNS(AToken.FNamespaceURI,AToken.FName);
		FXMLElement.AppendChild(AToken.XMLElement);
		result = FTokens.Add(AToken);
		return result;
	}

	public SBXMLSOAPCore.TElXMLSOAPHeaderBlock HeaderBlock 
	{
		get { return  FHeaderBlock; }
		set { FHeaderBlock = value; }
	}

	public int TokenCount 
	{
		get { return GetTokenCount(); }
	}

	/// <summary>
	/// Other .NET languages see this indexer under the name Tokens. It is read-only and checks
	/// bounds through GetToken.
	/// </summary>
	[System.Runtime.CompilerServices.IndexerName("Tokens")]
	public SBXMLWSSCore.TElXMLWSSEBaseToken this[int Index] 
	{
		get { return GetToken(Index); }
			
	}

	/// <summary>
	/// Every call returns the same MetaClass instance.
	/// </summary>
	public override SBXMLWSSCore.TElXMLWSSEElement.MetaClass GetMetaClass() 
{
		return MetaClass.fInstance;
	}

	
	public new class MetaClass : SBXMLWSSCore.TElXMLWSSEElement.MetaClass
{
		static internal readonly MetaClass fInstance = new MetaClass();
		 

		public MetaClass() 
	{
		}
		
		public static MetaClass Instance 
		{
			get { return fInstance; }
		}
		
		public override System.Type ActualType 
		{
			get { return typeof(SBXMLWSSCore.TElXMLWSSESecurity);}
		}
		
		public new object @new() 
	{
			return new TElXMLWSSESecurity();
		}
		
		public override object @new(System.String AName) 
	{
			return new TElXMLWSSESecurity(AName);
		}
		
		public object @new(SBXMLCore.TElXMLDOMElement ParentElement) 
	{
			return new TElXMLWSSESecurity(ParentElement);
		}
		
		public override object @new(SBXMLCore.TElXMLDOMElement ParentElement, System.String AName) 
	{
			return new TElXMLWSSESecurity(ParentElement, AName);
		}
	}
}

// =====================================================================

public class TElXMLWSSEReference : SBXMLCore.TElXMLCustomElement
{
	/// <summary>
	/// Empty or null means the URI attribute is left out by SaveToXML.
	/// </summary>
	protected internal string FURI;

	protected internal string FValueType;

	/// <summary>
	/// Releases the strings before the base class runs its own teardown.
	/// </summary>
	public override void  Destroy() 
{
		SBUtils.__Global.ReleaseString(ref FURI);
		SBUtils.__Global.ReleaseString(ref FValueType);
		base.Destroy();
	}

	public override void  Clear() 
{
		base.Clear();
		
		FURI = SBXMLDefs.__Global.EmptyXMLString;
		FValueType = SBXMLDefs.__Global.EmptyXMLString;
	}

	/// <summary>
	/// Clear runs first, so on a null or wrong element the exception leaves an empty object. The
	/// element must be Reference in the secext namespace.
	/// </summary>
	public override void  LoadFromXML(SBXMLCore.TElXMLDOMElement Element) 
{
		Clear();
		if (Element == null) 
			throw new SBXMLWSSCore.EElXMLWSSError(0xB100B, "No XML element available.");
		
		if ((Element.LocalName != "Reference") || (Element.NamespaceURI != "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"))
			throw new SBXMLWSSCore.EElXMLWSSError(0xB1011, "Invalid XML element.");
		
		FXMLElement = Element;
		
		FURI = Element.get_AttribStrings("URI");
		FValueType = Element.get_AttribStrings("ValueType");
	}

	/// <summary>
	/// Each call makes a fresh Reference element and rebinds FXMLElement to it. An attribute is
	/// written only when its string is non-null and non-empty; the null branch evaluates 0 &gt; 0,
	/// which is false.
	/// </summary>
	public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter) 
{
		SBXMLCore.TElXMLDOMElement result = null;
		if (Document == null) 
			throw new SBXMLWSSCore.EElXMLWSSError(0xB100A, "No XML document available.");
		
		result = Document.CreateElementNS("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "Reference");
		FXMLElement = result;
		string __str1 = FURI;
		if (__str1 == null ? 0 > 0 : __str1.Length > 0)
			FXMLElement.set_AttribStrings("URI", FURI);
		
		string __str2 = FValueType;
		if (__str2 == null ? 0 > 0 : __str2.Length > 0)
			FXMLElement.set_AttribStrings("ValueType", FValueType);
		
		return result;
	}

	public string URI 
	{
		get { return FURI; }
		set { FURI = value; }
	}

	public string ValueType 
	{
		get { return FValueType; }
		set { FValueType = value; }
	}

	public TElXMLWSSEReference()
{
	}
}

// =====================================================================

public class TElXMLWSSEKeyIdentifier : SBXMLCore.TElXMLCustomElement
{
	/// <summary>
	/// Holds the element text, which GetData decodes as Base64.
	/// </summary>
	protected internal string FValue;

	protected internal string FID;

	protected internal string FEncodingType;

	protected internal string FValueType;

	/// <summary>
	/// Decodes FValue from Base64 on every read, so the bytes match whatever Value holds at that
	/// moment.
	/// </summary>
	protected internal byte[] GetData() 
{
		
		return SBXMLUtils.__Global.ConvertFromBase64String(FValue);
	}

	/// <summary>
	/// Stores the Base64 text and also sets EncodingType to the Base64Binary URI. Setting Value
	/// directly changes neither the encoding type nor anything else.
	/// </summary>
	protected internal void  SetData(byte[] AValue) 
{
		FValue = SBXMLUtils.__Global.ConvertToBase64String(AValue);
		FEncodingType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
	}

	public override void  Destroy() 
{
		SBUtils.__Global.ReleaseString(ref FID);
		SBUtils.__Global.ReleaseString(ref FValueType);
		SBUtils.__Global.ReleaseString(ref FEncodingType);
		SBUtils.__Global.ReleaseString(ref FValue);
		base.Destroy();
	}

	public override void  Clear() 
{
		base.Clear();
		
		FID = SBXMLDefs.__Global.EmptyXMLString;
		FValueType = SBXMLDefs.__Global.EmptyXMLString;
		FEncodingType = SBXMLDefs.__Global.EmptyXMLString;
		FValue = SBXMLDefs.__Global.EmptyXMLString;
	}

	/// <summary>
	/// Same checks as in the reference class, but for KeyIdentifier. The ID comes from the
	/// element's wsu Id, and the value is the element's text content.
	/// </summary>
	public override void  LoadFromXML(SBXMLCore.TElXMLDOMElement Element) 
{
		Clear();
		if (Element == null) 
			throw new SBXMLWSSCore.EElXMLWSSError(0xB100B, "No XML element available.");
		
		if ((Element.LocalName != "KeyIdentifier") || (Element.NamespaceURI != "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd"))
			throw new SBXMLWSSCore.EElXMLWSSError(0xB1011, "Invalid XML element.");
		
		FXMLElement = Element;
		
		FID = SBXMLWSSCore.__Global.WSUGetElementId(FXMLElement);
		FEncodingType = Element.get_AttribStrings("EncodingType");
		FValueType = Element.get_AttribStrings("ValueType");
		FValue = SBXMLUtils.__Global.GetStrictTextFromXMLElement(Element);
	}

	/// <summary>
	/// The ID, EncodingType and ValueType are written only when non-empty. The text goes through
	/// the formatter when one is given and is appended directly otherwise; an empty value adds no
	/// text node.
	/// </summary>
	public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter) 
{
		SBXMLCore.TElXMLDOMElement result = null;
		if (Document == null) 
			throw new SBXMLWSSCore.EElXMLWSSError(0xB100A, "No XML document available.");
		
		result = Document.CreateElementNS("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "KeyIdentifier");
		FXMLElement = result;
		string __str1 = FID;
		if (__str1 == null ? 0 > 0 : __str1.Length > 0)
			SBXMLWSSCore.__Global.WSUSetElementId(FXMLElement, FID);
		
		string __str2 = FEncodingType;
		if (__str2 == null ? 0 > 0 : __str2.Length > 0)
			FXMLElement.set_AttribStrings("EncodingType", FEncodingType);
		
		string __str3 = FValueType;
		if (__str3 == null ? 0 > 0 : __str3.Length > 0)
			FXMLElement.set_AttribStrings("ValueType", FValueType);
		
		string __str4 = FValue;
		if (__str4 == null ? 0 > 0 : __str4.Length > 0)
		
	{
			if (Formatter != null)
				Formatter.AppendText(result, FValue, 1);
			else
				SBXMLUtils.__Global.AddTextToXMLElement( FValue, result);
		}
		
		return result;
	}

	public byte[] Data 
	{
		get { return GetData(); }
		set { SetData(value); }
	}

	public string Value 
	{
		get { return FValue; }
		set { FValue = value; }
	}

	public string ID 
	{
		get { return FID; }
		set { FID = value; }
	}

	public string ValueType 
	{
		get { return FValueType; }
		set { FValueType = value; }
	}

	public string EncodingType 
	{
		get { return FEncodingType; }
		set { FEncodingType = value; }
	}

	public TElXMLWSSEKeyIdentifier()
{
	}
}

/// <summary>
/// Of the three forms it holds, SaveToXML writes only the one that FReferenceType selects.
/// </summary>
public class TElXMLWSSESecurityTokenReference : SBXMLSec.TElXMLKeyInfoData
{
	protected internal SBXMLWSSCore.TElXMLWSSEReference FReference;

	protected internal SBXMLWSSCore.TElXMLWSSEKeyIdentifier FKeyIdentifier;

	/// <summary>
	/// When FOwnResources is true this node is freed by Clear and Destroy; otherwise it is only
	/// dropped.
	/// </summary>
	protected internal SBXMLCore.TElXMLDOMNode FEmbeddedNode;

	protected internal string FID;

	protected internal string FTokenType;

	protected internal string FUsage;

	/// <summary>
	/// 0 means none, 1 Reference, 2 KeyIdentifier, 3 Embedded.
	/// </summary>
	protected internal short FReferenceType;

	public TElXMLWSSESecurityTokenReference(bool OwnResources) : base(OwnResources)
{
		
		FReference = new SBXMLWSSCore.TElXMLWSSEReference();
		FKeyIdentifier = new SBXMLWSSCore.TElXMLWSSEKeyIdentifier();
		FEmbeddedNode = null;
		FID = SBXMLDefs.__Global.EmptyXMLString;
		FTokenType = SBXMLDefs.__Global.EmptyXMLString;
		FUsage = SBXMLDefs.__Global.EmptyXMLString;
		FReferenceType = 0;
	}

	public TElXMLWSSESecurityTokenReference(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
{
		
		FReference = new SBXMLWSSCore.TElXMLWSSEReference();
		FKeyIdentifier = new SBXMLWSSCore.TElXMLWSSEKeyIdentifier();
		FEmbeddedNode = null;
		FID = SBXMLDefs.__Global.EmptyXMLString;
		FTokenType = SBXMLDefs.__Global.EmptyXMLString;
		FUsage = SBXMLDefs.__Global.EmptyXMLString;
		FReferenceType = 0;
	}

	/// <summary>
	/// The reference and key identifier are always owned and freed here. The embedded node is freed
	/// only under FOwnResources.
	/// </summary>
	public override void  Destroy() 
{
		object __ObjRef1 = FReference;
		SBUtils.__Global.FreeAndNil(ref __ObjRef1);
		FReference = (SBXMLWSSCore.TElXMLWSSEReference)__ObjRef1;
		object __ObjRef2 = FKeyIdentifier;
		SBUtils.__Global.FreeAndNil(ref __ObjRef2);
		FKeyIdentifier = (SBXMLWSSCore.TElXMLWSSEKeyIdentifier)__ObjRef2;
		if (FOwnResources)
	{
			object __ObjRef3 = FEmbeddedNode;
			SBUtils.__Global.FreeAndNil(ref __ObjRef3);
			FEmbeddedNode = (SBXMLCore.TElXMLDOMNode)__ObjRef3;
		}
		
		else
			FEmbeddedNode = null;
		SBUtils.__Global.ReleaseString(ref FID);
		SBUtils.__Global.ReleaseString(ref FTokenType);
		SBUtils.__Global.ReleaseString(ref FUsage);
		base.Destroy();
	}

	/// <summary>
	/// Resets the child objects in place rather than replacing them, so references returned by
	/// Reference and KeyIdentifier stay valid afterwards.
	/// </summary>
	public void  Clear() 
{
		FReference.Clear();
		FKeyIdentifier.Clear();
		if (FOwnResources)
	{
			object __ObjRef5 = FEmbeddedNode;
			SBUtils.__Global.FreeAndNil(ref __ObjRef5);
			FEmbeddedNode = (SBXMLCore.TElXMLDOMNode)__ObjRef5;
		}
		
		else
			FEmbeddedNode = null;
		FID = SBXMLDefs.__Global.EmptyXMLString;
		FTokenType = SBXMLDefs.__Global.EmptyXMLString;
		FUsage = SBXMLDefs.__Global.EmptyXMLString;
		FReferenceType = 0;
	}

	/// <summary>
	/// The node must be a SecurityTokenReference element in the secext namespace, or it throws
	/// 0xB100B or 0xB1011. Only the first Reference, KeyIdentifier or Embedded child is loaded; for
	/// children Reference then KeyIdentifier, the result is ReferenceType 1 and the key identifier
	/// stays cleared. With no such child, ReferenceType stays 0 from Clear.
	/// </summary>
	protected internal override void  LoadFromXML(SBXMLCore.TElXMLDOMNode Element) 
{
		Clear();
		if (Element == null)
			throw new SBXMLWSSCore.EElXMLWSSError(0xB100B, "No XML element available.");

		if (!(Element is SBXMLCore.TElXMLDOMElement) || Element.LocalName != "SecurityTokenReference" || Element.NamespaceURI != "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd")
			throw new SBXMLWSSCore.EElXMLWSSError(0xB1011, "Invalid XML element.");
		
		FID = SBXMLWSSCore.__Global.WSUGetElementId(Element as SBXMLCore.TElXMLDOMElement);
		FTokenType = (Element as SBXMLCore.TElXMLDOMElement).get_AttribStrings("TokenType");
		FUsage = (Element as SBXMLCore.TElXMLDOMElement).get_AttribStrings("Usage");
		
		SBXMLCore.TElXMLDOMNode TempNode = Element.FirstChild;
		
		while (TempNode != null)
	{
			if (TempNode.NodeType == SBXMLDefs.__Global.ntElementNode  &&  TempNode.NamespaceURI == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd")
		{
				if (TempNode.LocalName == "Reference") 
			{
					FReference.LoadFromXML(TempNode as SBXMLCore.TElXMLDOMElement);
					FReferenceType = 0x1;
					return ;
				}

				if (TempNode.LocalName == "KeyIdentifier") 
			{
					FKeyIdentifier.LoadFromXML(TempNode as SBXMLCore.TElXMLDOMElement);
					FReferenceType = 0x2;
					return ;
				}

				if (TempNode.LocalName == "Embedded") 
			{
					// A deep clone of the Embedded element itself is kept, detached from the
					// source document.
					FEmbeddedNode = TempNode.CloneNode(true);
					// The clone must be freed here, so ownership is switched on for the whole
					// object. From then on, a node given later through the EmbeddedNode setter is
					// also freed by Clear or Destroy.
					FOwnResources = true;
					FReferenceType = 0x3;
					return ;
				}

			}
			
		
			TempNode = TempNode.NextSibling;
		}

	}


	/// <summary>
	/// The ID, TokenType and Usage attributes are written only when non-empty. A ReferenceType of
	/// 0, or any value other than 1, 2 or 3, gives an element with no child.
	/// </summary>
	protected internal override SBXMLCore.TElXMLDOMNode SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter = null) 
{
		SBXMLCore.TElXMLDOMNode result = null;
		
		if (Document == null) 
			throw new SBXMLWSSCore.EElXMLWSSError(0xB100A, "No XML document available.");
		
		result = Document.CreateElementNS("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "SecurityTokenReference");
		string __str1 = FID;
		if (__str1 == null ? 0 > 0 : __str1.Length > 0)
			SBXMLWSSCore.__Global.WSUSetElementId(result as SBXMLCore.TElXMLDOMElement, FID);
		
		string __str2 = FTokenType;
		if (__str2 == null ? 0 > 0 : __str2.Length > 0)
			(result as SBXMLCore.TElXMLDOMElement).set_AttribStrings("TokenType", FTokenType);
		
		string __str3 = FUsage;
		if (__str3 == null ? 0 > 0 : __str3.Length > 0)
			(result as SBXMLCore.TElXMLDOMElement).set_AttribStrings("Usage", FUsage);
		
		if (FReferenceType == 0x1)
	{
			if (Formatter != null)
				Formatter.AppendElement(result as SBXMLCore.TElXMLDOMElement, FReference, Document);
			else
				result.AppendChild(FReference.SaveToXML(Document, Formatter));
		}

		else if (FReferenceType == 0x2)
	{
			if (Formatter != null)
				Formatter.AppendElement(result as SBXMLCore.TElXMLDOMElement, FKeyIdentifier, Document);
			else
				result.AppendChild(FKeyIdentifier.SaveToXML(Document, Formatter));
		}

		else if (FReferenceType == 0x3)
	{
			// A fresh Embedded wrapper gets deep copies of the children of FEmbeddedNode, cloned
			// into the target document. A node stored by LoadFromXML therefore round-trips as a
			// single Embedded element, while a node assigned directly gives only its children.
			// When FEmbeddedNode is null, the wrapper is written empty.
			SBXMLCore.TElXMLDOMElement EmbeddedNode = Document.CreateElementNS("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "Embedded");
			if (this.FEmbeddedNode != null)
		{
				SBXMLCore.TElXMLDOMNode TempNode = this.FEmbeddedNode.FirstChild;
				
				while (TempNode != null)
			{
					EmbeddedNode.AppendChild(TempNode.CloneNode(true, Document));
					TempNode = TempNode.NextSibling;
				}
				
			}
			result.AppendChild(EmbeddedNode);
			
		}
		
		
		return result;
	}


	public string ID 
	{
		get { return FID; }
		set { FID = value; }
	}

	public string TokenType 
	{
		get { return FTokenType; }
		set { FTokenType = value; }
	}

	public string Usage 
	{
		get { return FUsage; }
		set { FUsage = value; }
	}

	/// <summary>
	/// Setting this does not fill in the matching part. Setting 2 without loading or editing
	/// KeyIdentifier writes a KeyIdentifier element with no attributes and no text.
	/// </summary>
	public short ReferenceType 
	{
		get { return FReferenceType; }
		set { FReferenceType = value; }
	}

	public SBXMLWSSCore.TElXMLWSSEReference Reference 
	{
		get { return FReference; }
	}

	public SBXMLWSSCore.TElXMLWSSEKeyIdentifier KeyIdentifier 
	{
		get { return FKeyIdentifier; }
	}

	public SBXMLCore.TElXMLDOMNode EmbeddedNode 
	{
		get { return FEmbeddedNode; }
		set { FEmbeddedNode = value; }
	}

	public override SBXMLSec.TElXMLKeyInfoData.MetaClass GetMetaClass() 
{
		return MetaClass.fInstance;
	}

	
	/// <summary>
	/// Lets code create this key-info type from a metaclass, passing the ownership flag and crypto
	/// provider arguments on to the matching constructor.
	/// </summary>
	public new class MetaClass : SBXMLSec.TElXMLKeyInfoData.MetaClass
{
		static internal readonly MetaClass fInstance = new MetaClass();

		public MetaClass() 
	{
		}
		
		public static MetaClass Instance 
		{
			get { return fInstance; }
		}
		
		public override System.Type ActualType 
		{
			get { return typeof(SBXMLWSSCore.TElXMLWSSESecurityTokenReference);}
		}
		
		public override object @new(bool OwnResources) 
	{
			return new TElXMLWSSESecurityTokenReference(OwnResources);
		}
		
		public override object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) 
	{
			return new TElXMLWSSESecurityTokenReference(AOwnResources, Manager, Prov);
		}
	}
}

}
