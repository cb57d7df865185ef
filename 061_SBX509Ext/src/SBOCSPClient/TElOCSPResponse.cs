/*
 * Parses a DER-encoded OCSP basic response, keeps its bytes, and checks the responder's signature
 * over them. Load clears all state and, when BasicResponseOf yields bytes, parses those instead of
 * the given buffer. It then copies the bytes to FData and walks the ASN.1 tree to fill the
 * responder ID, production time, single responses, signature algorithm, signature and embedded
 * certificates. Save and GetOCSPResponseHash work only from FData. Validate picks a signer
 * certificate from the embedded ones or through OnCertificateNeeded, then verifies FSig over FTBS.
 */
using SBPKCS7Utils;
namespace SBOCSPClient {

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using SBSHA;
using SBRDN;
using SBX509;
using SBASN1;
using SBASN1Tree;
using SBPKCS7;
using SBCustomCertStorage;
using SBOCSPCommon;
using SBPKICommon;
using SBPublicKeyCrypto;
using SBUtils;
using SBConstants;


[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public partial class TElOCSPResponse: TSBDisposableBase
{
	/// <summary>
	/// Set together with FSigAlg from the same OID lookup in Load, and reset to 32767 by Clear.
	/// </summary>
	private int FSignatureAlgorithm;
	private TElMemoryCertStorage FCertificates;
	private TElOCSPResponderID FResponderID;
	private DateTime FProducedAt;
	private System.Collections.ArrayList FResponses;
	/// <summary>
	/// The exact bytes Load parsed, returned unchanged by Save.
	/// </summary>
	private byte[] FData;
	/// <summary>
	/// The tbsResponseData element, serialized again from the parsed tag; this is the input whose
	/// signature Validate checks.
	/// </summary>
	private byte[] FTBS;
	private byte[] FSig;
	private int FSigAlg;
	/// <summary>
	/// Selects the public-key crypto instance in Validate.
	/// </summary>
	private byte[] FSigAlgOID;
	private SBCMSUtils.TSBCMSCertificateNeededEvent FOnCertificateNeeded;
	
	/// <summary>
	/// A cast through as, so a non-response entry would give null; an index out of range throws
	/// from ArrayList.
	/// </summary>
	private TElOCSPSingleResponse GetResponse(int Index)
	{
		return (FResponses[Index] as TElOCSPSingleResponse);
	}

	private int GetResponseCount()
	{
		return FResponses.Count;
	}
	
	/// <summary>
	/// The FDisposed check skips the work on later calls, and base.Dispose runs even if freeing
	/// throws. Clear runs first so the owned collections are emptied before they are freed; the
	/// object temporaries exist because FreeAndNil takes a ref object.
	/// </summary>
	protected override void Dispose(bool Disposing)
	{
		if (!FDisposed) {
			try
			{
				if (Disposing)
				{
					Clear();
					
					System.Object tempObject0 = FCertificates;
					SBUtils.__Global.FreeAndNil(ref tempObject0);
					FCertificates = tempObject0 as TElMemoryCertStorage;
					
					System.Object tempObject1 = FResponderID;
					SBUtils.__Global.FreeAndNil(ref tempObject1);
					FResponderID = tempObject1 as TElOCSPResponderID;
					
					System.Object tempObject2 = FResponses;
					SBUtils.__Global.FreeAndNil(ref tempObject2);
					FResponses = tempObject2 as System.Collections.ArrayList;
				}
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}
	}

	/// <summary>
	/// Clear, Load and Validate use these three owned objects without null checks, so they must
	/// exist from construction on.
	/// </summary>
	public TElOCSPResponse()
	{
		FCertificates = new TElMemoryCertStorage((Component)null);
		FResponderID = new TElOCSPResponderID();
		FResponses = new System.Collections.ArrayList();
	}
	
	public void Clear()
	{
		FResponses.Clear();
		FCertificates.Clear();
		
		FSignatureAlgorithm = 32767;
		
		FResponderID.Clear();
		
		// FProducedAt is reset to the OLE automation zero date, which marks that no time has been
		// read.
		FProducedAt = DateTime.FromOADate(0);
		
		FTBS = SBUtils.__Global.EmptyArray();
		
		FSig = SBUtils.__Global.EmptyArray();
		
		FSigAlg = 32767;
	}
	
	public void Assign(TElOCSPResponse Source)
	{
		// Copies through the raw bytes and parses them again rather than sharing parsed objects,
		// so the two instances end up with separate state.
		byte[] Data = SBUtils.__Global.CloneArray(Source.FData);
		Load(Data, 0, SBUtils.__Global.GetArrayLength(Data));
	}
	
	public void Load(byte[] Buffer, int StartIndex, int Size)
	{
		// Clearing first means a parse error thrown later leaves only the fields read before the
		// failure.
		Clear();
		byte[] Basic = BasicResponseOf(Buffer, StartIndex, Size);
		if (Basic != null)
		{
			// The replacement bytes are parsed from offset 0, so FData then holds the basic
			// response and not the buffer the caller passed.
			Buffer = Basic;
			StartIndex = 0;
			Size = Basic.Length;
		}
		
		SBUtils.__Global.SetLength(ref FData, Size);
		SBUtils.__Global.Move(Buffer,  StartIndex, FData,  0, SBUtils.__Global.GetArrayLength(FData));
		
		TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
		try
		{
			if (!Tag.LoadFromBuffer(Buffer, StartIndex, Size))
				throw new EElOCSPError("Invalid OCSP response");
			// The buffer must hold exactly one constructed SEQUENCE (tag 48).
			if ((Tag.Count != 1) || (!Tag.GetField(0).CheckType((byte) 48, true)))
				throw new EElOCSPError("Invalid OCSP response");
			
			TElASN1ConstrainedTag Body = ((Tag.GetField(0)) as TElASN1ConstrainedTag);
			// The body holds tbsResponseData, the algorithm SEQUENCE and the signature BIT STRING
			// (tag 3), plus an optional fourth element for certificates.
			if ((Body.Count < 3) || (Body.Count > 4))
				throw new EElOCSPError("Invalid OCSP response");
			
			if ((!Body.GetField(0).CheckType((byte) 48, true)) || (
				!Body.GetField(1).CheckType((byte) 48, true)) || 
				!Body.GetField(2).CheckType((byte) 3, false))
				throw new EElOCSPError("Invalid OCSP response");
			
			TElASN1ConstrainedTag tbs = ((Body.GetField(0)) as TElASN1ConstrainedTag);
			int tbs_size = 0;
			// Two passes: the first call with size 0 only reports the needed length, the array is
			// resized to it, and the second call writes the bytes.
			tbs.SaveToBuffer(ref FTBS, ref tbs_size);
			SBUtils.__Global.SetLength(ref FTBS, tbs_size);
			tbs.SaveToBuffer(ref FTBS, ref tbs_size);
			SBUtils.__Global.SetLength(ref FTBS, tbs_size);
			
			int TbsFieldCount = 0;
			
			if (TbsFieldCount >= tbs.Count)
				throw new EElOCSPError("Invalid OCSP response");
			// An optional [0] version element (0xA0) is skipped when present; the field cursor
			// then moves to the responder ID.
			if (tbs.GetField(TbsFieldCount).CheckType((byte) (0x80 | 0x20), true))
				TbsFieldCount++;
			if (TbsFieldCount >= tbs.Count)
				throw new EElOCSPError("Invalid OCSP response");
			
			FResponderID.FName.Clear();
			FResponderID.FSHA1KeyHash = SBUtils.__Global.EmptyBuffer;
			// A [1] (0xA1) responder ID must wrap one Name SEQUENCE, and a [2] (0xA2) one must
			// wrap one OCTET STRING (tag 4) key hash; anything else fails the load.
			if (tbs.GetField(TbsFieldCount).CheckType((byte)(0x80 | 0x20 | 1), true))
			{
				TElASN1ConstrainedTag ResponderID = ((TElASN1ConstrainedTag)tbs.GetField(TbsFieldCount));
				if ((ResponderID.Count == 1) && (ResponderID.GetField(0).CheckType((byte) 48, true)))
					FResponderID.FName.LoadFromTag(((TElASN1ConstrainedTag)ResponderID.GetField(0)), false);
				else
					throw new EElOCSPError("Invalid OCSP response");
				TbsFieldCount++;
			}
			else
				if (tbs.GetField(TbsFieldCount).CheckType((byte)(0x80 | 0x20 | 2), true))
				{
					TElASN1ConstrainedTag ResponderID = ((TElASN1ConstrainedTag)tbs.GetField(TbsFieldCount));
					if ((ResponderID.Count == 1) && (ResponderID.GetField(0).CheckType((byte) 4, false)))
						FResponderID.FSHA1KeyHash = ((TElASN1SimpleTag)(ResponderID.GetField(0))).Content;
					else
						throw new EElOCSPError("Invalid OCSP response");
					TbsFieldCount++;
				}
				else
					throw new EElOCSPError("Invalid OCSP response");
			
			if (TbsFieldCount >= tbs.Count)
				throw new EElOCSPError("Invalid OCSP response");
			// producedAt must be a GeneralizedTime (tag 24).
			if (tbs.GetField(TbsFieldCount).CheckType(((byte)24), false))
				FProducedAt = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)(tbs.GetField(TbsFieldCount))).Content));
			else
				throw new EElOCSPError("Invalid OCSP response");
			
			TbsFieldCount++;
			
			if (TbsFieldCount >= tbs.Count)
				throw new EElOCSPError("Invalid OCSP response");
			if (tbs.GetField(TbsFieldCount).CheckType((byte) 48, true))
			{
				TElASN1ConstrainedTag Responses = ((TElASN1ConstrainedTag)tbs.GetField(TbsFieldCount));
				for (int i = 0; i < Responses.Count; i++)
				{
					// Only SEQUENCE children become single responses; other children are skipped
					// without error.
					if (Responses.GetField(i).CheckType((byte) 48, true))
					{
						TElOCSPSingleResponse Resp = new TElOCSPSingleResponse();
						try
						{
							Resp.LoadFromTag(((TElASN1ConstrainedTag)Responses.GetField(i)));
							FResponses.Add(Resp);
						}
						catch
						{
							System.Object tempObject3 = Resp;
							SBUtils.__Global.FreeAndNil(ref tempObject3);
							Resp = tempObject3 as TElOCSPSingleResponse;
							throw;
						}
					}
				}
			}
			else
				throw new EElOCSPError("Invalid OCSP response");
			
			TbsFieldCount++;
			
			// An optional [1] extensions element is recognized but not read.
			if ((TbsFieldCount < tbs.Count) && (tbs.GetField(TbsFieldCount).CheckType(((byte)(0x80 | 0x20 | 1)), true)))
			{
			}
			
			TElASN1ConstrainedTag SigAlgID = ((TElASN1ConstrainedTag)Body.GetField(1));
			byte[] AlgOID = null;
			byte[] AlgParams = null;
			// A nonzero result means the algorithm identifier could not be processed, and the load
			// stops.
			if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(SigAlgID, ref AlgOID, ref AlgParams, false) != 0)
				throw new EElOCSPError("Unsupported signature algorithm");
			FSignatureAlgorithm = SBConstants.__Global.GetAlgorithmByOID(AlgOID, false);
			FSigAlg = FSignatureAlgorithm;
			FSigAlgOID = AlgOID;
			
