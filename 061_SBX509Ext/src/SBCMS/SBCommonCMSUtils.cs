/*
 * Parses and queries the hash index that an archive timestamp carries, and keeps a per-algorithm
 * store of content hashes. Load decodes the DER buffer into three lists of raw hash values
 * (certificate, revocation-info and unsigned-attribute hashes) and records which hash algorithm
 * produced them. CertPresent, CRLPresent and OCSPResponsePresent then re-encode an object, hash it
 * with that same algorithm and search the matching list for the digest. TElCMSContentHash keeps
 * two parallel arrays that pair each algorithm with its hash value.
 */
using System;
using System.Collections;
using SBConstants;
using SBCustomCertStorage;
using SBPKCS7;
using SBPKCS7Utils;
using SBUtils;
using SBX509;
using static SBUtils.__Global;

namespace SBCMS
{
	public class TElATSHashIndexProcessor : TSBDisposableBase
	{
		/// <summary>
		/// Algorithm used by the presence checks to hash candidate objects; the constructor sets a
		/// default and Load replaces it, either from the encoded identifier or with a fixed value
		/// when none is encoded.
		/// </summary>
		protected internal int FHashAlgorithm;
		
		/// <summary>
		/// Each of the three lists holds TElCMSHash objects that this processor owns and frees in
		/// Clear.
		/// </summary>
		protected internal ArrayList FCertHashes;
		
		protected internal ArrayList FRevInfoHashes;
		
		protected internal ArrayList FAttrHashes;
		
		protected internal byte[] GetCertHash(int Index)
		{
			return (FCertHashes[Index] as TElCMSHash).FHashValue;
		}
		
		protected internal int GetCertHashesCount()
		{
			return FCertHashes.Count;
		}
		
		protected internal byte[] GetRevInfoHash(int Index)
		{
			return (FRevInfoHashes[Index] as TElCMSHash).FHashValue;
		}
		
		protected internal int GetRevInfoHashesCount()
		{
			return FRevInfoHashes.Count;
		}
		
		protected internal byte[] GetAttributeHash(int Index)
		{
			return (FAttrHashes[Index] as TElCMSHash).FHashValue;
		}
		
		protected internal int GetAttributeHashesCount()
		{
			return FAttrHashes.Count;
		}
		
		public TElATSHashIndexProcessor()
		{
			// A usable algorithm is only known after Load, so a processor that was never loaded
			// hashes with this default.
			FHashAlgorithm = 32767;
			FCertHashes = new ArrayList();
			FRevInfoHashes = new ArrayList();
			FAttrHashes = new ArrayList();
		}
		
		public override void Destroy()
		{
			// The hash objects must be freed before their lists are released, or the objects would
			// be lost with no way to free them.
			Clear();
			// The list goes through an object local because FreeAndNil takes an object by ref and
			// a ref argument needs that exact type.
			object list = FCertHashes;
			FreeAndNil(ref list);
			FCertHashes = (ArrayList)list;
			list = FRevInfoHashes;
			FreeAndNil(ref list);
			FRevInfoHashes = (ArrayList)list;
			list = FAttrHashes;
			FreeAndNil(ref list);
			FAttrHashes = (ArrayList)list;
			base.Destroy();
		}
		
		public void Clear()
		{
			int cnt1 = FCertHashes.Count;
			for (int i = 0; i < cnt1; i++)
			{
				(FCertHashes[i] as TElCMSHash).Free();
			}
			FCertHashes.Clear();
			int cnt2 = FRevInfoHashes.Count;
			for (int i = 0; i < cnt2; i++)
			{
				(FRevInfoHashes[i] as TElCMSHash).Free();
			}
			FRevInfoHashes.Clear();
			int cnt3 = FAttrHashes.Count;
			for (int i = 0; i < cnt3; i++)
			{
				(FAttrHashes[i] as TElCMSHash).Free();
			}
			FAttrHashes.Clear();
		}
		
