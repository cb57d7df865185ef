/*
 * Models two XAdES XML elements: a generic timestamp container and a digest-algorithm/value pair.
 * The timestamp class converts its XML form (Id attribute, Include children,
 * CanonicalizationMethod, EncapsulatedTimeStamp and XMLTimeStamp children) to and from fields. It
 * also creates new timestamps by hashing data and sending the hashes through TSP clients,
 * appending each returned token as an encapsulated timestamp. Data to hash either arrives through
 * AddTimestampData before Timestamp is called, or is read from the Include list when no such data
 * was added. Verification either rehashes the includes (CheckTimestamp) or runs
 * StartTimestampCheck, AddTimestampData and FinishTimestampCheck in that order. FHashFuncs is the
 * state shared by all of these calls.
 */
namespace SBXMLAdES
{
	using System;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Canonicalization, parsing and serialization of the Include list, the token lists and the TSP
	/// client list all run through the shared canonicalization code and hash-function list.
	/// </summary>
	public class TElXMLGenericTimestamp : TElXMLCustomTimestamp
	{
		
		/// <summary>
		/// Empty or null means SaveToXML writes no Id attribute.
		/// </summary>
		protected string FID;
		
		/// <summary>
		/// Code used both to write the CanonicalizationMethod element and to canonicalize includes
		/// and nodes before hashing; Clear and a missing element both reset it to 1.
		/// </summary>
		protected short FCanonicalizationMethod;
		
		/// <summary>
		/// Tokens read by GetTimestampInfo; both Timestamp overloads append to this list, and it is
		/// never reordered.
		/// </summary>
		protected SBXMLAdES.TElXMLEncapsulatedPKIDataList FEncapsulatedTimestamps;
		
		protected TElXMLAnyTypeList FXMLTimestamps;
		
		protected TElXMLIncludeList FIncludes;
		
		/// <summary>
		/// When this list is non-empty, only the parameterless Timestamp may run; the overload
		/// taking an explicit client throws.
		/// </summary>
		protected TElCustomTSPClientList FTSPClients;
		
		/// <summary>
		/// Null means no hashing is in progress. It holds one function per distinct client
		/// algorithm while data is added for timestamping, and a single function during a check.
		/// </summary>
		protected System.Collections.ArrayList FHashFuncs;
		
		/// <summary>
		/// Expected digest taken from the timestamp's message imprint by StartTimestampCheck and
		/// compared by FinishTimestampCheck.
		/// </summary>
		protected byte[] FSrcDigestData;
		
		protected SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
		/// <summary>
		/// Builds one hash function per distinct client algorithm by linear search. For example,
		/// clients with algorithms A, B, A give two functions, [A, B].
		/// </summary>
		protected void CreateHashFuncs()
		{
			// Any partly fed hash state is discarded before new functions are built.
			if (FHashFuncs != null)
			{
				FreeHashFuncs();
			}
			
			FHashFuncs = new System.Collections.ArrayList();
			SBHashFunction.TElHashFunction HashFunc = default(SBHashFunction.TElHashFunction);
			int I = 0;
			int J = 0;
			bool Found = false;
			
			for (I = 0; I <= FTSPClients.Count - 1; I++)
			{
				Found = false;
				
				for (J = 0; J <= FHashFuncs.Count - 1; J++)
				{
					if (((SBHashFunction.TElHashFunction)FHashFuncs[J]).Algorithm == FTSPClients[I].HashAlgorithm)
					{
						Found = true;
						break;
					}
				}
				
				if (!Found)
				{
					HashFunc = new SBHashFunction.TElHashFunction(FTSPClients[I].HashAlgorithm, null, FCryptoProviderManager, null);
					FHashFuncs.Add(HashFunc);
				}
			}
		}
		
		
		/// <summary>
		/// Disposes each function and leaves FHashFuncs null, which other methods read as "no
		/// hashing in progress".
		/// </summary>
		protected void FreeHashFuncs()
		{
			if (FHashFuncs == null)
			{
				return;
			}
			
			int I = 0;
			
			for (I = 0; I <= FHashFuncs.Count - 1; I++)
			{
				((SBHashFunction.TElHashFunction)FHashFuncs[I]).Dispose();
				FHashFuncs[I] = null;
			}
			FHashFuncs.Clear();
			object Obj = FHashFuncs;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FHashFuncs = (System.Collections.ArrayList) Obj;
		}
		
		
		/// <summary>
		/// Counts encapsulated tokens only; XML timestamps are not included.
		/// </summary>
		protected int GetTimestampInfoCount()
		{
			return FEncapsulatedTimestamps.Count;
		}
		
