/*
 * Holds one timestamp token kept as a CMS SignedData blob. Loading parses the blob with a PKCS#7
 * reader, copies its certificates into an in-memory store, wraps each signer as a TElCMSSignature
 * owned by this object, and passes the encapsulated content to FInfo to be parsed as TSTInfo.
 * Validate takes the message imprint from FInfo, recomputes the digest of FSubject (a signature,
 * another timestamp or a signed message) with the imprint's algorithm, and compares the two. The
 * digest helpers hash either a byte array or a TElCMSContent read in 64 KB chunks.
 */
using System;
using System.Collections;

using System.ComponentModel;

using SBUtils;
using SBHashFunction;
using SBCustomCertStorage;
using SBCryptoProv;
using SBPKCS7;
using SBASN1Tree;
using SBTSPClient;

namespace SBCMS
{
	public partial class TElCMSTimestamp : TSBDisposableBase
	{
		/// <summary>
		/// Raw token bytes. Save hands out a clone, and the data constructor stores a clone, so
		/// callers never share this array.
		/// </summary>
		protected internal byte[] FCMS;
		/// <summary>
		/// Encapsulated SignedData content. Validate on another timestamp whose subject is this
		/// object hashes these bytes.
		/// </summary>
		protected internal byte[] FTSTInfo;
		/// <summary>
		/// Object the timestamp covers. Validate handles only three subject types; any other type
		/// leaves the recomputed digest null.
		/// </summary>
		protected internal object FSubject;
		protected internal TElMemoryCertStorage FCertificates;
		protected internal ArrayList FSignatures;
		protected internal TElClientTSPInfo FInfo;
		protected internal TSBCMSTimestampType FTimestampType;
		protected internal bool FUseCachedDigests;
		
		protected internal void BeforeSave()
		{
		}

		/// <summary>
		/// Returns a copy, so changes to the result do not reach FCMS.
		/// </summary>
		protected internal byte[] Save()
		{
			return SBUtils.__Global.CloneBuffer(FCMS);
		}
		
		protected internal void Load(byte[] Value)
		{
			SBUtils.__Global.CheckLicenseKey();
			LoadChecked(Value);
		}

		/// <summary>What Load does once the licence is checked (the PKCS#7 load's check).</summary>
		internal void LoadChecked(byte[] Value)
		{
			TElPKCS7Message pk7;
			int PK;
			
			pk7 = new TElPKCS7Message();
			try
			{
				pk7.NoOuterContentInfo = false;
				pk7.ContentType = TSBPKCS7ContentType.ctSignedData;
				// A nonzero result is an error code, which goes into the exception text.
				PK = pk7.LoadFromBufferChecked(Value);
				if (PK != 0)
					throw new EElCMSError((string.Format("Invalid TSP CMS (error {0})", PK)));
				FCertificates.Clear();
				pk7.SignedData.Certificates.ExportToChecked(FCertificates);
				int lastIndex = pk7.SignedData.SignerCount - 1;
				// Signers are indexed 0 to SignerCount-1. Each wrapper gets this object as its
				// owner.
				for (int i = 0; i <= lastIndex; i++)
				{
					TElCMSSignature sig = new TElCMSSignature(this, pk7.SignedData[i]);
					FSignatures.Add(sig);
				}
				// The signed content is the TSTInfo. ReadTSTInfo throws if FInfo cannot parse it.
				FTSTInfo = pk7.SignedData.Content;
				ReadTSTInfo(FTSTInfo);
			}
			finally
			{	
				// Runs even when parsing throws, so the PKCS#7 reader is freed on every path.
				object obj = pk7;
				SBUtils.__Global.FreeAndNil(ref obj);
				pk7 = obj as TElPKCS7Message;
			}
		}
		
		protected internal int GetSignatureCount()
		{
			return FSignatures.Count;
		}

		protected internal void ClearSignatures()
		{
			FSignatures.Clear();
		}

		protected internal void ReadTSTInfo(byte[] Value)
		{
			int PK = FInfo.ParseCMS(Value, true);
			if (PK != 0)
				throw new EElCMSError((string.Format("Invalid TSP CMS (error {0})", PK)));
		}
		
		protected internal byte[] WriteTSTInfo()
		{
			return null;
		}
		
		protected internal byte[] CalculateDigest(byte[] AlgID, byte[] Data)
		{
			// A null Data is hashed as zero bytes, giving the digest of empty input.
			TElHashFunction hf = new TElHashFunction(AlgID, (TElCustomCryptoProvider)null);	
			try
			{
				hf.Update(Data, 0, (Data != null) ? Data.Length : 0);
				return hf.Finish();
			}
			finally
			{
				object obj = hf;
				SBUtils.__Global.FreeAndNil(ref obj);
				hf = obj as TElHashFunction;
			}
		}
		
