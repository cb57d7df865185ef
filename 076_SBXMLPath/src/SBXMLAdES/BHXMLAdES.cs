/*
 * Models XAdES timestamp structures and reads and writes them as XML. A timestamp holds an ordered
 * list of hash-data references, an optional DER- or otherwise-encoded timestamp token and an
 * optional XML timestamp. Its HashDataInfo entries each run their bytes or node through a
 * transform chain. Their outputs are hashed in list order, and the digest is either sent to a TSP
 * client (Timestamp) or compared with the message imprint of a parsed token (CheckTimestamp). Each
 * element type has a MetaClass singleton that creates instances by version and name. Each list
 * wraps an ArrayList with range-checked access.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using SBUtils;
using SBCryptoProv;
using SBHashFunction;
using SBTSPClient;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBXMLTransform;

namespace SBXMLAdES
{
/* TElXMLEncapsulatedPKIData */

#pragma warning disable 1591

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLEncapsulatedPKIData : TElXMLAdESElement
	{
		/// <summary>
		/// Raw bytes of the encapsulated ASN.1 object; written to XML as base64 text.
		/// </summary>
		protected internal byte[] FData;
		/// <summary>
		/// Value of the Id attribute; empty means no attribute is written.
		/// </summary>
		protected internal string FID;
		/// <summary>
		/// Encoding code: 1 DER, 2 CER, 3 BER, 4 PER, 5 XER, matching the URIs used in LoadFromXML
		/// and SaveToXML; reset to 1 by the constructor and Clear.
		/// </summary>
		protected internal short FEncoding;

		/// <summary>
		/// Rejects any change when FVersion is 1, because that version writes no Encoding
		/// attribute. LoadFromXML assigns the field directly and so bypasses this check.
		/// </summary>
		protected internal void SetEncoding(short Value)
		{
			if (FVersion == 1)
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");

			FEncoding = Value;
		}
		
		public TElXMLEncapsulatedPKIData(short AVersion) : this(AVersion, "EncapsulatedPKIData")
		{
		}

		/// <summary>
		/// The default name "EncapsulatedPKIData" comes from the one-argument constructor;
		/// TElXMLTimestamp passes "EncapsulatedTimeStamp" instead.
		/// </summary>
		public TElXMLEncapsulatedPKIData(short AVersion, string AName)
			: base(AVersion, AName)
		{
			FID = "";
			FEncoding = 1;
		}

		/// <summary>
		/// Copies Id, data and encoding after the base fields; any source that is not this type
		/// throws.
		/// </summary>
		public override void Assign(TElXMLAdESElement Source)
		{
			if (!(Source is TElXMLEncapsulatedPKIData))
				throw new EElXMLAdESError("Invalid type cast");

			base.Assign(Source);

			FID = (Source as TElXMLEncapsulatedPKIData).FID;
			// Clones the byte array so that later changes to one object's data do not show in the
			// other.
			FData = SBUtils.__Global.CloneArray((Source as TElXMLEncapsulatedPKIData).FData);
			FEncoding = (Source as TElXMLEncapsulatedPKIData).FEncoding;
		}

		public override void Clear()
		{
			base.Clear();

			FID = "";
			SBUtils.__Global.SetLength(ref FData, 0);
			FEncoding = 1;
		}

		/// <summary>
		/// The encoding is ignored, so an element with only a non-default encoding still counts as
		/// empty and TElXMLTimestamp.SaveToXML skips it.
		/// </summary>
		public override bool IsEmpty()
		{
			return ((FID == null) || (FID.Length == 0)) && ((FData == null) || (FData.Length == 0));
		}

		/// <summary>
		/// Clears first, so a failed load leaves the object reset rather than partly filled. The
		/// element's local name must match FName ignoring case, and its namespace must match
		/// exactly.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");

			if (!((Element is TElXMLDOMElement) && (SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(FName))) || Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;

			FID = Element["Id"];

			// For version 1 any Encoding attribute is ignored and DER is assumed.
			if (FVersion == 1)
			{
				FEncoding = 1;
			}
			else
			{
				// The attribute is trimmed, and a missing or blank value means DER; for example,
				// "...#BER" gives FEncoding 3, and an unknown URI throws.
				var encoding = Element["Encoding"].Trim();

				if (string.IsNullOrEmpty(encoding) || (encoding == "http://uri.etsi.org/01903/v1.2.2#DER"))
					FEncoding = 1;
				else if (encoding == "http://uri.etsi.org/01903/v1.2.2#CER")
					FEncoding = 2;
				else if (encoding == "http://uri.etsi.org/01903/v1.2.2#BER")
					FEncoding = 3;
				else if (encoding == "http://uri.etsi.org/01903/v1.2.2#PER")
					FEncoding = 4;
				else if (encoding == "http://uri.etsi.org/01903/v1.2.2#XER")
					FEncoding = 5;
				else
					throw new EElXMLAdESError("ASN.1 data encoding method not supported.");
			}

			// The element's text content is decoded from base64 into FData.
			FData = SBXMLSec.__Global.ConvertFromBase64String(SBXMLSec.__Global.GetStrictTextFromXMLElement(Element));
		}

		/// <summary>
		/// Builds a new element in Document and records it as FXMLElement; the Id attribute is
		/// written only when non-empty.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			string s;

			TElXMLDOMElement result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = result;

			if ((FID != null) && (FID.Length > 0))
				result["Id"] = FID;

			// Version 1 writes no Encoding attribute. Any other version maps FEncoding back to its
			// URI, so 3 writes "...#BER", and a code outside 1 to 5 makes saving throw.
			if (FVersion != 1)
			{
				switch (FEncoding)
				{
					case 1:
						s = "http://uri.etsi.org/01903/v1.2.2#DER";
						break;
					case 2:
						s = "http://uri.etsi.org/01903/v1.2.2#CER";
						break;
					case 3:
						s = "http://uri.etsi.org/01903/v1.2.2#BER";
						break;
					case 4:
						s = "http://uri.etsi.org/01903/v1.2.2#PER";
						break;
					case 5:
						s = "http://uri.etsi.org/01903/v1.2.2#XER";
						break;
					default:
						throw new EElXMLAdESError("ASN.1 data encoding method not supported.");
				}

				result["Encoding"] = s;
			}

			s = SBXMLSec.__Global.ConvertToBase64String(FData);

			// With a formatter the text goes through it; otherwise it is added to the element
			// unformatted.
			if (Formatter != null)
				Formatter.AppendText(result, s, 1);
			else
				SBXMLSec.__Global.AddTextToXMLElement(s, result);

			return result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLEncapsulatedPKIData.MetaClass.instance;
		}

		/// <summary>
		/// Setting stores the given array itself, with no copy.
		/// </summary>
		public byte[] Data
		{
			get
			{
				return FData;
			}
			set
			{
				FData = value;
			}
		}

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
		/// The setter goes through SetEncoding and so throws for version 1.
		/// </summary>
		public short Encoding
		{
			get
			{
				return FEncoding;
			}
			set
			{
				SetEncoding(value);
			}
		}

		[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass()
			{
			}
      
			/// <summary>
			/// One shared instance, returned by GetMetaClass and Instance.
			/// </summary>
			internal static readonly TElXMLEncapsulatedPKIData.MetaClass instance = new TElXMLEncapsulatedPKIData.MetaClass();

			public static new MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
        
			public override Type ActualType { get { return typeof(TElXMLEncapsulatedPKIData); } }

			public override Object @new(System.Int16 AVersion, string AName)
			{
				return new TElXMLEncapsulatedPKIData(AVersion, AName);
			}

			public override Object @new(System.Int16 AVersion)
			{
				return new TElXMLEncapsulatedPKIData(AVersion);
			}
		}
	}
