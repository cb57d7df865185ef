/*
 * Represents a ds:PGPData key-info entry: a PGP key ID and any number of raw key packets, with
 * optional PGP public and secret key objects attached. LoadFromXML fills the key ID and packet
 * list from base64 children, and SaveToXML writes them back. IncludeDataParam decides whether the
 * key ID is written. The key objects reach the XML only through Update, which copies a key ID from
 * them into FKeyID, so Update has to run after the keys change and before saving. Destroy frees
 * the packet list, and the key objects too when resources are owned.
 */
using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBCryptoProv;
using SBPGPKeys;

namespace SBXMLSec
{
using System.Runtime.InteropServices;
using System.Collections;
using System;
	
[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class TElXMLKeyInfoPGPData : TElXMLKeyInfoAsymmetricData
{
	/// <summary>
	/// Zero, set by both constructors, makes SaveToXML write PGPKeyID; any other value writes only
	/// the packets.
	/// </summary>
	protected internal short FIncludeDataParam;
	
	protected internal bool FIncludeKeyValue;
	
	protected internal TElPGPPublicKey FPublicKey;
	
	protected internal TElPGPSecretKey FSecretKey;
	
	protected internal string FPassphrase;
	
	protected internal byte[] FKeyID;
	
	/// <summary>
	/// Holds each packet as a byte array in document order; created in both constructors and freed
	/// in Destroy.
	/// </summary>
	protected internal ArrayList FKeyPackets;
	
	
	protected internal int GetKeyPacketCount()
	{
		return this.FKeyPackets.Count;
	}
	
	protected internal override void LoadFromXML(TElXMLDOMNode Element)
	{
		SBUtils.__Global.SetLength(ref this.FKeyID, 0);
		// Only the key ID and packets are reset; attached key objects and the passphrase are kept.
		this.FKeyPackets.Clear();
		if (Element == null)
			throw new EElXMLError("No XML element available.");
		
		if ((!(Element is TElXMLDOMElement) || Element.LocalName != "PGPData") || (Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds"))
			throw new EElXMLError("Invalid XML element.");
		
		TElXMLDOMNode Child = Element.FirstChild;
		while (Child != null)
		{
			// Reads direct children in the xmldsig namespace or with the ds prefix; other nodes
			// and unknown names are skipped without error. A later PGPKeyID replaces an earlier
			// one, while each PGPKeyPacket is appended.
			if (Child.NodeType == 1 && (Child.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#" || Child.Prefix == "ds"))
				if (Child.LocalName == "PGPKeyID")
					FKeyID = __Global.ConvertFromBase64String(__Global.GetStrictTextFromXMLElement(Child as TElXMLDOMElement));
				else if (Child.LocalName == "PGPKeyPacket")
				{
					byte[] T = __Global.ConvertFromBase64String(__Global.GetStrictTextFromXMLElement(Child as TElXMLDOMElement));
					this.FKeyPackets.Add(T);
				}
			
			Child = Child.NextSibling;
		}
	}
	
	
	protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, [DefaultParameterValue(null)]TElXMLCustomFormatter Formatter)
	{
		if (Document == null)
			throw new EElXMLError("No XML document available.");
		
		TElXMLDOMElement Child;
		string Data;
		TElXMLDOMNode Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "PGPData");
		if (0 == IncludeDataParam)
		{
			Child = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "PGPKeyID");
			Data = __Global.ConvertToBase64String(this.FKeyID);
			if (Formatter != null)
				Formatter.AppendElementWithText(Result as TElXMLDOMElement, Child, Data, 1);
			else
			{
				__Global.AddTextToXMLElement(Data, Child);
				Result.AppendChild(Child);
			}
		}

		// Packets are written in stored order through the indexer, so each read is bounds-checked.
		int i = this.FKeyPackets.Count - 1;
		int k;
		for (k = 0; k <= i; k++)
		{
			Child = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "PGPKeyPacket");
			Data = __Global.ConvertToBase64String(this[k]);
			if (Formatter != null)
				Formatter.AppendElementWithText(Result as TElXMLDOMElement, Child, Data, 1);
			else
			{
				__Global.AddTextToXMLElement(Data, Child);
				Result.AppendChild(Child);
			}
		}

		return Result;
	}
	
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public byte[] GetKeyPackets(int Index)
	{
		// With three packets, Index 3 throws "Index out of bounds (3)."
		if (Index >= 0 && Index < this.KeyPacketCount)
			return (FKeyPackets[Index] as byte[]);
		else
			throw new EElXMLError(string.Format("Index out of bounds ({0}).", new object[]{Index}));
	}
	
	public TElXMLKeyInfoPGPData(bool OwnResources) : base(OwnResources)
	{
		this.FIncludeDataParam = 0;
		this.FIncludeKeyValue = true;
		this.FKeyPackets = new ArrayList();
	}
	
	
	public TElXMLKeyInfoPGPData(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
	{
		this.FIncludeDataParam = 0;
		this.FIncludeKeyValue = true;
		this.FKeyPackets = new ArrayList();
	}
	
	
	public override void Destroy()
	{
		{
			try
			{
				// OwnResources decides whether the key objects are freed, but the packet list is
				// always freed. base.Destroy runs in finally even if freeing throws.
				if(OwnResources)
				{
					object tmp = FPublicKey;
					SBUtils.__Global.FreeAndNil(ref tmp);
					FPublicKey = tmp as TElPGPPublicKey;
					tmp = FSecretKey;
					SBUtils.__Global.FreeAndNil(ref tmp);
					FSecretKey = tmp as TElPGPSecretKey;
				}
				{
					object tmp = FKeyPackets;
					SBUtils.__Global.FreeAndNil(ref tmp);
					FKeyPackets = tmp as ArrayList;
				}
			}
			finally
			{
				base.Destroy();
			}
		}
	}
	
	public void Update()
	{
		// The eight-byte buffer is replaced by whatever KeyID() returns.
		byte[] KeyID = new byte[8];
		TElPGPPublicKey Key;
		// The public key takes priority over the secret key; with neither, FKeyID keeps its old
		// value.
		if (this.FPublicKey != null)
			Key = this.FPublicKey;
		else if (this.FSecretKey != null)
			Key = this.FSecretKey.PublicKey;
		else
			Key = null;
		
		if (Key != null)
		{
			KeyID = ((TElPGPCustomPublicKey)Key).KeyID();
			// FKeyID is resized to the returned length and filled with Move.
			SBUtils.__Global.SetLength(ref this.FKeyID, (KeyID != null) ? KeyID.Length : 0);
			SBUtils.__Global.Move(KeyID, 0, this.FKeyID, 0, (this.FKeyID != null) ? this.FKeyID.Length : 0);
		}
	}
	
	
	public override TElXMLKeyInfoData.MetaClass GetMetaClass()
	{
		return TElXMLKeyInfoPGPData.MetaClass.Instance;
	}
	
	
	public short IncludeDataParam
	{
		get
		{
			return this.FIncludeDataParam;
		}
		set
		{
			this.FIncludeDataParam = value;
		}
	}
	
	
	public bool IncludeKeyValue
	{
		get
		{
			return this.FIncludeKeyValue;
		}
		set
		{
			this.FIncludeKeyValue = value;
		}
	}
	
	
	public TElPGPPublicKey PublicKey
	{
		get
		{
			return this.FPublicKey;
		}
		set
		{
			this.FPublicKey = value;
		}
	}
	
	
	public TElPGPSecretKey SecretKey
	{
		get
		{
			return this.FSecretKey;
		}
		set
		{
			this.FSecretKey = value;
		}
	}
	
	
	public string Passphrase
	{
		get
		{
			return this.FPassphrase;
		}
		set
		{
			this.FPassphrase = value;
		}
	}
	
	
	public byte[] KeyID
	{
		get
		{
			return this.FKeyID;
		}
	}
	
	
	public int KeyPacketCount
	{
		get
		{
			return this.GetKeyPacketCount();
		}
	}
	
	
	/// <summary>
	/// Exposed as KeyPackets and read through GetKeyPackets, so an out-of-range index throws
	/// EElXMLError.
	/// </summary>
	[System.Runtime.CompilerServices.IndexerName("KeyPackets")]
	public byte[] this[int Index]
	{
		get
		{
			return GetKeyPackets(Index);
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
		
		internal static readonly TElXMLKeyInfoPGPData.MetaClass instance = new TElXMLKeyInfoPGPData.MetaClass();
		public override Type ActualType
		{
			get
			{
				return typeof(TElXMLKeyInfoPGPData);
			}
		}
		
		public override object @new(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			return new TElXMLKeyInfoPGPData(AOwnResources, Manager, Prov);
		}
		
		
		public override object @new(bool OwnResources)
		{
			return new TElXMLKeyInfoPGPData(OwnResources);
		}
		
	}
	
}

}