		protected internal byte[] CalculateDigest(byte[] AlgID, TElCMSContent Data)
		{
			byte[] buffer = new byte[0];
			// Reads go through one 64 KB buffer. For example, a Size of 150000 is read as 65536,
			// 65536 and 18928 bytes.
			SBUtils.__Global.SetLength(ref buffer, 65536);
			long Offset = 0;
			TElHashFunction hf = new TElHashFunction(AlgID, (TElCustomCryptoProvider)null);
			try
			{
				while (Offset < Data.Size)
				{
					int Rd = Data.Read(ref buffer, 0, (buffer != null) ? buffer.Length : 0, Offset);
					hf.Update(buffer, 0, Rd);
					Offset += Rd;
					// A zero-length read before Size is reached would otherwise loop forever, so
					// it is treated as truncated content.
					if (Rd == 0)
						throw new EElCMSError("Unexpected end of data");
				}
				return hf.Finish();
			}
			finally
			{
				object obj = hf;
				SBUtils.__Global.FreeAndNil(ref obj);
				hf = obj as TElHashFunction;
			}
		}
		
		/// <summary>
		/// Same chunked loop as CalculateDigest, but it only feeds the caller's hash. The caller
		/// creates the hash and calls Finish.
		/// </summary>
		protected internal void AddToDigest(TElHashFunction HashFunc, TElCMSContent Data)
		{
			byte[] buffer = new byte[0];
			SBUtils.__Global.SetLength(ref buffer, 65536);
			long Offset = 0;
			while (Offset < Data.Size)
			{
				int Rd = Data.Read(ref buffer, 0, (buffer != null) ? buffer.Length : 0, Offset);
				HashFunc.Update(buffer, 0, Rd);
				Offset += Rd;
				if (Rd == 0)
					throw new EElCMSError("Unexpected end of data");
			}
		}

		/// <summary>
		/// Backs the Signatures indexer. An out-of-range Index throws from the ArrayList.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElCMSSignature GetSignature(int Index)
		{
			return (FSignatures[Index] as TElCMSSignature);
		}

		protected override void Dispose(bool Disposing)
		{
			// Owned objects are freed only once. base.Dispose sits in finally so it runs even if
			// freeing an owned object throws.
			if (!Disposed)
			    try
			    {
				    if (Disposing)
				    {
					    ClearSignatures();
						object obj = FInfo;
						SBUtils.__Global.FreeAndNil(ref obj);
						FInfo = obj as TElClientTSPInfo;
						obj = FSignatures;
						SBUtils.__Global.FreeAndNil(ref obj);
						FSignatures = obj as ArrayList;
						obj = FCertificates;
						SBUtils.__Global.FreeAndNil(ref obj);
						FCertificates = obj as TElMemoryCertStorage;
				    }
				}
				finally 
				{
					base.Dispose(Disposing);
				}
		}


		public TElCMSTimestamp(object Subject)
		{
			FCMS = SBUtils.__Global.EmptyBuffer;
			FSubject = Subject;
			FCertificates = new TElMemoryCertStorage((Component)null);
			FSignatures = new ArrayList();
			FInfo = new TElClientTSPInfo();
			FTimestampType = TSBCMSTimestampType.cvtGeneric;
			FUseCachedDigests = false;
		}

		
		/// <summary>
		/// Load runs before FCMS and FSubject are set. If it throws, the exception leaves the
		/// constructor.
		/// </summary>
		public TElCMSTimestamp(object Subject, byte[] Data)
		{
			FCertificates = new TElMemoryCertStorage((Component)null);
			FSignatures = new ArrayList();
			FInfo = new TElClientTSPInfo();
			Load(Data);
			FCMS = SBUtils.__Global.CloneBuffer(Data);
			FSubject = Subject;
			FTimestampType = TSBCMSTimestampType.cvtGeneric;
			FUseCachedDigests = false;
		}
		