#pragma warning restore 1591

	/* TElXMLEncapsulatedPKIDataList */

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLEncapsulatedPKIDataList
	{
		/// <summary>
		/// Holds TElXMLEncapsulatedPKIData items in insertion order.
		/// </summary>
		protected System.Collections.ArrayList FPKIDatas;

		protected int GetCount()
		{
			return FPKIDatas.Count;
		}
		
		/// <summary>
		/// Valid indexes are 0 to Count-1; with Count 3, index 3 throws with "Index out of bounds
		/// (3).".
		/// </summary>
		protected TElXMLEncapsulatedPKIData GetPKIData(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				return FPKIDatas[Index] as TElXMLEncapsulatedPKIData;
			else
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}
		
		public TElXMLEncapsulatedPKIDataList()
		{
			FPKIDatas = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Replaces the contents with copies of every source item. Each copy is built with AVersion
		/// before the source fields are copied in, so the list owns new objects and does not share
		/// them with Source.
		/// </summary>
		public void Assign(TElXMLEncapsulatedPKIDataList Source, short AVersion)
		{
			Clear();

			TElXMLEncapsulatedPKIData data;
            int i;

            for (i = 0; i <= Source.FPKIDatas.Count - 1; i++)
			{
				data = new TElXMLEncapsulatedPKIData(AVersion);
				data.Assign(Source.FPKIDatas[i] as TElXMLEncapsulatedPKIData);

				FPKIDatas.Add(data);
			}
		}

		/// <summary>
		/// A null item is not stored and -1 is returned; otherwise the result is the new item's
		/// index.
		/// </summary>
		public int Add(TElXMLEncapsulatedPKIData APKIData)
		{
			if (APKIData != null)
				return FPKIDatas.Add(APKIData);
			else
				return -1;
		}

		/// <summary>
		/// Passes straight to ArrayList.Insert, which throws for an index outside 0 to Count.
		/// </summary>
		public void Insert(int Index, TElXMLEncapsulatedPKIData APKIData)
		{
			FPKIDatas.Insert(Index, APKIData);
		}
		
		/// <summary>
		/// Same bounds rule as the indexer.
		/// </summary>
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				FPKIDatas.RemoveAt(Index);
			else
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}
		
		public void Clear()
		{
			FPKIDatas.Clear();
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		[System.Runtime.CompilerServices.IndexerName("PKIData")]
		public TElXMLEncapsulatedPKIData this[int Index]
		{
			get
			{
				return GetPKIData(Index);
			}
		}
	}

	/* TElXMLHashDataInfo */

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLHashDataInfo : TElXMLAdESElement
	{
		/// <summary>
		/// Transforms applied to the referenced data before it is hashed.
		/// </summary>
		protected SBXMLTransform.TElXMLTransformChain FTransformChain;
		protected string FURI;
		/// <summary>
		/// Raw referenced bytes. GetHashData prefers these when they are non-empty.
		/// </summary>
		protected byte[] FURIData;
		/// <summary>
		/// Referenced node, used by GetHashData only when FURIData is null or empty. Neither this
		/// nor FURIData is set by LoadFromXML or reset by Clear.
		/// </summary>
		protected TElXMLDOMNode FURINode;

		public TElXMLHashDataInfo(short AVersion) : this(AVersion, "HashDataInfo")
		{
		}

		public TElXMLHashDataInfo(short AVersion, string AName) : base(AVersion, AName)
		{
			// The chain uses the element's namespace, so Transforms children are written and
			// looked up in the same namespace.
			FTransformChain = new TElXMLTransformChain(FNamespaceURI);
		}

		public override void Clear()
		{
			base.Clear();

			FURI = "";
			FTransformChain.Clear();
		}

		/// <summary>
		/// True only when both the URI and the transform chain are empty; URIData and URINode are
		/// not considered.
		/// </summary>
		public override bool IsEmpty()
		{
			return ((FURI == null) || (FURI.Length == 0)) && (FTransformChain.Count == 0);
		}

		/// <summary>
		/// Reads the lowercase "uri" attribute and, if present, the Transforms child in
		/// FNamespaceURI. The actual content to hash must be supplied afterwards through URIData or
		/// URINode.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");

			if (!((Element is TElXMLDOMElement) && (SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(FName))) || Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;

			FURI = Element["uri"];

			TElXMLDOMElement transforms = SBXMLSec.__Global.FindChildElementXAdES(Element, "Transforms", FNamespaceURI);

			if (transforms != null)
				FTransformChain.LoadFromXML(transforms);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			TElXMLDOMElement result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = result;

			// The uri attribute is always written, even when empty.
			result["uri"] = FURI;

			// The Transforms child is always appended, whether or not the chain has any
			// transforms.
			if (Formatter != null)
				Formatter.AppendElement(result, FTransformChain, Document);
			else
			{
				TElXMLDOMElement transforms = FTransformChain.SaveToXML(Document, Formatter);
				result.AppendChild(transforms);
			}

			return result;
		}

		/// <summary>
		/// Returns the transformed bytes that this reference contributes to a timestamp hash. The
		/// caller must have set URIData or URINode first; with neither set it throws.
		/// </summary>
		public byte[] GetHashData()
		{
			if ((URIData != null) && (URIData.Length > 0))
				return TransformChain.TransformData(URIData);
			else if (URINode != null)
				return TransformChain.TransformData(URINode);
			else
				throw new EElXMLAdESError("Reference require context.");
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLHashDataInfo.MetaClass.instance;
		}

		public TElXMLTransformChain TransformChain
		{
			get
			{
				return FTransformChain;
			}
			set
			{
				FTransformChain = value;
			}
		}

		public string URI
		{
			get
			{
				return FURI;
			}
			set
			{
				FURI = value;
			}
		}

		public byte[] URIData
		{
			get
			{
				return FURIData;
			}
			set
			{
				FURIData = value;
			}
		}

		public TElXMLDOMNode URINode
		{
			get
			{
				return FURINode;
			}
			set
			{
				FURINode = value;
			}
		}

		[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass()
			{
			}
      
			internal static readonly TElXMLHashDataInfo.MetaClass instance = new TElXMLHashDataInfo.MetaClass();

			public static new MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
        
			public override Type ActualType { get { return typeof(TElXMLHashDataInfo); } }

			public override Object @new(System.Int16 AVersion, string AName)
			{
				return new TElXMLHashDataInfo(AVersion, AName);
			}

			public override Object @new(System.Int16 AVersion)
			{
				return new TElXMLHashDataInfo(AVersion);
			}
		}
	}

	/* TElXMLHashDataInfoList */

	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLHashDataInfoList
	{
		/// <summary>
		/// Holds TElXMLHashDataInfo items in order; that order is also the order in which
		/// TElXMLTimestamp feeds them to the hash.
		/// </summary>
		protected System.Collections.ArrayList FHashes;

		protected int GetCount()
		{
			return FHashes.Count;
		}
		
		protected TElXMLHashDataInfo GetHashDataInfo(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				return FHashes[Index] as TElXMLHashDataInfo;
			else
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}
		
		public TElXMLHashDataInfoList()
		{
			FHashes = new System.Collections.ArrayList();
		}

		/// <summary>
		/// A null item is not stored and -1 is returned.
		/// </summary>
		public int Add(TElXMLHashDataInfo AHashDataInfo)
		{
			if (AHashDataInfo != null)
				return FHashes.Add(AHashDataInfo);
			else
				return -1;
		}

		public void Insert(int Index, TElXMLHashDataInfo AHashDataInfo)
		{
			FHashes.Insert(Index, AHashDataInfo);
		}
		
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				FHashes.RemoveAt(Index);
			else
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}
		
		public void Clear()
		{
			FHashes.Clear();
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		[System.Runtime.CompilerServices.IndexerName("HashDataInfo")]
		public TElXMLHashDataInfo this[int Index]
		{
			get
			{
				return GetHashDataInfo(Index);
			}
		}
	}

	/* TElXMLCustomTimestamp */
  
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public abstract class TElXMLCustomTimestamp : TElXMLAdESElement
	{
		/// <summary>
		/// Returns the parsed token of this timestamp, or null if there is none.
		/// </summary>
		public abstract TElClientTSPInfo GetTimestampInfo();
		/// <summary>
		/// Returns true when Info's message imprint matches a hash over this element's data.
		/// </summary>
		public abstract bool CheckTimestamp(TElClientTSPInfo Info, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov);
		/// <summary>
		/// Requests a timestamp from TSPClient and returns that client's result code.
		/// </summary>
		public abstract int Timestamp(TElCustomTSPClient TSPClient, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov);

		/// <summary>
		/// Uses the default crypto provider selection by passing null for both manager and
		/// provider.
		/// </summary>
		public bool CheckTimestamp(TElClientTSPInfo Info)
		{
			return CheckTimestamp(Info, null, null);
		}

		/// <summary>
		/// Same as the three-argument form with null manager and provider.
		/// </summary>
		public int Timestamp(TElCustomTSPClient TSPClient)
		{
			return Timestamp(TSPClient, null, null);
		}
    
    	public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLCustomTimestamp.MetaClass.instance;
		}

		protected TElXMLCustomTimestamp(short AVersion) : base(AVersion)
		{
		}

		protected TElXMLCustomTimestamp(short AVersion, string AName) : base(AVersion, AName)
		{
		}

		[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass()
			{
			}
      
			internal static readonly TElXMLCustomTimestamp.MetaClass instance = new TElXMLCustomTimestamp.MetaClass();

			public static new MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
        
			public override Type ActualType { get { return typeof(TElXMLCustomTimestamp); } }

			/// <summary>
			/// The class is abstract, so both factory methods throw instead of creating an
			/// instance.
			/// </summary>
			public override Object @new(System.Int16 AVersion, string AName)
			{
				throw new Exception("Abstract Class");
			}

			public override Object @new(System.Int16 AVersion)
			{
				throw new Exception("Abstract Class");
			}
		}
	}
	
	/* TElXMLCustomTimestampList */

	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLCustomTimestampList
	{
		/// <summary>
		/// Shared storage; TElXMLTimestampList adds typed access over this same list.
		/// </summary>
		protected System.Collections.ArrayList FTimestamps;

		protected int GetCount()
		{
			return FTimestamps.Count;
		}

		/// <summary>
		/// Virtual, so subclasses can return a narrower type; bounds rule as in the other lists.
		/// </summary>
		protected virtual TElXMLCustomTimestamp GetTimestamp(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				return FTimestamps[Index] as TElXMLCustomTimestamp;
			else
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}

		public TElXMLCustomTimestampList()
		{
			FTimestamps = new System.Collections.ArrayList();
		}

		/// <summary>
		/// A null item is not stored and -1 is returned.
		/// </summary>
		public virtual int Add(TElXMLCustomTimestamp ATimestamp)
		{
			if (ATimestamp != null)
				return FTimestamps.Add(ATimestamp);
			else
				return -1;
		}

		public virtual void Insert(int Index, TElXMLCustomTimestamp ATimestamp)
		{
			FTimestamps.Insert(Index, ATimestamp);
		}

		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				FTimestamps.RemoveAt(Index);
			else
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}

		public void Clear()
		{
			FTimestamps.Clear();
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Timestamp")]
		public TElXMLCustomTimestamp this[int Index]
		{
			get
			{
				return GetTimestamp(Index);
			}
		}
	}

	/* TElXMLTimestamp */

	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLTimestamp : TElXMLCustomTimestamp
	{
		/// <summary>
		/// References whose combined transformed data is what gets timestamped.
		/// </summary>
		protected TElXMLHashDataInfoList FHashDataInfos;
		/// <summary>
		/// Created lazily by its getter or by Timestamp; null after Clear.
		/// </summary>
		protected TElXMLEncapsulatedPKIData FEncapsulatedTimestamp;
		/// <summary>
		/// Created lazily by its getter; null after Clear.
		/// </summary>
		protected TElXMLAnyType FXMLTimestamp;

		/// <summary>
		/// Creates the child on first access, so reading EncapsulatedTimestamp never returns null.
		/// Reading it still adds an empty child object, which SaveToXML then skips.
		/// </summary>
		protected TElXMLEncapsulatedPKIData GetEncapsulatedTimestamp()
		{
			if (FEncapsulatedTimestamp == null)
				FEncapsulatedTimestamp = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");

			return FEncapsulatedTimestamp;
		}

		protected TElXMLAnyType GetXMLTimestamp()
		{
			if (FXMLTimestamp == null)
				FXMLTimestamp = new TElXMLAnyType(FVersion, "XMLTimeStamp");

			return FXMLTimestamp;
		}

		public TElXMLTimestamp(short AVersion) : this(AVersion, "TimeStamp")
		{
		}

		public TElXMLTimestamp(short AVersion, string AName) : base(AVersion, AName)
		{
			FHashDataInfos = new TElXMLHashDataInfoList();
		}

		/// <summary>
		/// Frees both optional children and sets them to null, so the getters build new ones on
		/// next use.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			FHashDataInfos.Clear();

			// FreeAndNil takes a ref object, so the field is copied into an object local and the
			// nulled value is cast back.
			object obj = FEncapsulatedTimestamp;
			SBUtils.__Global.FreeAndNil(ref obj);
			FEncapsulatedTimestamp = obj as TElXMLEncapsulatedPKIData;

			obj = FXMLTimestamp;
			SBUtils.__Global.FreeAndNil(ref obj);
			FXMLTimestamp = obj as TElXMLAnyType;
		}

		/// <summary>
		/// Empty only when there are no references and each optional child is absent or empty.
		/// </summary>
		public override bool IsEmpty()
		{
			return (FHashDataInfos.Count == 0) && 
				((FXMLTimestamp == null) || FXMLTimestamp.IsEmpty()) && 
				((FEncapsulatedTimestamp == null) || FEncapsulatedTimestamp.IsEmpty());
		}

		/// <summary>
		/// Clears, checks the element's name and namespace, and loads the optional
		/// EncapsulatedTimeStamp and XMLTimeStamp children in FNamespaceURI through the lazy
		/// getters. It then scans the direct children in document order to rebuild the reference
		/// list.
		/// </summary>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");

			if (!((Element is TElXMLDOMElement) && (SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(FName))) || Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;

			TElXMLDOMElement encapsulatedTimestamp = SBXMLSec.__Global.FindChildElementXAdES(Element, "EncapsulatedTimeStamp", FNamespaceURI);
			
			if (encapsulatedTimestamp != null)
				EncapsulatedTimestamp.LoadFromXML(encapsulatedTimestamp);

			TElXMLDOMElement xMLTimestamp = SBXMLSec.__Global.FindChildElementXAdES(Element, "XMLTimeStamp", FNamespaceURI);

			if (xMLTimestamp != null)
				XMLTimestamp.LoadFromXML(xMLTimestamp);

			// Children are matched by local name ignoring case, regardless of namespace.
			TElXMLDOMNode current = Element.FirstChild;

			while (current != null)
			{
				// A HashDataInfo child is loaded fully; if it throws, the new object is freed and
				// the exception is passed on, so the list never holds a half-loaded entry.
				if ((current.NodeType == TXMLNodeType.Element) && (SBUtils.__Global.LowerCase(current.LocalName) == "hashdatainfo"))
				{
                    TElXMLHashDataInfo hashDataInfo = new TElXMLHashDataInfo(FVersion);

					try
					{
						hashDataInfo.LoadFromXML(current as TElXMLDOMElement);
						FHashDataInfos.Add(hashDataInfo);
					}
					catch (Exception)
					{
						object obj = hashDataInfo;
						SBUtils.__Global.FreeAndNil(ref obj);
						hashDataInfo = obj as TElXMLHashDataInfo;
						throw;
					}
				}
				else if ((current.NodeType == TXMLNodeType.Element) && (SBUtils.__Global.LowerCase(current.LocalName) == "include"))
				{
					// An Include child gives an entry with only its "URI" attribute and no
					// transforms. On save it is written back as a HashDataInfo element, not as
					// Include.
					TElXMLHashDataInfo hashDataInfo = new TElXMLHashDataInfo(FVersion);
					hashDataInfo.URI = (current as TElXMLDOMElement)["URI"];
					FHashDataInfos.Add(hashDataInfo);
				}

				current = current.NextSibling;
			}
		}

		/// <summary>
		/// Writes the references first, then the encapsulated token, then the XML timestamp; each
		/// optional child is written only if it exists and is not empty.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			TElXMLDOMElement element;

			TElXMLDOMElement result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = result;

			for (int i = 0; i <= FHashDataInfos.Count - 1; i++)
			{
				if (Formatter != null)
					Formatter.AppendElement(result, FHashDataInfos[i], Document);
				else
				{
					element = FHashDataInfos[i].SaveToXML(Document);
					result.AppendChild(element);
				}
			}

			if ((FEncapsulatedTimestamp != null) && !FEncapsulatedTimestamp.IsEmpty())
			{
				if (Formatter != null)
					Formatter.AppendElement(result, FEncapsulatedTimestamp, Document);
				else
				{
					element = FEncapsulatedTimestamp.SaveToXML(Document);
					result.AppendChild(element);
				}
			}

			if ((FXMLTimestamp != null) && !FXMLTimestamp.IsEmpty())
			{
				if (Formatter != null)
					Formatter.AppendElement(result, FXMLTimestamp, Document);
				else
				{
					element = FXMLTimestamp.SaveToXML(Document);
					result.AppendChild(element);
				}
			}

			return result;
		}

		/// <summary>
		/// Reads the field directly, not the getter, so no empty child is created. It returns null
		/// when there is no token or when ParseCMS gives a non-zero result, in which case the
		/// parsed object is freed.
		/// </summary>
		public override TElClientTSPInfo GetTimestampInfo()
		{
			int res;
			TElClientTSPInfo result = null;
			
			if (FEncapsulatedTimestamp == null)
				return result;

			result = new TElClientTSPInfo();
			res = result.ParseCMS(FEncapsulatedTimestamp.Data);

			if (res != 0)
			{
				object obj = result;
				SBUtils.__Global.FreeAndNil(ref obj);
				result = obj as TElClientTSPInfo;
			}

			return result;
		}

		/// <summary>
		/// Hashes each reference's GetHashData output in list order with the algorithm named in
		/// Info's imprint. It returns true only when the digest matches the imprint in both length
		/// and bytes.
		/// </summary>
		public override bool CheckTimestamp(TElClientTSPInfo Info, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			int i, oid;
			byte[] imprint = null, data, etalon;
			TElHashFunction hashFunc;

			bool result = false;

			if (Info == null)
				return result;

			// The helper returns the hash algorithm identifier and fills imprint; 0 means the
			// imprint could not be read, and the result is false.
			oid = __Global.ParseTimestampMessageImprint(Info, ref imprint);

			if (oid == 0)
				return result;

			hashFunc = new SBHashFunction.TElHashFunction(oid, null, Manager, Prov);

			try
			{
				// Data-less references are skipped, so the digest equals the hash of all outputs
				// joined in order. Any reference without URIData or URINode makes GetHashData
				// throw out of this method.
				for (i = 0; i <= FHashDataInfos.Count - 1; i++)
				{
					data = FHashDataInfos[i].GetHashData();
                    if ((data != null) && (data.Length > 0))
						hashFunc.Update(data, 0, (data == null) ? 0 : data.Length);
				}

				etalon = hashFunc.Finish();
				// Lengths are compared before content, so a null imprint matches only a
				// zero-length digest.
				result = ((imprint == null) ? 0 : imprint.Length) == ((etalon == null) ? 0 : etalon.Length) && SBUtils.__Global.CompareContent(imprint, etalon);
			}
			finally
			{
				// Runs on both success and exception, so the hash object is always released.
				object obj = hashFunc;
				SBUtils.__Global.FreeAndNil(ref obj);
				hashFunc = obj as TElHashFunction;
			}

			return result;
		}

		/// <summary>
		/// Builds the same digest as CheckTimestamp, using TSPClient's HashAlgorithm, and sends it
		/// to the server. On result 0 the reply bytes become the encapsulated token's data.
		/// </summary>
		public override int Timestamp(TElCustomTSPClient TSPClient, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			if (FEncapsulatedTimestamp == null)
				FEncapsulatedTimestamp = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");

			// Old token bytes are discarded first, so a failed request leaves the token empty
			// rather than stale.
			SBUtils.__Global.SetLength(ref FEncapsulatedTimestamp.FData, 0);

			TElHashFunction hashFunc;
			byte[] reply;
			int serverResult, failureInfo, b;

			byte[] hash = null;
			SBUtils.__Global.SetLength(ref hash, 0);
			int result = 0;

			// With no client nothing is requested and 0 is returned; the token is already empty at
			// this point.
			if (TSPClient == null)
				return result;

			hashFunc = new SBHashFunction.TElHashFunction(TSPClient.HashAlgorithm, null, Manager, Prov);

			try
			{
				for (b = 0; b <= FHashDataInfos.Count - 1; b++)
				{
					hash = FHashDataInfos[b].GetHashData();

					if ((hash != null) && (hash.Length > 0))
						hashFunc.Update(hash, 0, (hash == null) ? 0 : hash.Length);
				}

				hash = hashFunc.Finish();
			}
			finally
			{
				object obj = hashFunc;
				SBUtils.__Global.FreeAndNil(ref obj);
				hashFunc = obj as TElHashFunction;
			}

			// serverResult and failureInfo are received but not stored; only the reply is kept,
			// and only on success.
			result = TSPClient.Timestamp(hash, out serverResult, out failureInfo, out reply);

			if (result == 0)
				FEncapsulatedTimestamp.FData = reply;

			return result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLTimestamp.MetaClass.instance;
		}

		public TElXMLHashDataInfoList HashDataInfos
		{
			get
			{
				return FHashDataInfos;
			}
		}

		/// <summary>
		/// Setting null is allowed; the next read creates a new empty child.
		/// </summary>
		public TElXMLEncapsulatedPKIData EncapsulatedTimestamp
		{
			get
			{
				return GetEncapsulatedTimestamp();
			}
			set
			{
				FEncapsulatedTimestamp = value;
			}
		}

		public TElXMLAnyType XMLTimestamp
		{
			get
			{
				return GetXMLTimestamp();
			}
			set
			{
				FXMLTimestamp = value;
			}
		}

		[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public new class MetaClass : TElXMLCustomTimestamp.MetaClass
		{
			protected internal MetaClass()
			{
			}
      
			internal static new readonly TElXMLTimestamp.MetaClass instance = new TElXMLTimestamp.MetaClass();

			public static new MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
        
			public override Type ActualType { get { return typeof(TElXMLTimestamp); } }

			public override Object @new(System.Int16 AVersion, string AName)
			{
				return new TElXMLTimestamp(AVersion, AName);
			}

			public override Object @new(System.Int16 AVersion)
			{
				return new TElXMLTimestamp(AVersion);
			}
		}
	}

	/* TElXMLTimestampList */

	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElXMLTimestampList : TElXMLCustomTimestampList
	{
		/// <summary>
		/// Hides the base getter with a typed one; an item that is not a TElXMLTimestamp comes back
		/// as null through the cast.
		/// </summary>
		protected new TElXMLTimestamp GetTimestamp(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				return FTimestamps[Index] as TElXMLTimestamp;
			else
				throw new EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}

		/// <summary>
		/// These overloads hide the base methods and take TElXMLTimestamp only; a null item is not
		/// stored and -1 is returned.
		/// </summary>
		public int Add(TElXMLTimestamp ATimestamp)
		{
			if (ATimestamp != null)
				return FTimestamps.Add(ATimestamp);
			else
				return -1;
		}

		public void Insert(int Index, TElXMLTimestamp ATimestamp)
		{
			FTimestamps.Insert(Index, ATimestamp);
		}

		public TElXMLTimestampList()
		{
		}

		[System.Runtime.CompilerServices.IndexerName("Timestamp")]
		public new TElXMLTimestamp this[int Index]
		{
			get
			{
				return GetTimestamp(Index);
			}
		}
	}
}