		public TElXMLGenericTimestamp(short AVersion) : this(AVersion, "GenericTimeStamp")
		{
		}
		
		/// <summary>
		/// Sets the defaults that Clear restores: an empty Id, canonicalization code 1 and empty
		/// child lists.
		/// </summary>
		public TElXMLGenericTimestamp(short AVersion, string AName) : base(AVersion, AName)
		{
			FID = "";
			FCanonicalizationMethod = 1;
			FEncapsulatedTimestamps = new SBXMLAdES.TElXMLEncapsulatedPKIDataList();
			FXMLTimestamps = new TElXMLAnyTypeList();
			FIncludes = new TElXMLIncludeList();
			FTSPClients = new TElCustomTSPClientList(false);
		}
		
		
		/// <summary>
		/// TSP clients and the crypto provider manager are kept; only the parsed or generated
		/// content and any pending hash state are dropped.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FID = "";
			FCanonicalizationMethod = 1;
			FEncapsulatedTimestamps.Clear();
			FXMLTimestamps.Clear();
			FIncludes.Clear();
			FreeHashFuncs();
		}
		
		
		/// <summary>
		/// The canonicalization code and the TSP clients play no part in emptiness.
		/// </summary>
		public override bool IsEmpty()
		{
			return string.IsNullOrEmpty(FID) && FEncapsulatedTimestamps.Count == 0 && FXMLTimestamps.Count == 0 && FIncludes.Count == 0;
		}
		
