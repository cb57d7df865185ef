/*
 * Reads and writes a Diffie-Hellman public key as a ds:KeyValue element wrapping an xenc
 * DHKeyValue element, and keeps each parameter as raw bytes. LoadFromXML resets all six parameters
 * before validating. A load that fails partway therefore keeps what was already decoded and leaves
 * the rest empty. SaveToXML writes, in a fixed order, only the parameters whose encoding is
 * non-empty. The nested MetaClass is a singleton factory returned by GetMetaClass, whose @new
 * overloads build instances without naming the type.
 */
using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBCryptoProv;

namespace SBXMLSec
{
using System.Runtime.InteropServices;
using System;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElXMLKeyInfoDHData : TElXMLKeyInfoAsymmetricData
{
	/// <summary>
	/// FP through FPgenCounter hold the decoded base64 contents of the matching xenc children; any
	/// may be empty except FPublicKey after a successful load.
	/// </summary>
	protected internal byte[] FP;
	
	protected internal byte[] FQ;
	
	protected internal byte[] FGenerator;
	
	protected internal byte[] FPublicKey;
	
	protected internal byte[] FSeed;
	
	protected internal byte[] FPgenCounter;
	
	protected internal override void LoadFromXML(TElXMLDOMNode Element)
	{
		SBUtils.__Global.SetLength(ref this.FP, 0);
		SBUtils.__Global.SetLength(ref this.FQ, 0);
		SBUtils.__Global.SetLength(ref this.FGenerator, 0);
		SBUtils.__Global.SetLength(ref this.FPublicKey, 0);
		SBUtils.__Global.SetLength(ref this.FSeed, 0);
		SBUtils.__Global.SetLength(ref this.FPgenCounter, 0);
		if (Element == null)
			throw new EElXMLError("No XML element available.");
		
		// Accepts KeyValue when either its namespace URI is xmldsig or its prefix is ds.
		if ((!(Element is TElXMLDOMElement) || Element.LocalName != "KeyValue") || (Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds"))
			throw new EElXMLError("Invalid XML element.");
		
		TElXMLDOMElement Child = __Global.FindChildElementEnc(Element as TElXMLDOMElement, "DHKeyValue");
		if (Child == null)
			throw new EElXMLError(string.Format("XML element '{0}' not found.", new object[]{"DHKeyValue"}));
		
		// Walks only the direct children of DHKeyValue.
		TElXMLDOMNode DHVAlues = Child.FirstChild;
		byte[] Decoded;
		while (DHVAlues != null)
		{
			// Only element nodes (type 1) in the xenc namespace or with the xenc prefix are
			// decoded; a repeated name overwrites the earlier value.
			if (DHVAlues.NodeType == 1 && (DHVAlues.NamespaceURI == "http://www.w3.org/2001/04/xmlenc#" || DHVAlues.Prefix == "xenc"))
			{
				Decoded = __Global.ConvertFromBase64String(__Global.GetStrictTextFromXMLElement(DHVAlues as TElXMLDOMElement));
				if (DHVAlues.LocalName == "P")
					FP = Decoded;
				else if (DHVAlues.LocalName == "Q")
					FQ = Decoded;
				else if (DHVAlues.LocalName == "Generator")
					FGenerator = Decoded;
				else if (DHVAlues.LocalName == "Public")
					FPublicKey = Decoded;
				else if (DHVAlues.LocalName == "Seed")
					FSeed = Decoded;
				else if (DHVAlues.LocalName == "PgenCounter")
					FPgenCounter = Decoded;
				else
					throw new EElXMLError("Invalid XML element.");
			}
			else if (DHVAlues.NodeType != 3 && DHVAlues.NodeType != 8)
				throw new EElXMLError("Invalid XML element.");
			
			DHVAlues = DHVAlues.NextSibling;
		}

		int PublicKeyLength;
		PublicKeyLength = (this.FPublicKey != null) ? this.FPublicKey.Length : 0;
		// Public is the only required parameter; without it the load fails after the other
		// parameters are already stored.
		if (PublicKeyLength <= 0)
			throw new EElXMLError("Invalid XML element.");
		
	}
	
	
	protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, [DefaultParameterValue(null)]TElXMLCustomFormatter Formatter)
	{
		if (Document == null)
			throw new EElXMLError("No XML document available.");

		// Each value passes through ToCryptoBinary before base64; an empty result leaves that
		// child out.
		string P = __Global.ConvertToBase64String(__Global.ToCryptoBinary(this.FP));
		string Q = __Global.ConvertToBase64String(__Global.ToCryptoBinary(this.FQ));
		string G = __Global.ConvertToBase64String(__Global.ToCryptoBinary(this.FGenerator));
		string PubValue = __Global.ConvertToBase64String(__Global.ToCryptoBinary(this.FPublicKey));
		string Seed = __Global.ConvertToBase64String(__Global.ToCryptoBinary(this.FSeed));
		string PGenCounter = __Global.ConvertToBase64String(__Global.ToCryptoBinary(this.FPgenCounter));
		TElXMLDOMNode Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyValue");
		TElXMLDOMElement DHKeyValue = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "DHKeyValue");
		// With a formatter, Result is pushed while children go into DHKeyValue, which is not yet
		// attached. It is popped before DHKeyValue is appended to Result.
		if (Formatter != null)
    		Formatter.Push(Result as TElXMLDOMElement);
    		
    	TElXMLDOMElement DHValue;
    	
    	
		// Children are written in the fixed order P, Q, Generator, Public, Seed, PgenCounter, each
		// passing the level argument 1 to the formatter.
		if (P != null && P.Length > 0)
		{
			DHValue = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "P");
			if (Formatter != null)
				Formatter.AppendElementWithText(DHKeyValue, DHValue, P, 1);
			else
			{
				__Global.AddTextToXMLElement(P, DHValue);
				DHKeyValue.AppendChild(DHValue);
			}
		}

		if (Q != null && Q.Length > 0)
		{
			DHValue = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "Q");
			if (Formatter != null)
				Formatter.AppendElementWithText(DHKeyValue, DHValue, Q, 1);
			else 
			{
				__Global.AddTextToXMLElement(Q, DHValue);
				DHKeyValue.AppendChild(DHValue);
			}
		}
		if (G != null && G.Length > 0)
		{
			DHValue = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "Generator");
			if (Formatter != null)
				Formatter.AppendElementWithText(DHKeyValue, DHValue, G, 1);
			else 
			{
				__Global.AddTextToXMLElement(G, DHValue);
				DHKeyValue.AppendChild(DHValue);
			}
		}
		if (PubValue != null && PubValue.Length > 0)
		{
			DHValue = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "Public");
			if (Formatter != null)
				Formatter.AppendElementWithText(DHKeyValue, DHValue, PubValue, 1);
			else 
			{
				__Global.AddTextToXMLElement(PubValue, DHValue);
				DHKeyValue.AppendChild(DHValue);
			}
		}
		if (Seed != null && Seed.Length > 0)
		{
			DHValue = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "Seed");
			if (Formatter != null)
				Formatter.AppendElementWithText(DHKeyValue, DHValue, Seed, 1);
			else 
			{
				__Global.AddTextToXMLElement(Seed, DHValue);
				DHKeyValue.AppendChild(DHValue);
			}
		}
		if (PGenCounter != null && PGenCounter.Length > 0)
		{
			DHValue = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "PgenCounter");
			if (Formatter != null)
				Formatter.AppendElementWithText(DHKeyValue, DHValue, PGenCounter, 1);
			else 
			{
				__Global.AddTextToXMLElement(PGenCounter, DHValue);
				DHKeyValue.AppendChild(DHValue);
			}
		}
		
		
		if (Formatter != null)
		{
			Formatter.Pop();
			Formatter.AppendElement(Result as TElXMLDOMElement, DHKeyValue);
		}
		else
    		Result.AppendChild(DHKeyValue);
		
		return Result;
	}
	
	
	public TElXMLKeyInfoDHData(bool OwnResources) : base(OwnResources)
	{
	}
	
	
	public TElXMLKeyInfoDHData(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
	{
	}
	
	
	public override void Dispose()
	{
		// Only sets the flag; the fields are plain byte arrays.
		if (!this.FDisposed)
			this.FDisposed = true;
	}
	
	
	public override TElXMLKeyInfoData.MetaClass GetMetaClass()
	{
		// Returns the shared singleton rather than a new factory.
		return TElXMLKeyInfoDHData.MetaClass.Instance;
	}
	
	
	public byte[] P
	{
		get
		{
			return this.FP;
		}
	}
	
	public byte[] Q
	{
		get
		{
			return this.FQ;
		}
	}
	
	public byte[] Generator
	{
		get
		{
			return this.FGenerator;
		}
	}
	
	public byte[] PublicKey
	{
		get
		{
			return this.FPublicKey;
		}
	}
	
	public byte[] Seed
	{
		get
		{
			return this.FSeed;
		}
	}
	
	public byte[] PgenCounter
	{
		get
		{
			return this.FPgenCounter;
		}
	}
	
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	new public class MetaClass : TElXMLKeyInfoAsymmetricData.MetaClass
	{
		
		protected internal MetaClass() : base()
		{
		}
		
		public static MetaClass Instance
		{
			get
			{
				return instance;
			}
		}
		
		/// <summary>
		/// Created once at type initialization; Instance always returns this object.
		/// </summary>
		internal static readonly TElXMLKeyInfoDHData.MetaClass instance = new TElXMLKeyInfoDHData.MetaClass();
		public override Type ActualType
		{
			get
			{
				return typeof(TElXMLKeyInfoDHData);
			}
		}
		
		public override object @new(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			return new TElXMLKeyInfoDHData(AOwnResources, Manager, Prov);
		}
		
		
		public override object @new(bool OwnResources)
		{
			return new TElXMLKeyInfoDHData(OwnResources);
		}
		
	}
	
}

}
