/*
 * Models a v1.2.2 generic timestamp element that binds a TSP response to the data named by its
 * Include children. Timestamp hashes every include's bytes, in list order, with the TSP client's
 * algorithm and stores the returned token in EncapsulatedTimestamp. CheckTimestamp rebuilds the
 * same hash with the algorithm read from a parsed token and compares it to the message imprint.
 * Both use FCanonicalizationMethod to turn include nodes into bytes, so it must match between
 * stamping and checking. LoadFromXML and SaveToXML map the Id attribute, the includes, the
 * canonicalization method and the two optional payloads to and from the DOM.
 */
using System;
using SBXMLDefs;
using SBTSPClient;

namespace SBXMLAdES
{
	public class TElXMLTimestamp_v1_2_2 : TElXMLCustomTimestamp
	{
		private const int ElementNodeType = 1;
		/// <summary>
		/// Canonicalization method used when none is set or the element has no
		/// CanonicalizationMethod child.
		/// </summary>
		private const short DefaultCanonicalizationMethod = 1;

		protected string FID;
		protected short FCanonicalizationMethod;
		/// <summary>
		/// Both payload children are created on first access through their properties and released
		/// by Clear.
		/// </summary>
		protected TElXMLEncapsulatedPKIData FEncapsulatedTimestamp;
		protected TElXMLAnyType FXMLTimestamp;
		protected TElXMLIncludeList FIncludes;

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

		public TElXMLTimestamp_v1_2_2(Int16 AVersion) : this(AVersion, "GenericTimeStamp") { }

		public TElXMLTimestamp_v1_2_2(Int16 AVersion, String AName) : base(AVersion, AName)
		{
			FID = "";
			FCanonicalizationMethod = DefaultCanonicalizationMethod;
			FIncludes = new TElXMLIncludeList();
		}

		/// <summary>
		/// Releases the lazily created payloads, so the properties build fresh empty ones
		/// afterwards; the include list object is kept and only emptied.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FID = "";
			FCanonicalizationMethod = DefaultCanonicalizationMethod;
			FIncludes.Clear();
			object Obj = FEncapsulatedTimestamp;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FEncapsulatedTimestamp = Obj as TElXMLEncapsulatedPKIData;
			Obj = FXMLTimestamp;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FXMLTimestamp = Obj as TElXMLAnyType;
		}

		public override bool IsEmpty()
		{
			// The canonicalization method is not considered, so an element holding only a
			// non-default method still counts as empty.
			return (FID == null || FID.Length == 0) &&
				(FEncapsulatedTimestamp == null || FEncapsulatedTimestamp.IsEmpty()) &&
				(FXMLTimestamp == null || FXMLTimestamp.IsEmpty()) &&
				FIncludes.Count == 0;
		}

		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");

			if (!((Element is SBXMLCore.TElXMLDOMElement) && (SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(FName)) && (Element.NamespaceURI == FNamespaceURI)))
				throw new EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;

			FID = Element["Id"];

			SBXMLCore.TElXMLDOMElement ChildElement = SBXMLSec.__Global.FindChildElementSig(Element, "CanonicalizationMethod");
			if (ChildElement != null)
				FCanonicalizationMethod = SBXMLUtils.__Global.URIToCanonicalizationMethod(ChildElement["Algorithm"]);
			else
				FCanonicalizationMethod = DefaultCanonicalizationMethod;