			FSig = ((TElASN1SimpleTag)(Body.GetField(2))).Content;
			
			// The certificates live in a [0] element that wraps one SEQUENCE; if that shape does
			// not match, the load still succeeds with no certificates.
			if ((Body.Count > 3) && (Body.GetField(3).CheckType((byte)(0x80 | 0x20), true)))
			{
				TElASN1ConstrainedTag CertsTag = ((TElASN1ConstrainedTag)Body.GetField(3));
				if ((CertsTag.Count == 1) && (CertsTag.GetField(0).CheckType((byte) 48, true)))
				{
					CertsTag = ((TElASN1ConstrainedTag)CertsTag.GetField(0));
					byte[] CertBuf = null;
					for (int i = 0; i < CertsTag.Count; i++)
					{
						// Each certificate is serialized again with the same two-pass sizing;
						// CertBuf is reused and resized for every entry.
						int cert_size = 0;
						CertsTag.GetField(i).SaveToBuffer(ref CertBuf, ref cert_size);
						SBUtils.__Global.SetLength(ref CertBuf, cert_size);
						CertsTag.GetField(i).SaveToBuffer(ref CertBuf, ref cert_size);
						try
						{
							TElX509Certificate Cert = new TElX509Certificate((Component)null);
							try
							{
								Cert.LoadFromBuffer(CertBuf, 0, cert_size);
								// The temporary certificate is freed after Add in every case, and
								// the empty catch makes a certificate that fails to load skip
								// silently.
								FCertificates.Add(Cert, true);
							}
							finally
							{
								System.Object tempObject4 = Cert;
								SBUtils.__Global.FreeAndNil(ref tempObject4);
								Cert = tempObject4 as TElX509Certificate;
							}
						}
						catch {}
					}
				}
			}
		}
		finally
		{
			System.Object tempObject5 = Tag;
			SBUtils.__Global.FreeAndNil(ref tempObject5);
			Tag = tempObject5 as TElASN1ConstrainedTag;
		}
	}

	public bool Save(ref byte[] Buffer, int StartIndex, ref int Size)
	{
		// When Size is too small nothing is written: for a 1200-byte FData and Size 0, Size
		// becomes 1200 and the method returns false. The caller's buffer must have room for
		// StartIndex plus Size.
		if (Size < SBUtils.__Global.GetArrayLength(FData))
		{
			Size = SBUtils.__Global.GetArrayLength(FData);
			return false;
		}
		
		Size = SBUtils.__Global.GetArrayLength(FData);
		SBUtils.__Global.Move(FData,  0, Buffer,  StartIndex, Size);
		
		return true;
	}
	
	public int FindResponse(TElX509Certificate Cert, TElX509Certificate Issuer = null)
	{
		// Returns the index of the first matching single response, or -1; an exception thrown
		// while matching also yields -1.
		int Result = -1;
		
		try
		{
			for (int i = 0; i <= (ResponseCount - 1); i++)
				if (this[i].CertMatches(Cert, Issuer))
				{
					Result = i;
					break;
				}
		}
		catch {}
		
		return Result;
	}
	
	public int FindResponse(TElPKCS7Issuer Signer, TElX509Certificate Issuer = null)
	{
		// Same search as the certificate overload, using SignerMatches.
		int Result = -1;
		
		try
		{
			for (int i = 0; i <= (ResponseCount - 1); i++)
				if (this[i].SignerMatches(Signer, Issuer))
				{
					Result = i;
					break;
				}
		}
		catch {}
		
		return Result;
	}
	
	public TSBCMSSignatureValidity Validate()
	{
		int Size;
		byte[] PKBlob = null;
		TMessageDigest160 ctx;
		byte[] hash;
		
		TElX509Certificate Signer = null;
		// The first match wins. A key hash of exactly 20 bytes selects SHA-1 matching against each
		// certificate's public key blob; otherwise the responder name is compared with the subject
		// RDN, so names are never compared when a 20-byte hash is present.
		for (int i = 0; i <= (FCertificates.Count - 1); i++)
		{
			if (SBUtils.__Global.GetArrayLength(FResponderID.FSHA1KeyHash) == 20)
			{
				Size = 0;
				FCertificates[i].GetPublicKeyBlob(ref PKBlob, ref Size);
				SBUtils.__Global.SetLength(ref PKBlob, Size);
				FCertificates[i].GetPublicKeyBlob(ref PKBlob, ref Size);
				SBUtils.__Global.SetLength(ref PKBlob, Size);
				
				ctx = SBSHA.__Global.HashSHA1(PKBlob, (uint)Size);
				hash = FResponderID.FSHA1KeyHash;
				// Compares only the first hash-length bytes of the SHA-1 context after it is
				// converted to bytes.
				if (SBUtils.__Global.CompareMem(
					SBUtils.__Global.StructureToByteArray(ctx), 
					0, 
					hash, 
					0, 
					SBUtils.__Global.GetArrayLength(hash)))
				{
					Signer = FCertificates[i];
					break;
				}
			}
			else
				if (SBMessages.__Global.CompareRDN(FResponderID.Name, FCertificates[i].SubjectRDN))
			{
				Signer = FCertificates[i];
				break;
			}
		}
		
		// The event is raised only when no embedded certificate matched; the handler may set
		// Signer, and it is still null afterwards if the handler leaves it unset.
		if ((Signer == null) && (FOnCertificateNeeded != null))
		{
			TElCertificateLookup Lookup = new TElCertificateLookup((Component)null);
			try
			{
				Lookup.Criteria = 0;
				Lookup.Options = 2;
				// Each criterion is added only when the responder ID carries it, so an ID with
				// neither one gives a lookup with Criteria 0.
				if (SBUtils.__Global.GetArrayLength(FResponderID.FSHA1KeyHash) > 0)
				{
					Lookup.Criteria = Lookup.Criteria | 2048;
					Lookup.PublicKeyHash = FResponderID.FSHA1KeyHash;
					Lookup.PublicKeyHashAlgorithm = 28929;
				}
				
				if (FResponderID.Name.Count > 0)
				{
					Lookup.Criteria = Lookup.Criteria | 2;
					Lookup.SubjectRDN.Assign(FResponderID.Name);
				}
				
				FOnCertificateNeeded(this, Lookup, ref Signer);
			}
			finally
			{
				System.Object tempObject7 = Lookup;
				SBUtils.__Global.FreeAndNil(ref tempObject7);
				Lookup = tempObject7 as TElCertificateLookup;
			}
		}
		
		// The result stays csvGeneralFailure when no crypto instance exists for FSigAlgOID or the
		// verify result matches none of the four cases.
		TSBCMSSignatureValidity Result = TSBCMSSignatureValidity.csvGeneralFailure;
		if (Signer != null)
		{
			System.Object tempObject8 = new TElPublicKeyCryptoFactory(null);
			try
			{
				TElPublicKeyCrypto PKCrypto = ((TElPublicKeyCryptoFactory)tempObject8).CreateInstance(FSigAlgOID);
				if (PKCrypto != null)
				{
					try
					{
						PKCrypto.KeyMaterial = Signer.KeyMaterial;
						// The whole FTBS is passed as data, hashed with the algorithm derived from
						// FSigAlg.
						PKCrypto.InputIsHash = false;
						PKCrypto.HashAlgorithm = SBConstants.__Global.GetHashAlgorithmBySigAlgorithm(FSigAlg);
						if (PKCrypto is TElRSAPublicKeyCrypto)
							((TElRSAPublicKeyCrypto)PKCrypto).UseAlgorithmPrefix = true;
						switch (PKCrypto.VerifyDetached(FTBS,  0, SBUtils.__Global.GetArrayLength(FTBS), FSig,  0, SBUtils.__Global.GetArrayLength(FSig)))
						{
							case TSBPublicKeyVerificationResult.pkvrSuccess:
								Result = TSBCMSSignatureValidity.csvValid;
								break;
							
							case TSBPublicKeyVerificationResult.pkvrInvalidSignature:
								Result = TSBCMSSignatureValidity.csvInvalid;
								break;
							
							case TSBPublicKeyVerificationResult.pkvrKeyNotFound:
								Result = TSBCMSSignatureValidity.csvSignerNotFound;
								break;
							
							case TSBPublicKeyVerificationResult.pkvrFailure:
								Result = TSBCMSSignatureValidity.csvGeneralFailure;
								break;
						}
					}
					finally
					{
						System.Object tempObject9 = PKCrypto;
						SBUtils.__Global.FreeAndNil(ref tempObject9);
						PKCrypto = tempObject9 as TElPublicKeyCrypto;
					}
				}
			}
			finally
			{
				System.Object tempObject10 = tempObject8;
				SBUtils.__Global.FreeAndNil(ref tempObject10);
				tempObject8 = tempObject10 as TElPublicKeyCryptoFactory;
			}
		}
		else
			Result = TSBCMSSignatureValidity.csvSignerNotFound;
		
		return Result;
	}
	
	
	public int SignatureAlgorithm
	{
		get
		{
			return FSignatureAlgorithm;
		}
	}
	
	/// <summary>
	/// Owned by this response and freed in Dispose; callers should not free it.
	/// </summary>
	public TElMemoryCertStorage Certificates
	{
		get
		{
			return FCertificates;
		}
	}
	
	public TElOCSPResponderID ResponderID
	{
		get
		{
			return FResponderID;
		}
	}
	
	public DateTime ProducedAt
	{
		get
		{
			return FProducedAt;
		}
	}
	
	public TElOCSPSingleResponse this[int Index]
	{
		get
		{
			return GetResponse(Index);
		}
	}

	/// <summary>The digest of the saved response (the revocation hashes of CMS archive timestamps).</summary>
	public byte[] GetOCSPResponseHash(int Algorithm)
	{
		byte[] Data = null;
		int Size = 0;
		// The first call, with Size 0, returns false and only sets Size; the array is then
		// allocated and filled, so the digest always covers exactly the bytes Save returns.
		Save(ref Data, 0, ref Size);
		Data = new byte[Size];
		Save(ref Data, 0, ref Size);
		SBHashFunction.TElHashFunction Func = new SBHashFunction.TElHashFunction(Algorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
		Func.Update(Data, 0, Size);
		return Func.Finish();
	}

	/// <summary>
	/// Equivalent to the indexer.
	/// </summary>
	public TElOCSPSingleResponse get_Responses(int Index)
	{
		return GetResponse(Index);
	}
	
	public int ResponseCount
	{
		get
		{
			return GetResponseCount();
		}
	}
	
	/// <summary>
	/// Used only by Validate, as the fallback for finding the signer certificate.
	/// </summary>
	public SBCMSUtils.TSBCMSCertificateNeededEvent OnCertificateNeeded
	{
		get
		{
			return FOnCertificateNeeded;
		}
		set
		{
			FOnCertificateNeeded = value;
		}
	}
}
}