		/// <summary>
		/// Load adds hashes to whatever the three lists already hold; it does not empty them first.
		/// </summary>
		public void Load(byte[] Buffer, int StartIndex, int Count)
		{
			SBASN1Tree.TElASN1ConstrainedTag aTag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (aTag.LoadFromBuffer(Buffer, StartIndex, Count))
				{
					// The buffer must decode to exactly one top-level SEQUENCE; anything else
					// raises the same error as a buffer that fails to parse.
					if (aTag.Count == 1 && aTag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					{
						int res;
						SBASN1Tree.TElASN1ConstrainedTag atsIndex = aTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
						// Four SEQUENCE fields mean the first is an algorithm identifier, so res =
						// 1 shifts the hash lists to fields 1, 2 and 3. Three fields mean no
						// identifier, res = 0 and the lists sit at fields 0, 1 and 2.
						if ((atsIndex.Count == 4) && atsIndex.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) && atsIndex.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) && atsIndex.GetField(2).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) && atsIndex.GetField(3).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
						{
							res = 1;
							byte[] oid = null;
							byte[] parameters = null;
							if (SBPKCS7Utils.__Global.ProcessAlgorithmIdentifier(atsIndex.GetField(0), ref oid, ref parameters, false) != 0)
							{
								throw new EElCMSError(9241, "Invalid ATSHashIndex attribute");
							}
							// The algorithm comes from the decoded OID; the parameters are read
							// but never used.
							FHashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID(oid);
						}
						else
						{
							if ((atsIndex.Count == 3) && atsIndex.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) && atsIndex.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true) && atsIndex.GetField(2).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
							{
								res = 0;
								FHashAlgorithm = 28932;
							}
							else
							{
								throw new EElCMSError(9241, "Invalid ATSHashIndex attribute");
							}
						}

						// let's load the hashes now
						LoadSequence(atsIndex.GetField(res + 0) as SBASN1Tree.TElASN1ConstrainedTag, FCertHashes); // cert. hashes
						LoadSequence(atsIndex.GetField(res + 1) as SBASN1Tree.TElASN1ConstrainedTag, FRevInfoHashes); // rev. info hashes
						LoadSequence(atsIndex.GetField(res + 2) as SBASN1Tree.TElASN1ConstrainedTag, FAttrHashes); // unsig. att. hashes

					}
					else
					{
						throw new EElCMSError(9241, "Invalid ATSHashIndex attribute");
					}
				}
				else
				{
					throw new EElCMSError(9241, "Invalid ATSHashIndex attribute");
				}
			}
			finally
			{
				// The parse tree is freed even when a check above throws, because the error
				// propagates through this finally block.
				object tagObj = aTag;
				FreeAndNil(ref tagObj);
				aTag = (SBASN1Tree.TElASN1ConstrainedTag)tagObj;
			}
		}
		
		public bool CertPresent(TElX509Certificate Cert)
		{
			// SaveToBuffer is called twice: the first call, with an empty buffer, leaves the
			// required length in bufLen, SetLength sizes the buffer to it, and the second call
			// fills it.
			byte[] buffer = null;
			int bufLen = 0;
			Cert.SaveToBuffer(ref buffer, ref bufLen);
			SetLength(ref buffer, bufLen);
			Cert.SaveToBuffer(ref buffer, ref bufLen);
			// The digest must come from the same algorithm that produced the stored hashes, or no
			// comparison could match.
			SBHashFunction.TElHashFunction hashFunc = new SBHashFunction.TElHashFunction(FHashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
			byte[] hashValue;
			try
			{
				hashFunc.Update(buffer, 0, bufLen);
				hashValue = hashFunc.Finish();
			}
			finally
			{
				object funcObj = hashFunc;
				FreeAndNil(ref funcObj);
				hashFunc = (SBHashFunction.TElHashFunction)funcObj;
			}
			ReleaseArray(ref buffer);
			bool result = false;
			// Compares the digest against each stored certificate hash and stops at the first
			// match; an empty list gives false.
			for (int i = 0; i < CertHashesCount; i++)
			{
				if (CompareMem(this[i], hashValue))
				{
					result = true;
					break;
				}
			}
			ReleaseArray(ref hashValue);
			return result;
		}
		
		/// <summary>
		/// Works like CertPresent, but hashes the CRL encoding and searches the revocation-info
		/// list.
		/// </summary>
		public bool CRLPresent(SBCRL.TElAbstractCRL Crl)
		{
			byte[] buffer = null;
			int bufLen = 0;
			Crl.SaveToBuffer(ref buffer, ref bufLen);
			SetLength(ref buffer, bufLen);
			Crl.SaveToBuffer(ref buffer, ref bufLen);
			SBHashFunction.TElHashFunction hashFunc = new SBHashFunction.TElHashFunction(FHashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
			byte[] hashValue;
			try
			{
				hashFunc.Update(buffer, 0, bufLen);
				hashValue = hashFunc.Finish();
			}
			finally
			{
				object funcObj = hashFunc;
				FreeAndNil(ref funcObj);
				hashFunc = (SBHashFunction.TElHashFunction)funcObj;
			}
			ReleaseArray(ref buffer);
			bool result = false;
			for (int i = 0; i < RevInfoHashesCount; i++)
			{
				if (CompareMem(get_RevInfoHashes(i), hashValue))
				{
					result = true;
					break;
				}
			}
			ReleaseArray(ref hashValue);
			return result;
		}
		
		/// <summary>
		/// The response is not hashed on its own. It is wrapped in a context tag together with the
		/// OCSP response OID, and that whole encoding is hashed. OCSP responses and CRLs share the
		/// revocation-info list.
		/// </summary>
		public bool OCSPResponsePresent(SBOCSPClient.TElOCSPResponse OcspResponse)
		{
			byte[] buffer = null;
			byte[] hashValue;
			int i = 0;
			SBASN1Tree.TElASN1ConstrainedTag aTag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				aTag.TagId = 0xA1;
				SBASN1Tree.TElASN1SimpleTag oidTag = aTag.GetField(aTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				oidTag.TagId = SBASN1.__Global.SB_ASN1_OBJECT;
				oidTag.Content = SBOCSPCommon.__Global.SB_OID_OCSP_RESPONSE;
				SBASN1Tree.TElASN1SimpleTag dataTag = aTag.GetField(aTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
				// With WriteHeader off, the saved response bytes go into the wrapper as they are,
				// with no extra tag and length around them.
				dataTag.WriteHeader = false;
				i = 0;
				OcspResponse.Save(ref buffer, 0, ref i);
				SetLength(ref buffer, i);
				OcspResponse.Save(ref buffer, 0, ref i);
				SetLength(ref buffer, i);
				dataTag.Content = buffer;
				ReleaseArray(ref buffer);
				// i held the response length; it is reset so that the two-pass save of the wrapper
				// starts from an empty size query.
				i = 0;
				aTag.SaveToBuffer(ref buffer, ref i);
				SetLength(ref buffer, i);
				aTag.SaveToBuffer(ref buffer, ref i);
				SetLength(ref buffer, i);
			}
			finally
			{
				object tagObj = aTag;
				FreeAndNil(ref tagObj);
				aTag = (SBASN1Tree.TElASN1ConstrainedTag)tagObj;
			}
			SBHashFunction.TElHashFunction hashFunc = new SBHashFunction.TElHashFunction(FHashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				hashFunc.Update(buffer, 0, i);
				hashValue = hashFunc.Finish();
			}
			finally
			{
				object funcObj = hashFunc;
				FreeAndNil(ref funcObj);
				hashFunc = (SBHashFunction.TElHashFunction)funcObj;
			}
			ReleaseArray(ref buffer);
			bool result = false;
			for (int i1 = 0; i1 < RevInfoHashesCount; i1++)
			{
				if (CompareMem(get_RevInfoHashes(i1), hashValue))
				{
					result = true;
					break;
				}
			}
			ReleaseArray(ref hashValue);
			return result;
		}
		
		/// <summary>
		/// Elements that are not OCTET STRINGs are skipped without an error, so the list count can
		/// be smaller than the sequence count.
		/// </summary>
		private void LoadSequence(SBASN1Tree.TElASN1ConstrainedTag Seq, ArrayList List)
		{
			int cnt = Seq.Count;
			for (int i = 0; i < cnt; i++)
			{
				if (Seq.GetField(i).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false))
				{
					TElCMSHash h = new TElCMSHash();
					h.FHashValue = CloneArray((Seq.GetField(i) as SBASN1Tree.TElASN1SimpleTag).Content);
					List.Add(h);
				}
			}
		}
		
		
		/// <summary>
		/// IndexerName gives the indexer the name CertHashes in compiled form. The other two lists
		/// are exposed through get_ methods instead.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CertHashes")]
		public byte[] this[int Index]
		{
			get
			{
				return GetCertHash(Index);
			}
		}
		
		public int CertHashesCount
		{
			get
			{
				return GetCertHashesCount();
			}
		}
		
		public byte[] get_RevInfoHashes(int Index)
		{
			return GetRevInfoHash(Index);
		}
		
		public int RevInfoHashesCount
		{
			get
			{
				return GetRevInfoHashesCount();
			}
		}
		
		
		public byte[] get_AttributeHashes(int Index)
		{
			return GetAttributeHash(Index);
		}
		
		public int AttributeHashesCount
		{
			get
			{
				return GetAttributeHashesCount();
			}
		}
		
		public int HashAlgorithm
		{
			get
			{
				return FHashAlgorithm;
			}
		}
	}

	/// <summary>
	/// FHashAlgorithms[i] pairs with FHashValues[i], so both arrays must always grow and shrink
	/// together.
	/// </summary>
	public class TElCMSContentHash : TSBDisposableBase
	{
		private int[] FHashAlgorithms;

		private byte[][] FHashValues;

		public TElCMSContentHash()
		{
			Clear();
		}

		public override void Destroy()
		{
			FHashAlgorithms = null;
			int cnt = FHashValues == null ? 0 : FHashValues.Length;
			for (int i = 0; i < cnt; i++)
			{
				FHashValues[i] = null;
			}
			FHashValues = null;
			base.Destroy();
		}

		public void Clear()
		{
			SetLength(ref FHashAlgorithms, 0);
			SetLength(ref FHashValues, 0);
		}

		/// <summary>
		/// Looks up the value for Alg with a linear search and returns the first match. It returns
		/// the stored array itself, or an empty array if Alg was never set.
		/// </summary>
		public byte[] GetHash(int Alg)
		{
			byte[] result = EmptyArray();
			int cnt = FHashAlgorithms == null ? 0 : FHashAlgorithms.Length;
			for (int i = 0; i < cnt; i++)
			{
				if (FHashAlgorithms[i] == Alg)
				{
					result = FHashValues[i];
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// An Alg that is already present has its value replaced in place. A new Alg grows both
		/// arrays by one, for example from lengths 1 to 2, and is written at index 1.
		/// </summary>
		public void SetHash(int Alg, byte[] Value)
		{
			int cnt = FHashAlgorithms == null ? 0 : FHashAlgorithms.Length;
			for (int i = 0; i < cnt; i++)
			{
				if (FHashAlgorithms[i] == Alg)
				{
					FHashValues[i] = CloneArray(Value);
					return ;
				}
			}
			int res = FHashAlgorithms == null ? 0 : FHashAlgorithms.Length;
			SetLength(ref FHashAlgorithms, res + 1);
			SetLength(ref FHashValues, res + 1);
			FHashAlgorithms[res] = Alg;
			FHashValues[res] = CloneArray(Value);
		}
	}
}