			// The payloads load through the properties, which create the objects on demand.
			ChildElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "EncapsulatedTimeStamp", FNamespaceURI);
			if (ChildElement != null)
				EncapsulatedTimestamp.LoadFromXML(ChildElement);

			ChildElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "XMLTimeStamp", FNamespaceURI);
			if (ChildElement != null)
				XMLTimestamp.LoadFromXML(ChildElement);

			// Every direct child element named include, in any letter case, becomes an Include
			// whatever its namespace; document order is kept and later decides the hashing order.
			for (SBXMLCore.TElXMLDOMNode CurNode = Element.FirstChild; CurNode != null; CurNode = CurNode.NextSibling)
				if (CurNode.NodeType == ElementNodeType && SBUtils.__Global.LowerCase(CurNode.LocalName) == "include")
				{
					TElXMLInclude Include = new TElXMLInclude(FVersion);
					try
					{
						Include.LoadFromXML((SBXMLCore.TElXMLDOMElement)CurNode);
						FIncludes.Add(Include);
					}
					catch
					{
						// A failing include is released and the error rethrown; includes loaded
						// before it stay in the list.
						object IncludeObj = Include;
						SBUtils.__Global.FreeAndNil(ref IncludeObj);
						Include = IncludeObj as TElXMLInclude;
						throw;
					}
				}
		}

		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			SBXMLCore.TElXMLDOMElement ChildElement;

			SBXMLCore.TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Element;

			if (FID != null && FID.Length > 0)
				Element["Id"] = FID;

			// Children are written as the includes, then CanonicalizationMethod (always, even for
			// the default), then each non-empty payload; when a Formatter is given, it does the
			// appending.
			for (int i = 0; i < FIncludes.Count; i++)
				if (Formatter != null)
					Formatter.AppendElement(Element, FIncludes[i], Document);
				else
				{
					ChildElement = FIncludes[i].SaveToXML(Document);
					Element.AppendChild(ChildElement);
				}

			ChildElement = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "CanonicalizationMethod");
			ChildElement["Algorithm"] = SBXMLUtils.__Global.CanonicalizationMethodToURI(FCanonicalizationMethod);
			if (Formatter != null)
				Formatter.AppendElement(Element, ChildElement);
			else
				Element.AppendChild(ChildElement);

			if (FEncapsulatedTimestamp != null && !FEncapsulatedTimestamp.IsEmpty())
				if (Formatter != null)
					Formatter.AppendElement(Element, FEncapsulatedTimestamp, Document);
				else
				{
					ChildElement = FEncapsulatedTimestamp.SaveToXML(Document);
					Element.AppendChild(ChildElement);
				}

			if (FXMLTimestamp != null && !FXMLTimestamp.IsEmpty())
				if (Formatter != null)
					Formatter.AppendElement(Element, FXMLTimestamp, Document);
				else
				{
					ChildElement = FXMLTimestamp.SaveToXML(Document);
					Element.AppendChild(ChildElement);
				}

			return Element;
		}

		public override TElClientTSPInfo GetTimestampInfo()
		{
			// Returns null when no payload object exists; otherwise the stored bytes are parsed as
			// CMS.
			if (FEncapsulatedTimestamp == null)
				return null;

			TElClientTSPInfo Info = new TElClientTSPInfo();

			int ret = Info.ParseCMS(EncapsulatedTimestamp.Data);

			// On a nonzero parse result the info object goes through FreeAndNil, and whatever is
			// left in the reference is returned.
			if (ret != 0)
			{
				object InfoObj = Info;
				SBUtils.__Global.FreeAndNil(ref InfoObj);
				Info = InfoObj as TElClientTSPInfo;
			}

			return Info;
		}

		public override Boolean CheckTimestamp(SBTSPClient.TElClientTSPInfo Info, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			bool Result = false;

			if (Info == null)
				return Result;

			byte[] ImprintData = null;
			// The imprint's hash algorithm comes from the token; 0 means it could not be read, so
			// the check fails.
			int ImprintAlgorithm = __Global.ParseTimestampMessageImprint(Info, ref ImprintData);

			if (ImprintAlgorithm == 0)
				return Result;

			SBHashFunction.TElHashFunction HF = new SBHashFunction.TElHashFunction(ImprintAlgorithm, (SBCryptoProv.TElCPParameters)null, Manager, Prov);
			try
			{
				// Include bytes are fed in list order and empty ones are skipped, so with includes
				// of 3 and 5 bytes the digest covers 8 bytes, with the first include's bytes
				// first.
				for (int i = 0; i < FIncludes.Count; i++)
				{
					byte[] URIData = FIncludes[i].GetIncludeData(FCanonicalizationMethod);
					if (URIData != null && URIData.Length > 0)
						HF.Update(URIData, 0, URIData == null ? 0 : URIData.Length);
				}
				byte[] Hash = HF.Finish();

				// Lengths are compared first, so imprints of a different size fail before any
				// content comparison.
				Result = (ImprintData == null ? 0 : ImprintData.Length) == (Hash == null ? 0 : Hash.Length) &&
					SBUtils.__Global.CompareContent(ImprintData, Hash);
			}
			finally
			{
				object HFObj = HF;
				SBUtils.__Global.FreeAndNil(ref HFObj);
				HF = HFObj as SBHashFunction.TElHashFunction;
			}

			return Result;
		}

		public override int Timestamp(SBTSPClient.TElCustomTSPClient TSPClient, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			if (FEncapsulatedTimestamp == null)
				FEncapsulatedTimestamp = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");

			// The stored token is emptied before anything else, so a missing client or a failed
			// request leaves no old token behind.
			SBUtils.__Global.SetLength(ref FEncapsulatedTimestamp.FData, 0);

			byte[] Hash = new Byte[0];
			SBUtils.__Global.SetLength(ref Hash, 0);

			// With no client, returns 0 without requesting a token.
			if (TSPClient == null)
				return 0;

			SBHashFunction.TElHashFunction HF = new SBHashFunction.TElHashFunction(TSPClient.HashAlgorithm, (SBCryptoProv.TElCPParameters)null, Manager, Prov);
			try
			{
				for (int i = 0; i < FIncludes.Count; i++)
				{
					// Hash first holds each include's bytes and, after Finish, the digest sent to
					// the server; the order matches CheckTimestamp, so both compute the same
					// value.
					Hash = FIncludes[i].GetIncludeData(FCanonicalizationMethod);
					if (Hash != null && Hash.Length > 0)
						HF.Update(Hash, 0, Hash == null ? 0 : Hash.Length);
				}
				Hash = HF.Finish();
			}
			finally
			{
				object HFObj = HF;
				SBUtils.__Global.FreeAndNil(ref HFObj);
				HF = HFObj as SBHashFunction.TElHashFunction;
			}

			int res;
			int ServerResult;
			int FailureInfo;
			byte[] TS;
			// Only the result code is returned; the server status and failure info outputs are
			// discarded, and TS is stored only when res is 0.
			res = TSPClient.Timestamp(Hash, out ServerResult, out FailureInfo, out TS);
			if (res == 0)
				FEncapsulatedTimestamp.FData = TS;

			return res;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass() { return TElXMLTimestamp_v1_2_2.MetaClass.instance; }
		/// <summary>
		/// A single shared instance reports the concrete type and constructs v1.2.2 timestamps from
		/// a version and an optional element name.
		/// </summary>
		public class MetaClass : TElXMLCustomTimestamp.MetaClass
		{
			protected internal MetaClass() { }
			public static TElXMLTimestamp_v1_2_2.MetaClass Instance { get { return TElXMLTimestamp_v1_2_2.MetaClass.instance; } }

			internal static readonly TElXMLTimestamp_v1_2_2.MetaClass instance = new TElXMLTimestamp_v1_2_2.MetaClass();

			public override Type ActualType { get { return typeof(TElXMLTimestamp_v1_2_2); } }
			public override Object @new(Int16 AVersion, String AName) { return new TElXMLTimestamp_v1_2_2(AVersion, AName); }
			public override Object @new(Int16 AVersion) { return new TElXMLTimestamp_v1_2_2(AVersion); }
		}

		public string ID { get { return FID; } set { FID = value; } }
		public Int16 CanonicalizationMethod { get { return FCanonicalizationMethod; } set { FCanonicalizationMethod = value; } }
		/// <summary>
		/// The getter creates the payload on first read, so reading it makes FEncapsulatedTimestamp
		/// non-null, and GetTimestampInfo will then try to parse its data.
		/// </summary>
		public TElXMLEncapsulatedPKIData EncapsulatedTimestamp { get { return GetEncapsulatedTimestamp(); } set { FEncapsulatedTimestamp = value; } }
		public TElXMLAnyType XMLTimestamp { get { return GetXMLTimestamp(); } set { FXMLTimestamp = value; } }
		public TElXMLIncludeList Includes { get { return FIncludes; } }
	}
}