		public bool Validate()
		{
			byte[] MessageImprint = FInfo.MessageImprint;
			TElASN1ConstrainedTag MessageImprintParsed = new TElASN1ConstrainedTag();
			try
			{
				// The imprint must be one SEQUENCE holding an AlgorithmIdentifier SEQUENCE and an
				// OCTET STRING. Any other shape is rejected.
				if (!MessageImprintParsed.LoadFromBuffer(MessageImprint))
					throw new EElCMSError("Invalid message imprint");
				if ((MessageImprintParsed.Count != 1) || (!MessageImprintParsed.GetField(0).CheckType(0x30, true)))
					throw new EElCMSError("Invalid message imprint");
				TElASN1ConstrainedTag TSTI = (MessageImprintParsed.GetField(0) as TElASN1ConstrainedTag);
				// The class bits in the expected tag are zero, so the expression is just 0x04, an
				// OCTET STRING.
				if ((TSTI.Count != 2) || (!TSTI.GetField(0).CheckType(0x30, true)) || (!TSTI.GetField(1).CheckType((((int)(unchecked((byte)(0)) & 31) << 24) | 0x04), false)))
					throw new EElCMSError("Invalid message imprint");
				byte[] DigestAlgorithm;
				byte[] DigestParameters = DigestAlgorithm = null;

				// Only the digest algorithm OID is used later. Its parameters are read but
				// ignored.
				if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(TSTI.GetField(0), ref DigestAlgorithm, ref DigestParameters, false) != 0)
					throw new EElCMSError("Invalid message imprint");
					
				byte[] MIMDigest = (TSTI.GetField(1) as TElASN1SimpleTag).Content;
				byte[] Value = null;
				// In generic mode the imprint covers the signer's encrypted digest. In other modes
				// the subject computes the imprint, given this timestamp's position among its
				// validation timestamps, or -1 if it is not found.
				if (FSubject is TElCMSSignature)
					if (TimestampType == TSBCMSTimestampType.cvtGeneric)
						Value = CalculateDigest(DigestAlgorithm, (FSubject as TElCMSSignature).FPKCS7Signer.EncryptedDigest);
					else
					{
						int timestampIndex = -1;
						int lastIndex = (FSubject as TElCMSSignature).ValidationTimestampCount - 1;
						for (int i = 0; i <= lastIndex; i++)
						{
							if ((FSubject as TElCMSSignature).get_ValidationTimestamps(i) == this)
							{
								timestampIndex = i;
								break;
							}
						}
						Value = (FSubject as TElCMSSignature).CalculateValidationTimestampImprint(TimestampType,
							SBConstants.__Global.GetAlgorithmByOID(DigestAlgorithm, false), timestampIndex);
					}
				else if (FSubject is TElCMSTimestamp)
					Value = CalculateDigest(DigestAlgorithm, (FSubject as TElCMSTimestamp).FTSTInfo);
				else if (FSubject is TElSignedCMSMessage)
				{
					// With caching on, a stored hash for this algorithm is reused. An empty result
					// falls through to hashing the content, and a non-empty new digest is written
					// back to the cache.
					if (FUseCachedDigests)
						Value = (FSubject as TElSignedCMSMessage).FContentHash.GetHash(SBConstants.__Global.GetAlgorithmByOID(DigestAlgorithm, false));
					else
						SBUtils.__Global.SetLength(ref Value, 0);
					if (Value == null || ((Value != null) ? Value.Length : 0) == 0)
					{
						Value = CalculateDigest(DigestAlgorithm, (FSubject as TElSignedCMSMessage).FContent);
						if (((Value != null) ? Value.Length : 0) > 0)
							(FSubject as TElSignedCMSMessage).FContentHash.SetHash(SBConstants.__Global.GetAlgorithmByOID(DigestAlgorithm, false), Value);
					}
				}
				else
					Value = null;
				// Lengths are compared first, with null counting as length zero, and then the
				// bytes.
				return ((MIMDigest != null) ? MIMDigest.Length : 0) == ((Value != null) ? Value.Length : 0) && SBUtils.__Global.CompareContent(MIMDigest, Value);
			}
			finally
			{
				object obj = MessageImprintParsed;
				SBUtils.__Global.FreeAndNil(ref obj);
				MessageImprintParsed = obj as TElASN1ConstrainedTag;
			}
		}
		
		public TElMemoryCertStorage Certificates { get {
			return FCertificates;
		} }
		
		[System.Runtime.CompilerServices.IndexerName("Signatures")]
		public TElCMSSignature this[int Index] { get {
			return GetSignature(Index);
		} }
		
		public int SignatureCount { get {
			return GetSignatureCount();
		} }

		public TElClientTSPInfo Info { get {
			return FInfo;
		} }
		
		public TSBCMSTimestampType TimestampType { get {
			return FTimestampType;
		} }

		/// <summary>
		/// Affects Validate only when the subject is a TElSignedCMSMessage.
		/// </summary>
		public bool UseCachedDigests
		{
			get {
				return FUseCachedDigests;
			}
			set {
				FUseCachedDigests = value;
			}
		}
	}
}