		/// <summary>
		/// Clear runs before the checks, so even a rejected element leaves this object cleared. The
		/// local name is matched case-insensitively, but the namespace must match exactly.
		/// </summary>
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("No XML element available.");
			}
			
			if ((!(Element is SBXMLCore.TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) || Element.NamespaceURI != FNamespaceURI)
			{
				throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");
			}
			
			FXMLElement = Element;
			FID = Element["Id"];
			// A missing CanonicalizationMethod child falls back to code 1.
			SBXMLCore.TElXMLDOMElement CanonicalizationMethodElement = SBXMLSec.__Global.FindChildElementSig(Element, "CanonicalizationMethod");
			if (CanonicalizationMethodElement != null)
			{
				FCanonicalizationMethod = SBXMLUtils.__Global.URIToCanonicalizationMethod(CanonicalizationMethodElement["Algorithm"]);
			}
			else
			{
				FCanonicalizationMethod = 1;
			}
			
			SBXMLCore.TElXMLDOMNode ChildNode = Element.FirstChild;
			while (ChildNode != null)
			{
				SBXMLAdES.TElXMLInclude Include = default(SBXMLAdES.TElXMLInclude);
				// Node type 1 is an element node. Unrecognized children and non-element nodes are
				// skipped.
				if (ChildNode.NodeType == 1 && SBUtils.__Global.LowerCase(ChildNode.LocalName) == "include")
				{
					Include = new SBXMLAdES.TElXMLInclude(FVersion);
					try
					{
						Include.LoadFromXML(ChildNode as SBXMLCore.TElXMLDOMElement);
						FIncludes.Add(Include);
					}
					catch
					{
						// The half-loaded child is freed before the exception is rethrown;
						// children loaded earlier stay in their lists.
						object Obj0 = Include;
						SBUtils.__Global.FreeAndNil(ref Obj0);
						Include = (SBXMLAdES.TElXMLInclude) Obj0;
						throw;
					}
				}
				else if (ChildNode.NodeType == 1 && SBUtils.__Global.LowerCase(ChildNode.LocalName) == "encapsulatedtimestamp")
				{
					SBXMLAdES.TElXMLEncapsulatedPKIData EncapsulatedTimestamp = new SBXMLAdES.TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");
					try
					{
						EncapsulatedTimestamp.LoadFromXML(ChildNode as SBXMLCore.TElXMLDOMElement);
						FEncapsulatedTimestamps.Add(EncapsulatedTimestamp);
					}
					catch
					{
						object Obj1 = EncapsulatedTimestamp;
						SBUtils.__Global.FreeAndNil(ref Obj1);
						EncapsulatedTimestamp = (SBXMLAdES.TElXMLEncapsulatedPKIData) Obj1;
						throw;
					}
				}
				else if (ChildNode.NodeType == 1 && SBUtils.__Global.LowerCase(ChildNode.LocalName) == "xmltimestamp")
				{
					SBXMLAdES.TElXMLAnyType XMLTimestamp = new SBXMLAdES.TElXMLAnyType(FVersion, "XMLTimeStamp");
					try
					{
						XMLTimestamp.LoadFromXML(ChildNode as SBXMLCore.TElXMLDOMElement);
						FXMLTimestamps.Add(XMLTimestamp);
					}
					catch
					{
						object Obj2 = XMLTimestamp;
						SBUtils.__Global.FreeAndNil(ref Obj2);
						XMLTimestamp = (SBXMLAdES.TElXMLAnyType) Obj2;
						throw;
					}
				}
				
				ChildNode = ChildNode.NextSibling;
			}
		}
		
		
		/// <summary>
		/// Writes includes first, then the CanonicalizationMethod element (always written, even for
		/// the default code), then non-empty encapsulated tokens, then non-empty XML timestamps.
		/// Empty entries are silently skipped.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("No XML document available.");
			}
			
			SBXMLCore.TElXMLDOMElement ChildElement = null;

			SBXMLCore.TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;
			if ((FID != null ? FID.Length : 0) > 0)
			{
				Result["Id"] = FID;
			}
			
			int I = 0;
			
			for (I = 0; I <= FIncludes.Count - 1; I++)
			{
				if (Formatter != null)
				{
					Formatter.AppendElement(Result, FIncludes[I], Document);
				}
				else
				{
					ChildElement = FIncludes[I].SaveToXML(Document);
					Result.AppendChild(ChildElement);
				}
			}
			
			// This element is always created in the XML-DSig namespace, whatever FNamespaceURI is.
			ChildElement = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "CanonicalizationMethod");
			ChildElement["Algorithm"] = SBXMLUtils.__Global.CanonicalizationMethodToURI(FCanonicalizationMethod);
			if (Formatter != null)
			{
				Formatter.AppendElement(Result, ChildElement);
			}
			else
			{
				Result.AppendChild(ChildElement);
			}
			
			int J = 0;
			
			for (J = 0; J <= FEncapsulatedTimestamps.Count - 1; J++)
			{
				if (!(FEncapsulatedTimestamps[J].IsEmpty()))
				{
					// The entry's name is forced so that an entry created under another name still
					// serializes as EncapsulatedTimeStamp.
					FEncapsulatedTimestamps[J].FName = "EncapsulatedTimeStamp";
					if (Formatter != null)
					{
						Formatter.AppendElement(Result, FEncapsulatedTimestamps[J], Document);
					}
					else
					{
						ChildElement = FEncapsulatedTimestamps[J].SaveToXML(Document);
						Result.AppendChild(ChildElement);
					}
				}
			}
			
			int K = 0;
			
			for (K = 0; K <= FXMLTimestamps.Count - 1; K++)
			{
				if (!(FXMLTimestamps[K].IsEmpty()))
				{
					// Forced for the same reason as for encapsulated tokens.
					FXMLTimestamps[K].FName = "XMLTimeStamp";
					if (Formatter != null)
					{
						Formatter.AppendElement(Result, FXMLTimestamps[K], Document);
					}
					else
					{
						ChildElement = FXMLTimestamps[K].SaveToXML(Document);
						Result.AppendChild(ChildElement);
					}
				}
			}
			return Result;
		}
		
		
		/// <summary>
		/// Parses only the first encapsulated token. It returns null when there are no tokens or
		/// when ParseCMS reports a nonzero result.
		/// </summary>
		public override SBTSPClient.TElClientTSPInfo GetTimestampInfo()
		{
			int ParseResult = 0;
			SBTSPClient.TElClientTSPInfo TSPInfo = null;
			if (FEncapsulatedTimestamps.Count == 0)
			{
				return TSPInfo;
			}
			TSPInfo = new SBTSPClient.TElClientTSPInfo();
			ParseResult = TSPInfo.ParseCMS(FEncapsulatedTimestamps[0].Data);
			if (ParseResult != 0)
			{
				object Obj = TSPInfo;
				SBUtils.__Global.FreeAndNil(ref Obj);
				TSPInfo = (SBTSPClient.TElClientTSPInfo) Obj;
			}
			return TSPInfo;
		}
		
		
		/// <summary>
		/// Same as the parameterless version, but for a chosen token; an index outside 0..Count-1
		/// throws instead of returning null.
		/// </summary>
		public SBTSPClient.TElClientTSPInfo GetTimestampInfo(int Index)
		{
			int ParseResult = 0;
			SBTSPClient.TElClientTSPInfo TSPInfo = null;
			if (Index < 0 || Index >= FEncapsulatedTimestamps.Count)
			{
				throw new SBXMLDefs.EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
			}
			
			TSPInfo = new SBTSPClient.TElClientTSPInfo();
			ParseResult = TSPInfo.ParseCMS(FEncapsulatedTimestamps[Index].Data);
			if (ParseResult != 0)
			{
				object Obj = TSPInfo;
				SBUtils.__Global.FreeAndNil(ref Obj);
				TSPInfo = (SBTSPClient.TElClientTSPInfo) Obj;
			}
			return TSPInfo;
		}
		
		
		/// <summary>
		/// On the first call, hash functions are created from the current TSP clients, so clients
		/// must be added before any data. Null or empty data is ignored, but the functions are
		/// still created.
		/// </summary>
		public void AddTimestampData(byte[] Data)
		{
			if (FHashFuncs == null)
			{
				// Inside a Start/Finish check, FHashFuncs already holds the single check function,
				// so the data feeds that function instead.
				CreateHashFuncs();
			}
			
			if ((Data != null ? ((Array)Data).Length : 0) > 0)
			{
				int I = 0;
				
				for (I = 0; I <= FHashFuncs.Count - 1; I++)
				{
					((SBHashFunction.TElHashFunction)FHashFuncs[I]).Update(Data, 0, (Data != null ? ((Array)Data).Length : 0));
				}
			}
		}
		
		
		/// <summary>
		/// The node's outer XML is canonicalized with the current code and UTF-8 encoded, so
		/// CanonicalizationMethod must be set before nodes are added.
		/// </summary>
		public void AddTimestampData(SBXMLCore.TElXMLDOMNode Node)
		{
			if (Node == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("No XML node available.");
			}
			
			if (FHashFuncs == null)
			{
				CreateHashFuncs();
			}
			
			string S = Node.GetOuterXMLCanonical(FCanonicalizationMethod);
			byte[] B = SBStrUtils.__Global.StrToUTF8(S);
			if ((B != null ? ((Array)B).Length : 0) > 0)
			{
				int I = 0;
				
				for (I = 0; I <= FHashFuncs.Count - 1; I++)
				{
					((SBHashFunction.TElHashFunction)FHashFuncs[I]).Update(B, 0, (B != null ? ((Array)B).Length : 0));
				}
			}
		}
		
		
		/// <summary>
		/// Always drops pending hash state first. If Info is null or its imprint algorithm parses
		/// as 0, FHashFuncs stays null and FinishTimestampCheck returns false.
		/// </summary>
		public void StartTimestampCheck(SBTSPClient.TElClientTSPInfo Info)
		{
			FreeHashFuncs();
			if (Info == null)
			{
				return;
			}
			
			// Fills FSrcDigestData through the ref argument with the imprint digest.
			int MsgImprintHashAlg = __Global.ParseTimestampMessageImprint(Info, ref FSrcDigestData);
			if (MsgImprintHashAlg == 0)
			{
				return;
			}
			
			FHashFuncs = new System.Collections.ArrayList();

			FHashFuncs.Add(new SBHashFunction.TElHashFunction(MsgImprintHashAlg, null, FCryptoProviderManager, null));
		}
		
		
		/// <summary>
		/// Finishes only the first hash function and compares its digest with FSrcDigestData.
		/// Functions are freed afterwards, so each check needs a new StartTimestampCheck.
		/// </summary>
		public bool FinishTimestampCheck()
		{
			bool Result = false;
			if (FHashFuncs == null || FHashFuncs.Count <= 0)
			{
				return Result;
			}
			byte[] B = ((SBHashFunction.TElHashFunction)FHashFuncs[0]).Finish();
			
			// Lengths are compared first, so CompareContent runs only when both digests have the
			// same length.
			Result = ((FSrcDigestData != null ? ((Array)FSrcDigestData).Length : 0) == (B != null ? ((Array)B).Length : 0)) && SBUtils.__Global.CompareContent(FSrcDigestData, B);

			FreeHashFuncs();
			return Result;
		}
		
		
		/// <summary>
		/// Independent of FHashFuncs. Include data is hashed in list order with the imprint's
		/// algorithm and the given manager and provider, then compared with the imprint. A null
		/// Info or an unparsable imprint gives false.
		/// </summary>
		public override bool CheckTimestamp(SBTSPClient.TElClientTSPInfo Info, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
		{

			byte[] Data = null;
			bool Result = false;
			if (Info == null)
			{
				return Result;
			}
			byte[] MsgImprint = null;
			int MsgImprintHashAlg = __Global.ParseTimestampMessageImprint(Info, ref MsgImprint);
			if (MsgImprintHashAlg == 0)
			{
				return Result;
			}
			
			SBHashFunction.TElHashFunction HashFunc = new SBHashFunction.TElHashFunction(MsgImprintHashAlg, null, Manager, Prov);
			try
			{
				int I = 0;
				
				for (I = 0; I <= FIncludes.Count - 1; I++)
				{
					Data = FIncludes[I].GetIncludeData(FCanonicalizationMethod);
					if ((Data != null ? ((Array)Data).Length : 0) > 0)
					{
						HashFunc.Update(Data, 0, (Data != null ? ((Array)Data).Length : 0));
					}
				}

				byte[] ObtainedMsgImprint = HashFunc.Finish();
				
				Result = ((MsgImprint != null ? ((Array)MsgImprint).Length : 0) == (ObtainedMsgImprint != null ? ((Array)ObtainedMsgImprint).Length : 0)) && SBUtils.__Global.CompareContent(MsgImprint, ObtainedMsgImprint);
			}
			finally
			{
				object Obj = HashFunc;
				SBUtils.__Global.FreeAndNil(ref Obj);
				HashFunc = (SBHashFunction.TElHashFunction) Obj;
			}
			return Result;
		}
		
		
		/// <summary>
		/// If AddTimestampData created hash functions, their data is used; otherwise the includes
		/// are hashed now. Each client receives the digest for its own algorithm. The call stops at
		/// the first nonzero client result, returning that result; tokens from earlier clients stay
		/// appended. It returns 0 when every client succeeds.
		/// </summary>
		public int Timestamp()
		{
			int Result = 0;
			if (FTSPClients.Count == 0)
			{
				throw new SBXMLDefs.EElXMLAdESError("No TSP Client available.");
			}
			
			// At least one of the hash functions or the includes should be present
			if (FHashFuncs == null && FIncludes.Count == 0)
			{
				throw new SBXMLDefs.EElXMLAdESError("Internal error: No data to hash specified.");
			}
			
			byte[][] Hashes = null;
			try
			{
				// Implicit mode: the includes' canonicalized data, in list order, feeds every
				// function.
				if (FHashFuncs == null)
				{
					CreateHashFuncs();
					byte[] Data = null;
					int I = 0;
					int J = 0;
					for (I = 0; I <= FIncludes.Count - 1; I++)
					{
						Data = FIncludes[I].GetIncludeData(FCanonicalizationMethod);
						if ((Data != null ? ((Array)Data).Length : 0) > 0)
						{
							
							for (J = 0; J <= FHashFuncs.Count - 1; J++)
							{
								((SBHashFunction.TElHashFunction)FHashFuncs[J]).Update(Data, 0, (Data != null ? ((Array)Data).Length : 0));
							}
						}
					}
				}
				
				// Hashes is indexed by client position, not by hash function.
				SBUtils.__Global.SetLength(ref Hashes, FTSPClients.Count);
				byte[] Hash = null;
				int I1 = 0;
				int J1 = 0;
				
				for (I1 = 0; I1 <= FHashFuncs.Count - 1; I1++)
				{
					// Each function is finished once and its digest is shared by every client
					// using that algorithm. For example, clients [A, B, A] map to functions [A, B]
					// and give Hashes [hA, hB, hA].
					Hash = ((SBHashFunction.TElHashFunction)FHashFuncs[I1]).Finish();
					
					for (J1 = 0; J1 <= FTSPClients.Count - 1; J1++)
					{
						if (((SBHashFunction.TElHashFunction)FHashFuncs[I1]).Algorithm == FTSPClients[J1].HashAlgorithm)
						{
							Hashes[J1] = Hash;
						}
					}
				}
				
				int K = 0;
				
				for (K = 0; K <= FTSPClients.Count - 1; K++)
				{
					// This is reached when the client list changed after the hash functions were
					// created, so some client's algorithm has no digest.
					if ((Hashes[K] != null ? ((Array)Hashes[K]).Length : 0) == 0)
					{
						throw new SBXMLDefs.EElXMLAdESError("Internal error: There is no HashFunction corresponds to a TSPClient.");
					}
				}
			}
			finally
			{
				// Runs even when an exception is thrown, so any failed call requires the data to
				// be added again before a retry.
				FreeHashFuncs();
			}
			int I2 = 0;
			
			for (I2 = 0; I2 <= FTSPClients.Count - 1; I2++)
			{
				Result = TSPClients[I2].Timestamp(Hashes[I2], out _, out _, out byte[] NewTimestamp);
				
				if (Result != 0)
				{
					break;
				}
				
				SBXMLAdES.TElXMLEncapsulatedPKIData EncapsulatedTimestamp = new SBXMLAdES.TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");
				EncapsulatedTimestamp.FData = NewTimestamp;
				EncapsulatedTimestamp.FEncoding = 1;
				FEncapsulatedTimestamps.Add(EncapsulatedTimestamp);
			}
			return Result;
		}
		
		
		/// <summary>
		/// Only for the implicit mode with a single client passed in: TSPClients must be empty and
		/// Includes non-empty. A null client returns 0 without adding a token.
		/// </summary>
		public override int Timestamp(SBTSPClient.TElCustomTSPClient TSPClient, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			int Result = 0;
			if (FTSPClients.Count > 0)
			{
				throw new SBXMLDefs.EElXMLAdESError("Internal error: Cann't use this method when TSPClients specified.");
			}
			
			if (FIncludes.Count == 0)
			{
				throw new SBXMLDefs.EElXMLAdESError("Internal error: Implicit mechanism should be used.");
			}
			
			byte[] Hash = null;
			SBUtils.__Global.SetLength(ref Hash, 0);
			if (TSPClient == null)
			{
				return Result;
			}
			
			SBHashFunction.TElHashFunction HashFunc = new SBHashFunction.TElHashFunction(TSPClient.HashAlgorithm, null, Manager, Prov);
			try
			{
				int I = 0;
				
				for (I = 0; I <= FIncludes.Count - 1; I++)
				{
					// Hash first holds each include's data, then the final digest.
					Hash = FIncludes[I].GetIncludeData(FCanonicalizationMethod);
					if ((Hash != null ? ((Array)Hash).Length : 0) > 0)
					{
						HashFunc.Update(Hash, 0, (Hash != null ? ((Array)Hash).Length : 0));
					}
				}
				Hash = HashFunc.Finish();
			}
			finally
			{
				object Obj = HashFunc;
				SBUtils.__Global.FreeAndNil(ref Obj);
				HashFunc = (SBHashFunction.TElHashFunction) Obj;
			}
			byte[] NewTimestamp = null;
			// A token is appended only when the client returns 0; otherwise the list is unchanged
			// and the code is passed back.
			Result = TSPClient.Timestamp(Hash, out _, out _, out NewTimestamp);
			
			if (Result == 0)
			{
				SBXMLAdES.TElXMLEncapsulatedPKIData EncapsulatedTimestamp = new SBXMLAdES.TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");
				EncapsulatedTimestamp.FData = NewTimestamp;
				EncapsulatedTimestamp.FEncoding = 1;
				FEncapsulatedTimestamps.Add(EncapsulatedTimestamp);
			}
			return Result;
		}
		
		
		/// <summary>
		/// Returns the shared singleton metaclass for this type.
		/// </summary>
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLGenericTimestamp.MetaClass.instance;
		}
		public int TimestampInfoCount { get { return GetTimestampInfoCount(); } }
		public TElCustomTSPClientList TSPClients { get { return FTSPClients; } }
		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager { get { return FCryptoProviderManager; } set { FCryptoProviderManager = value; } }
		public string ID { get { return FID; } set { FID = value; } }
		public short CanonicalizationMethod { get { return FCanonicalizationMethod; } set { FCanonicalizationMethod = value; } }
		public SBXMLAdES.TElXMLEncapsulatedPKIDataList EncapsulatedTimestamps { get { return FEncapsulatedTimestamps; } }
		public TElXMLAnyTypeList XMLTimestamps { get { return FXMLTimestamps; } }
		public TElXMLIncludeList Includes { get { return FIncludes; } }
		public new class MetaClass : TElXMLCustomTimestamp.MetaClass
		{
			
			
			protected internal MetaClass() : base()
			{
			}
			public static MetaClass Instance { get { return instance; } }
			new internal static readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType{get{return typeof(TElXMLGenericTimestamp);}}
			public override object @new(short AVersion, string AName)
			{
				return new TElXMLGenericTimestamp(AVersion, AName);
			}
			
			public override object @new(short AVersion)
			{
				return new TElXMLGenericTimestamp(AVersion);
			}
		}
	}
	
	/// <summary>
	/// Typed view over the base timestamp list.
	/// </summary>
	public class TElXMLGenericTimestampList : TElXMLCustomTimestampList
	{
		
		
		protected new TElXMLGenericTimestamp GetTimestamp(int Index)
		{
			if (Index >= 0 && Index < Count)
			{
				return ((TElXMLGenericTimestamp)FTimestamps[Index]);
			}
			throw new SBXMLDefs.EElXMLAdESError(string.Format("Index out of bounds ({0}).", Index));
		}
		
		
		/// <summary>
		/// A null timestamp is not added, and -1 is returned; otherwise the new index is returned.
		/// </summary>
		public int Add(TElXMLGenericTimestamp ATimestamp)
		{
			if (ATimestamp != null)
			{
				return FTimestamps.Add(ATimestamp);
			}
			else
			{
				return -1;
			}
		}
		
		
		/// <summary>
		/// No null check is made here, unlike Add.
		/// </summary>
		public void Insert(int Index, TElXMLGenericTimestamp ATimestamp)
		{
			FTimestamps.Insert(Index, ATimestamp);
		}
		
		
		/// <summary>
		/// Reads through GetTimestamp, so an out-of-range index throws an EElXMLAdESError.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Timestamp")]

		public new TElXMLGenericTimestamp this[int Index] { get { return GetTimestamp(Index); } }
	}
	/// <summary>
	/// Holds a digest algorithm URI and the raw digest bytes, read from and written to Base64 text
	/// in XML.
	/// </summary>
	public class TElXMLDigestAlgAndValue : TElXMLAdESElement
	{
		
		protected string FDigestMethod;
		
		protected byte[] FDigestValue;
		
		public TElXMLDigestAlgAndValue(short AVersion) : this(AVersion, "DigestAlgAndValue")
		{
		}
		
		public TElXMLDigestAlgAndValue(short AVersion, string AName) : base(AVersion, AName)
		{
		}
		
		/// <summary>
		/// The type is checked before base.Assign runs, so a mismatched source leaves this object
		/// unchanged.
		/// </summary>
		public override void Assign(TElXMLAdESElement Source)
		{
			if (!(Source is TElXMLDigestAlgAndValue))
			{
				throw new SBXMLDefs.EElXMLAdESError("Invalid type cast");
			}
			
			base.Assign(Source);
			FDigestMethod = ((TElXMLDigestAlgAndValue)Source).FDigestMethod;
			FDigestValue = SBUtils.__Global.CloneArray(((TElXMLDigestAlgAndValue)Source).FDigestValue);
		}
		
		
		public override void Clear()
		{
			base.Clear();
			FDigestMethod = "";
			SBUtils.__Global.SetLength(ref FDigestValue, 0);
		}
		
		
		/// <summary>
		/// Empty only when both the algorithm and the digest bytes are empty.
		/// </summary>
		public override bool IsEmpty()
		{
			return string.IsNullOrEmpty(FDigestMethod) && ((FDigestValue != null ? ((Array)FDigestValue).Length : 0) == 0);
		}
		
		/// <summary>
		/// Version 1 looks up children in this element's own namespace; other versions use
		/// FindChildElementSig. A missing child leaves its field cleared.
		/// </summary>
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("No XML element available.");
			}
			
			if ((!(Element is SBXMLCore.TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) || Element.NamespaceURI != FNamespaceURI)
			{
				throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");
			}
			
			FXMLElement = Element;
			SBXMLCore.TElXMLDOMElement ChildElement = null;

			if (FVersion == 1)
			{
				ChildElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "DigestMethod", FNamespaceURI);
			}
			else
			{
				ChildElement = SBXMLSec.__Global.FindChildElementSig(Element, "DigestMethod");
			}
			
			if (ChildElement != null)
			{
				FDigestMethod = ChildElement["Algorithm"];
			}
			
			if (FVersion == 1)
			{
				ChildElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "DigestValue", FNamespaceURI);
			}
			else
			{
				ChildElement = SBXMLSec.__Global.FindChildElementSig(Element, "DigestValue");
			}
			
			if (ChildElement != null)
			{
				// Text content is Base64-decoded into raw digest bytes.
				FDigestValue = SBXMLSec.__Global.ConvertFromBase64String(SBXMLSec.__Global.GetTextFromXMLElement(ChildElement));
			}
		}
		
		
		/// <summary>
		/// Both children are always written, even when empty. Their namespace follows the same
		/// version rule as loading, with the XML-DSig namespace for versions other than 1.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
			{
				throw new SBXMLDefs.EElXMLAdESError("No XML document available.");
			}
			
			SBXMLCore.TElXMLDOMElement ChildElement = null;
			
			string SS = null;
			SBXMLCore.TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;
			if (FVersion == 1)
			{
				ChildElement = Document.CreateElementNS(FNamespaceURI, "DigestMethod");
			}
			else
			{
				ChildElement = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestMethod");
			}
			
			ChildElement["Algorithm"] = FDigestMethod;
			if (Formatter != null)
			{
				Formatter.AppendElement(Result, ChildElement);
			}
			else
			{
				Result.AppendChild(ChildElement);
			}
			
			if (FVersion == 1)
			{
				ChildElement = Document.CreateElementNS(FNamespaceURI, "DigestValue");
			}
			else
			{
				ChildElement = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestValue");
			}
			
			SS = SBXMLSec.__Global.ConvertToBase64String(FDigestValue);
			if (Formatter != null)
			{
				// With a Formatter, the text is passed alongside the element instead of being
				// added to it directly.
				Formatter.AppendElementWithText(Result, ChildElement, SS, SBStrUtils.TElXMLTextValue.etvData);
			}
			else
			{
				SBXMLSec.__Global.AddTextToXMLElement(SS, ChildElement);
				Result.AppendChild(ChildElement);
			}
			return Result;
		}
		
		
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLDigestAlgAndValue.MetaClass.instance;
		}
		public string DigestMethod { get { return FDigestMethod; } set { FDigestMethod = value; } }
		public byte[] DigestValue { get { return FDigestValue; } set { FDigestValue = value; } }
		public new class MetaClass : TElXMLAdESElement.MetaClass
		{
			
			
			protected internal MetaClass() : base()
			{
			}
			public static MetaClass Instance { get { return instance; } }
			new internal static readonly MetaClass instance = new MetaClass();
			public override System.Type ActualType{get{return typeof(TElXMLDigestAlgAndValue);}}
			public override object @new(short AVersion, string AName)
			{
				return new TElXMLDigestAlgAndValue(AVersion, AName);
			}
			
			public override object @new(short AVersion)
			{
				return new TElXMLDigestAlgAndValue(AVersion);
			}
		}
	}
}
