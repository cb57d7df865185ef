/*
 * Implements a PDF security handler that both encrypts documents for certificate holders and
 * creates and checks public-key signatures. Its static constructor registers its metaclass with
 * the PDF layer. For encryption, InitializeEncryptionChecked wraps a random seed plus each group's
 * permissions in a PKCS#7 envelope per recipient group, and ProduceStreamKey hashes that seed with
 * the concatenated envelopes to get the document key. On reading, the Load methods rebuild the
 * groups and DecryptSessionKey finds a seed before the key is derived. For signing,
 * BeginHashCalculation, HashBlock and EndHashCalculation digest or buffer the signed bytes, then
 * SignHash or the async pair produce a PKCS#1 or PKCS#7 blob, which ValidateHash checks after
 * LoadCustomSignatureProps has read it. Flags such as FKeyDecrypted, FKeyCalculated and FCalcHash
 * carry state between these calls, so their order matters.
 */
using System;
using SBUtils;
using SBASN1Tree;
using SBPDF;
using SBConstants;
using SBX509;
using SBPublicKeyCrypto;
using SBMessages;
using SBPKCS7;
using SBMD;
using SBHashFunction;
using SBDC;
using SBSHA;
using SBDCSec;
using SBDCDef;
using SBPDFCore;
using SBPKCS7Utils;
using SBStrUtils;
using SBRandom;
using SBRDN;
using SBRSA;
using SBECC;
using SBTSPClient;
using SBTimestampMessages;
using SBCustomCertStorage;
using SBCustomCrypto;
using SBCRL;
using SBCryptoProv;
using static SBUtils.__Global;
using static SBStrUtils.__Global;
using static SBConstants.__Global;
using static SBPDFCore.__Global;
using static SBPDFUtils.__Global;
using static SBASN1Tree.__Global;
using static SBRSA.__Global;
using static SBRandom.__Global;
using static SBRDN.__Global;


namespace SBPDFSecurity
{

	public class TElPDFPublicKeySecurityHandler : TElPDFSecurityHandler
	{
		
		/// <summary>
		/// SubFilter name as read from the encryption or signature dictionary; ValidateHash chooses
		/// its check by comparing against this string.
		/// </summary>
		protected internal string FSubfilter;
		/// <summary>
		/// The encryption dictionary's V entry; LoadCustomCipherInfo reads EncryptMetadata only
		/// when it is 4 or 5.
		/// </summary>
		protected internal int FAlgorithm;
		/// <summary>
		/// Key length in bits; ProduceStreamKey makes FLength &gt;&gt; 3 key bytes, so 128 gives 16
		/// bytes and 256 gives 32.
		/// </summary>
		protected internal int FLength;
		/// <summary>
		/// Numeric form of the encryption subfilter: 3, 4 or 5 for adbe.pkcs7.s3, s4 and s5, and 0
		/// until one is loaded or chosen.
		/// </summary>
		protected internal int FSubfilterInt;
		/// <summary>
		/// Owned TElPDFPublicKeyRecipientGroup objects; ClearRecipientGroups and
		/// RemoveRecipientGroup free them.
		/// </summary>
		protected internal ArrayList FRecipientGroups;
		/// <summary>
		/// Concatenation of every recipient string's bytes in array order; it is hashed into the
		/// stream key, so the order must match the Recipients array written to the file.
		/// </summary>
		protected internal byte[] FRecipientBlob;
		/// <summary>
		/// Caller-supplied certificates used for signing and for opening the recipient envelopes;
		/// it is not freed here and may be null.
		/// </summary>
		protected internal TElCustomCertStorage FCertStorage;
		/// <summary>
		/// Running digest between BeginHashCalculation and EndHashCalculation; it is freed and
		/// created anew for each pass.
		/// </summary>
		protected internal TElHashFunction FHashFunction;
		/// <summary>
		/// Raw Contents of the loaded signature; readers take only its first ASN.1 element, so
		/// bytes after that element are ignored.
		/// </summary>
		protected internal byte[] FSignature;
		/// <summary>
		/// Owned store of certificates taken from the loaded signature (the Cert entry and the
		/// PKCS#7 certificate set), used when verifying.
		/// </summary>
		protected internal TElMemoryCertStorage FCertificates;
		/// <summary>
		/// Set once a recipient group yields a decryption seed; Reset clears it.
		/// </summary>
		protected internal bool FKeyDecrypted;
		/// <summary>
		/// Set once FStreamKey holds the derived key, so ProduceStreamKey derives it only once per
		/// handler state.
		/// </summary>
		protected internal bool FKeyCalculated;
		protected internal byte[] FStreamKey;
		protected internal TSBPDFPublicKeySignatureType FSignatureType;
		/// <summary>
		/// True while building a new encrypted file, so ProduceStreamKey takes FSeed instead of a
		/// seed recovered from an envelope.
		/// </summary>
		protected internal bool FGenerating;
		/// <summary>
		/// Twenty random bytes made by InitializeEncryptionChecked; they form the start of every
		/// recipient envelope.
		/// </summary>
		protected internal byte[] FSeed;
		protected internal TElPDFFile FPDFFile;
		/// <summary>
		/// When true the hash methods digest the data; when false they only collect the raw bytes
		/// in FHashInput, which SignHashPKCS7 then signs.
		/// </summary>
		protected internal bool FCalcHash;
		protected internal byte[] FHashInput;
		/// <summary>
		/// Digest algorithm code; the comments beside its assignments name each value, and 28929
		/// (SHA-1) is the default.
		/// </summary>
		protected internal int FHashAlgorithm;
		protected internal TElPDFPublicKeyRevocationInfo FRevocationInfo;
		/// <summary>
		/// Owned signer identifiers copied from the last PKCS#7 verification; GetSignerCertificate
		/// searches FCertificates with them.
		/// </summary>
		protected internal ArrayList FCertIDs;
		protected internal bool FDetached;
		/// <summary>
		/// 0 after a successful check; otherwise the verifier's result, or 8205 when the signature
		/// verifies but its digest does not match.
		/// </summary>
		protected internal int FLastValidationResult;
		/// <summary>
		/// State of a pending asynchronous signing, set by SignHashPKCS1 or SignHashPKCS7 and
		/// handed back by InitiateAsyncSign.
		/// </summary>
		protected internal TElDCAsyncState FAsyncState;
		protected internal TElCustomTSPClient FTSPClient;
		/// <summary>
		/// Owned TElClientTSPInfo objects parsed from timestamps found while verifying.
		/// </summary>
		protected internal ArrayList FTimestamps;
		/// <summary>
		/// When set, SignHashPKCS7 ORs 2 into the signer's SigningOptions.
		/// </summary>
		protected internal bool FIgnoreTimestampFailure;

		/// <summary>
		/// Runs once before the type is first used, adding the metaclass to the global handler
		/// registry so the PDF layer can create this handler through it.
		/// </summary>
		static TElPDFPublicKeySecurityHandler()
		{
			SBPDF.__Global.RegisterSecurityHandler(TElPDFPublicKeySecurityHandler.MetaClass.Instance);
		}
		
		protected internal void DecryptSessionKey()
		{
			// Once a seed has been found, later calls return at once without checking anything
			// again.
			if (FKeyDecrypted)
			{
				return;
			}
			SBUtils.__Global.CheckLicenseKey();
			DecryptSessionKeyChecked();
		}

		/// <summary>What DecryptSessionKey does once the licence is checked (the recipient envelope's decryption check).</summary>
		internal void DecryptSessionKeyChecked()
		{
			// A group that already holds a decryption seed counts as opened, so the certificate
			// search below is skipped.
			TElPDFPublicKeyRecipientGroup group = null;
			for (int i = 0;i <= RecipientGroupCount - 1; i++)
			{
				if (this[i].DecryptionSeed != null && ((byte[]) this[i].DecryptionSeed).Length > 0)
				{
					group = this[i];
					break;
				}
			}
			
			if (group == null)
			{
				// Otherwise groups are tried in index order, and the first one whose recipient
				// certificate is in FCertStorage and whose envelope opens with it supplies the
				// seed.
				for (int i = 0;i <= RecipientGroupCount - 1; i++)
				{
					if (this[i].RecipientCertificatePresent(FCertStorage) && this[i].DecryptSessionKey(FCertStorage))
					{
						group = this[i];
						break;
					}
				}
			}
			
			// No group opened, either because FCertStorage holds no matching certificate or
			// because every attempt failed.
			if (group == null)
			{
				throw new EElPDFPublicKeySecurityHandlerError(721210, "No decryption key found");
			}
			
			// Only the flag is kept; ProduceStreamKey looks the seed up again in the first group
			// that has one.
			FKeyDecrypted = true;
		}
		
		protected internal void ProduceStreamKey()
		{
			
			// While generating, the seed is FSeed, so no envelope needs to be opened.
			if (!FKeyDecrypted && !FGenerating)
			{
				DecryptSessionKey();
			}
			byte[] decSeed = EmptyArray();
			if (!FKeyCalculated)
			{
				// The key is rebuilt from scratch; any earlier contents of FStreamKey are dropped.
				SetLength(ref FStreamKey, 0);
				if (!FGenerating)
				{
					for (int i = 0;i <= RecipientGroupCount - 1; i++)
					{
						if (this[i].DecryptionSeed != null && ((byte[]) this[i].DecryptionSeed).Length > 0)
						{
							decSeed = this[i].DecryptionSeed;
							break;
						}
					}
					
				}
				else
				{
					decSeed = FSeed;
				}
				// Sizes and zeroes the key buffer; the default Length of 40 from
				// LoadCustomEncryptionProps gives 5 bytes.
				SetLength(ref FStreamKey, FLength >> 3);
				FillChar(FStreamKey, ((byte[]) FStreamKey).Length, 0, 0);
				
				TElHashFunction hash;
				// 28932 is the SHA-256 code and 28929 the SHA-1 code, as named by the comments on
				// FHashAlgorithm assignments; 256-bit keys use SHA-256 and every other length uses
				// SHA-1.
				if (FLength == 256)
				{
					hash = new TElHashFunction(28932, (TElCustomCryptoProvider) null);
				}
				else
				{
					hash = new TElHashFunction(28929, (TElCustomCryptoProvider) null);
				}
				byte[] output;
				try
				{
					// Digest input is the seed, then every recipient blob in order, then four 0xFF
					// bytes when metadata is left unencrypted; changing this order changes the key
					// and makes existing files unreadable.
					hash.Update(decSeed);
					hash.Update(FRecipientBlob);
					if (!FEncryptMetadata)
					{
						hash.Update(UIntToByteArray(0xFFFFFFFFU, true), 0, 4);
					}
					output = hash.Finish();
				}
				finally
				{
					object tempobj = hash;
					FreeAndNil(ref tempobj);
					hash = (TElHashFunction) tempobj;
				}
				// Copies at most the key length: FLength 128 takes the first 16 of SHA-1's 20
				// bytes, and 256 takes all 32 bytes of SHA-256.
				SBMove(output, 0, FStreamKey, 0, (int) Min(((byte[]) FStreamKey).Length, ((byte[]) output).Length));
				ReleaseArray(ref output);
				FKeyCalculated = true;
			}
		}
		
		/// <summary>
		/// Returns the content of the buffer's first ASN.1 element when it is an OCTET STRING (tag
		/// 4), or an empty array otherwise; the region is copied first so the parser sees exactly
		/// Size bytes.
		/// </summary>
		protected internal byte[] ExtractPKCS1PlainSignature(byte[] Buffer, int StartIndex, int Size)
		{
			
			byte[] result = null;
			TElASN1ConstrainedTag tag = null;
			TElASN1SimpleTag simpleTag = null;
			byte[] output = null;
			
			SetLength(ref result, 0);
			
			tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				if (StartIndex == 0 && Size == ((byte[]) Buffer).Length)
				{
					output = CloneArray(Buffer);
				}
				else
				{
					SetLength(ref output, Size);
					SBMove(Buffer, StartIndex, output, 0, Size);
				}
				
				// Proceeds when the load reports a positive size and at least one field, or
				// whenever more than one field was parsed.
				if (tag.LoadFromBufferSingle(output) > 0 && tag.Count >= 1 || tag.Count > 1)
				{
					if (!tag.GetField(0).IsConstrained && tag.GetField(0).TagId == 4)
					{
						simpleTag = (TElASN1SimpleTag) tag.GetField(0);
						SetLength(ref result, ((byte[]) simpleTag.Content).Length);
						result = simpleTag.Content;
					}
					else
					{
						
						return result;
					}
				}
			}
			finally
			{
				object tempobj = tag;
				FreeAndNil(ref tempobj);
				tag = (TElASN1ConstrainedTag) tempobj;
			}
			return result;
		}
		
		/// <summary>
		/// Finds the digest named inside an adbe.x509.rsa_sha1 signature by opening it with the
		/// first certificate's RSA public key and reading the DigestInfo OID; returns 32767
		/// (unknown) when the signature, certificate or layout does not fit.
		/// </summary>
		protected internal int ExtractPKCS1HashAlgorithm()
		{
			int result = 32767; //SB_ALGORITHM_UNKNOWN
			TElRSAKeyMaterial material = null;
			byte[] plainSignature = null;
			byte[] output = null;
			
			SetLength(ref output, 0);
			
			plainSignature = ExtractPKCS1PlainSignature(FSignature, 0, ((byte[]) FSignature).Length);
			try
			{
				if (((byte[]) plainSignature).Length == 0)
				{
					// Retries with the last byte dropped, so a signature with one stray trailing
					// byte still parses.
					plainSignature = ExtractPKCS1PlainSignature(FSignature, 0, ((byte[]) FSignature).Length - 1);
				}
				
				if (((byte[]) plainSignature).Length == 0)
				{
					
					return result;
				}
				
				// With no certificate the result stays unknown; BeginHashCalculation then falls
				// back to SHA-1.
				if (((TElCustomCertStorage) FCertificates).Count > 0)
				{
					material = new TElRSAKeyMaterial(FCryptoProviderManager, (TElCustomCryptoProvider) null);
					try
					{
						material.Assign(((TElCustomCertStorage) FCertificates).get_Certificates(0).KeyMaterial);
						output = ExtractSignedData(material.PublicModulus, material.PublicExponent, plainSignature);
						// Checks the DigestInfo layout with short-form lengths: SEQUENCE, total
						// length, inner SEQUENCE, OID tag, and inner length equal to OID length
						// plus 4. For SHA-1 the block is 35 bytes: output[1] is 33, the OID is 5
						// bytes and output[3] is 9.
						if (((byte[]) output).Length > 5 && output[0] == 48 && output[1] == ((byte[]) output).Length - 2 && output[2] == 48 && output[4] == 6 && output[3] == output[5] + 4 && ((byte[]) output).Length >= 6 + output[5])
						{
							// The OID bytes start at offset 6 and run for output[5] bytes.
							result = GetHashAlgorithmByOID(CloneArray(output, 6, (int) output[5]));
						}
					}
					finally
					{
						object tempobj = material;
						FreeAndNil(ref tempobj);
						material = (TElRSAKeyMaterial) tempobj;
					}
				}
			}
			finally
			{
				ReleaseArray(ref plainSignature);
				ReleaseArray(ref output);
			}
			
			return result;
		}
		
		/// <summary>
		/// Verifies an adbe.x509.rsa_sha1 signature against a finished digest using the first
		/// certificate in FCertificates; it returns false when no OCTET STRING can be read and
		/// throws when no certificate is loaded.
		/// </summary>
		protected internal bool ValidateHashPKCS1(byte[] Hash, int StartIndex, int Count)
		{
			bool result = false;
			byte[] plainSignature = null;
			TElRSAKeyMaterial material = null;
			int hashAlg = 0;
			TElRSAPublicKeyCrypto rsa = null;
			
			plainSignature = ExtractPKCS1PlainSignature(FSignature, 0, ((byte[]) FSignature).Length);
			try
			{
				if (((byte[]) plainSignature).Length == 0)
				{
					plainSignature = ExtractPKCS1PlainSignature(FSignature, 0, ((byte[]) FSignature).Length - 1);
				}
				
				if (((byte[]) plainSignature).Length == 0)
				{
					
					return result;
				}
				
				if (((TElCustomCertStorage) FCertificates).Count > 0)
				{
					material = new TElRSAKeyMaterial(FCryptoProviderManager, (TElCustomCryptoProvider) null);
					try
					{
						material.Assign(((TElCustomCertStorage) FCertificates).get_Certificates(0).KeyMaterial);
						// Maps the digest codes onto the RSA class's own hash codes; SignHashPKCS1
						// holds the same table, and the two must stay in step.
						switch (FHashAlgorithm)
						{
							case 28929: 
								hashAlg = 3;
								break;
							case 28930: 
								hashAlg = 2;
								break;
							case 28931: 
								hashAlg = 1;
								break;
							case 28932: 
								hashAlg = 8;
								break;
							case 28933: 
								hashAlg = 9;
								break;
							case 28934: 
								hashAlg = 10;
								break;
							case 28937: 
								hashAlg = 13;
								break;
							default: 
								throw new EElPDFPublicKeySecurityHandlerError(721158, "Hash algorithm not supported");
						}
						rsa = new TElRSAPublicKeyCrypto(hashAlg, FCryptoProviderManager, (TElCustomCryptoProvider) null);
						try
						{
							rsa.KeyMaterial = material;
							// Hash is treated as a finished digest, and the signature must carry
							// the DigestInfo prefix; VerifyDetached returns 0 only for a valid
							// signature.
							rsa.InputIsHash = true;
							rsa.HashAlgorithm = FHashAlgorithm;
							rsa.UseAlgorithmPrefix = true;
							result = (rsa.VerifyDetached(Hash, StartIndex, Count, plainSignature, 0, ((byte[]) plainSignature).Length) == 0);
						}
						finally
						{
							object tempobj = rsa;
							FreeAndNil(ref tempobj);
							rsa = (TElRSAPublicKeyCrypto) tempobj;
						}
					}
					finally
					{
						object tempobj2 = material;
						FreeAndNil(ref tempobj2);
						material = (TElRSAKeyMaterial) tempobj2;
					}
				}
				else
				{
					// Without a certificate no check is possible, so this throws instead of
					// returning false.
					throw new EElPDFPublicKeySecurityHandlerError(721202, "Signer certificate not found");
				}
			}
			finally
			{
				ReleaseArray(ref plainSignature);
			}
			
			return result;
		}
		
		/// <summary>
		/// Checks an adbe.pkcs7.detached signature (Detached true) or an adbe.pkcs7.sha1 one
		/// (false) against Hash. As side effects it collects timestamps, revocation data and signer
		/// identifiers, and it records the result code in FLastValidationResult.
		/// </summary>
		protected internal bool ValidateHashPKCS7Detached(byte[] Hash, int StartIndex, int Count, bool Detached)
		{
			bool result = false;
			TElMessageVerifier verifier = null;
			TElASN1ConstrainedTag tag = null;
			byte[] output = null;
			byte[] iterMD = null;
			byte[] messageDigest = null;
			byte[] inData = null;
			
			int i = 0;
			int size = 0;
			int count = 0;
			int verifyResult = 0;
			bool messageDigestFound = false;
			TElClientTSPInfo tspInfo = null;
			
			// Clearing first keeps revocation data from an earlier signature out of this one;
			// FTimestamps is instead cleared by InitializeVerifying.
			FRevocationInfo.Clear();
			FDetached = Detached;
			
			try
			{
				tag = TElASN1ConstrainedTag.CreateInstance();
				try
				{
					// LoadFromBufferSingle returns the length of the first element, so iterMD
					// holds exactly the CMS blob without any trailing bytes.
					size = tag.LoadFromBufferSingle(FSignature);
					if (size == -1)
					{
						throw new EElPDFPublicKeySecurityHandlerError(721199, "Invalid PKCS#7 data");
					}
					
					SetLength(ref iterMD, size);
					SBMove(FSignature, 0, iterMD, 0, size);
					
				}
				finally
				{
					object tempobj = tag;
					FreeAndNil(ref tempobj);
					tag = (TElASN1ConstrainedTag) tempobj;
				}
				
				verifier = new TElMessageVerifier(null);
				verifier.VerificationOptions = (short) (verifier.VerificationOptions | 32);
				try
				{
					verifier.CryptoProviderManager = FCryptoProviderManager;
					if (Detached)
					{
						// In detached mode the verifier is given the document digest in place of
						// the signed content.
						verifier.InputIsDigest = true;
						inData = CloneArray(Hash, StartIndex, Count);
						verifyResult = verifier.VerifyDetachedChecked(inData, iterMD);
						
						FLastValidationResult = verifyResult;
						if (verifyResult == 0)
						{
							messageDigestFound = false;
							// A valid CMS signature is not enough on its own; a message-digest
							// signed attribute must also equal Hash.
							for (i = 0; i <= verifier.Attributes.Count - 1; i++)
							{
								if (CompareContent(verifier.Attributes.get_Attributes(i), SB_OID_MESSAGE_DIGEST))
								{
									messageDigestFound = true;
									
									if (verifier.Attributes.get_Values(i).Count > 0)
									{
										messageDigest = (byte[]) verifier.Attributes.get_Values(i)[0];
									}
									else
									{
										messageDigest = EmptyArray();
									}
									
									// Attribute values arrive encoded, so a 2-byte OCTET STRING
									// header is stripped when the length fits in one byte. A
									// SHA-256 value is 34 bytes, 04 20 plus 32 digest bytes, and
									// 34 - 2 = 32 = 0x20.
									if (((byte[]) messageDigest).Length >= 2 && messageDigest[0] == 4 && messageDigest[1] == ((byte[]) messageDigest).Length - 2)
									{
										messageDigest = CloneArray(messageDigest, 2, ((byte[]) messageDigest).Length - 2);
										if (((byte[]) messageDigest).Length == Count && CompareMem(messageDigest, 0, Hash, StartIndex, Count))
										{
											
											result = true;
											break;
										}
									}
								}
								  //If
							}
							 //For
							
							//If the message-digest attribute is absent, the signature is bound to the
							
							//document hash only when there are no signed attributes at all
							if (!messageDigestFound)
							{
								result = verifier.Attributes.Count == 0;
							}
							if (!result)
							{
								
								// 8205 marks a signature that verifies cryptographically but is
								// not bound to this document digest.
								FLastValidationResult = 8205;
							}
						}
					}
					else
					{
						// adbe.pkcs7.sha1 carries the digest as the encapsulated content; the
						// first call with count 0 only learns the size of that content.
						verifier.InputIsDigest = false;
						count = 0;
						verifier.VerifyChecked(iterMD, ref output, ref count);
						SetLength(ref output, count);
						verifyResult = verifier.VerifyChecked(iterMD, ref output, ref count);
						
						FLastValidationResult = verifyResult;
						if (verifyResult == 0)
						{
							
							// Succeeds only when the embedded content equals Hash byte for byte
							// and has the same length.
							result = count == Count && CompareMem(Hash, StartIndex, output, 0, count);
						}
					}
					  //If
					
					for (i = 0; i <= verifier.TimestampCount - 1; i++)
					{
						tspInfo = new TElClientTSPInfo();
						tspInfo.ParseCMSChecked(verifier.get_Timestamps(i).CMS);
						FTimestamps.Add(tspInfo);
					}

					DoGetRevocationInfo(verifier);
					DoGetCertIDs(verifier);
				}
				finally
				{
					object tempobj2 = verifier;
					FreeAndNil(ref tempobj2);
					verifier = (TElMessageVerifier) tempobj2;
				}
			}
			finally
			{
				ReleaseArray(ref output);
				ReleaseArray(ref iterMD);
				ReleaseArray(ref messageDigest);
				ReleaseArray(ref inData);
			}
			
			return result;
		}
		
		/// <summary>
		/// Produces an adbe.x509.rsa_sha1 signature: an RSA PKCS#1 signature over the given digest,
		/// wrapped in an OCTET STRING. In async mode it only starts a remote request and returns a
		/// zero placeholder.
		/// </summary>
		protected internal byte[] SignHashPKCS1(byte[] Hash, int StartIndex, int Count, bool AsyncMode, TElDCParameters DCPars, byte[] DCAdditionalData)
		{
			byte[] result = null;
			TElX509Certificate cert = null;
			TElASN1SimpleTag tag = null;
			TElRSAPublicKeyCrypto rsa = null;
			TElRSAKeyMaterial material = null;
			byte[] output = null;
			int sigLen = 0;
			int index = 0;
			int hashAlg = 0;
			int i = 0;
			
			string Str = null;
			
			if (AsyncMode)
			{
				// отправляем асинхронный запрос
				FAsyncState = SBDCDef.__Global.DefaultDCRequestFactory().CreatePKCS1SignRequest("MainOperation", CloneArray(Hash, StartIndex, Count), FHashAlgorithm, false, DCAdditionalData, DCPars, ref Str);
				
				// The 261-byte placeholder matches GetEstimatedSignatureSize's async estimate: 257
				// content bytes plus a 4-byte OCTET STRING header.
				SetLength(ref result, 261);
				FillChar(result, 0, (byte) ((byte[]) result).Length, 0);
				
				return result;
			}
			
			if (FCertStorage == null || FCertStorage.Count == 0)
			{
				throw new EElPDFPublicKeySecurityHandlerError(721201, "No signing certificate found");
			}
			
			// выбираем первый сертификат, имеющий закрытый ключ
			index = -1;
			// The first certificate with a private key is the signer; later ones are ignored here.
			for (i = 0; i <= FCertStorage.Count - 1; i++)
			{
				if (FCertStorage.get_Certificates(i).PrivateKeyExists)
				{
					index = i;
					break;
				}
			}
			
			if (index == -1)
			{
				throw new EElPDFPublicKeySecurityHandlerError(721201, "No signing certificate found");
			}
			
			try
			{
				cert = FCertStorage.get_Certificates(index);
				material = new TElRSAKeyMaterial(FCryptoProviderManager, (TElCustomCryptoProvider) null);
				try
				{
					material.Assign(cert.KeyMaterial);
					switch (FHashAlgorithm)
					{
						case 28929: 
							hashAlg = 3;
							break;
						case 28930: 
							hashAlg = 2;
							break;
						case 28931: 
							hashAlg = 1;
							break;
						case 28932: 
							hashAlg = 8;
							break;
						case 28933: 
							hashAlg = 9;
							break;
						case 28934: 
							hashAlg = 10;
							break;
						case 28937: 
							hashAlg = 13;
							break;
						default: 
							throw new EElPDFPublicKeySecurityHandlerError(721158, "Hash algorithm not supported");
					}
					rsa = new TElRSAPublicKeyCrypto(hashAlg, FCryptoProviderManager, (TElCustomCryptoProvider) null);
					try
					{
						rsa.KeyMaterial = material;
						rsa.InputIsHash = true;
						rsa.HashAlgorithm = FHashAlgorithm;
						rsa.UseAlgorithmPrefix = true;
						rsa.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
						
						sigLen = 0;
						// Size-then-fill pattern: the first call with sigLen 0 only reports the
						// size, and the second writes into a buffer of that size; the same pattern
						// recurs throughout.
						rsa.SignDetached(Hash, StartIndex, Count, ref output, 0, ref sigLen);
						SetLength(ref output, sigLen);
						rsa.SignDetached(Hash, StartIndex, Count, ref output, 0, ref sigLen);
						SetLength(ref output, sigLen);
					}
					finally
					{
						object tempobj = rsa;
						FreeAndNil(ref tempobj);
						rsa = (TElRSAPublicKeyCrypto) tempobj;
					}
				}
				finally
				{
					object tempobj2 = material;
					FreeAndNil(ref tempobj2);
					material = (TElRSAKeyMaterial) tempobj2;
				}
				// Wraps the raw signature as an OCTET STRING, the form ExtractPKCS1PlainSignature
				// reads back.
				tag = TElASN1SimpleTag.CreateInstance();
				try
				{
					tag.TagId = 4;
					tag.Content = output;
					sigLen = 0;
					tag.SaveToBuffer(ref result, ref sigLen);
					SetLength(ref result, sigLen);
					tag.SaveToBuffer(ref result, ref sigLen);
					SetLength(ref result, sigLen);
				}
				finally
				{
					object tempobj3 = tag;
					FreeAndNil(ref tempobj3);
					tag = (TElASN1SimpleTag) tempobj3;
				}
			}
			finally
			{
				ReleaseArray(ref output);
			}
			
			return result;
		}
		
		/// <summary>
		/// Builds a CMS SignedData blob for adbe.pkcs7.detached or adbe.pkcs7.sha1, either
		/// synchronously or by starting an async operation whose state goes to FAsyncState; any
		/// non-zero signer result throws with the signer's error text.
		/// </summary>
		protected internal byte[] SignHashPKCS7(byte[] Hash, int StartIndex, int Count, bool AsyncMode, TSBDCAsyncSignMethod AsyncSignMethod, TElDCParameters DCPars, byte[] DCAdditionalData)
		{
			byte[] result = null;
			TElMessageSigner signer = null;
			byte[] attr = null;
			byte[] input = null;
			int index = -1;
			int outLen = 0;
			int stResult = 0;
			int i = 0;
			
			
			
			// In async mode the key is used elsewhere, so no local private key is required.
			if (!AsyncMode)
			{
				// выбираем первый сертификат, имеющий закрытый ключ
				
				if (FCertStorage == null || FCertStorage.Count == 0)
				{
					throw new EElPDFPublicKeySecurityHandlerError(721201, "No signing certificate found");
				}
				for (i = 0; i <= FCertStorage.Count - 1; i++)
				{
					if (FCertStorage.get_Certificates(i).PrivateKeyExists)
					{
						index = i;
						break;
					}
				}
				
				if (index == -1)
				{
					throw new EElPDFPublicKeySecurityHandlerError(721201, "No signing certificate found");
				}
			}
			// The accepted digest codes; 28940 is accepted here although the PKCS#1 tables do not
			// list it.
			if (FHashAlgorithm != 28931 && FHashAlgorithm != 28930 && FHashAlgorithm != 28929 && FHashAlgorithm != 28932 && FHashAlgorithm != 28933 && FHashAlgorithm != 28934 && FHashAlgorithm != 28937 && FHashAlgorithm != 28940)
			{
				throw new EElPDFPublicKeySecurityHandlerError(721158, "Hash algorithm not supported");
			}
			
			signer = new TElMessageSigner(null);
			try
			{
				signer.CryptoProviderManager = FCryptoProviderManager;
				signer.UseUndefSize = false;
				signer.CertStorage = FCertStorage;
				signer.IncludeCertificates = true;
				signer.HashAlgorithm = FHashAlgorithm;
				signer.SigningOptions = 0;
				// The signer reserves 131072 bytes of extra space, except for the amDedicatedP7
				// async method, which gets none.
				if (AsyncMode && AsyncSignMethod == TSBDCAsyncSignMethod.amDedicatedP7)
				{
					signer.ExtraSpace = 0;
				}
				else
				{
					signer.ExtraSpace = 131072;
				}
				
				if (FIgnoreTimestampFailure)
				{
					signer.SigningOptions = (short) (signer.SigningOptions | 2);
				}
				
				signer.TSPClient = FTSPClient;
				
				outLen = 0;
				// With FCalcHash, Hash is the document digest computed by the hash methods.
				if (FCalcHash)
				{
					if (Detached)
					{
						// Detached: a message-digest attribute holding Hash and a content-type
						// attribute naming data are signed, and Hash is also passed as the input.
						signer.AuthenticatedAttributes.Count = 2;
						signer.AuthenticatedAttributes.set_Attributes(0, (byte[]) SB_OID_MESSAGE_DIGEST);
						SetLength(ref attr, Count);
						SBMove(Hash, StartIndex, attr, 0, Count);
						signer.AuthenticatedAttributes.get_Values(0).Add(FormatAttributeValue(4, attr));
						
						signer.AuthenticatedAttributes.set_Attributes(1, (byte[]) SB_OID_CONTENT_TYPE);
						attr = (byte[]) SB_OID_PKCS7_DATA;
						signer.AuthenticatedAttributes.get_Values(1).Add(FormatAttributeValue(6, attr));
					}
					else
					{
						
						// Non-detached: the digest itself becomes the embedded content, so only
						// the content-type attribute is set and option 1 is ORed in.
						signer.SigningOptions = (short) (signer.SigningOptions | 1);
						
						signer.AuthenticatedAttributes.Count = 1;
						signer.AuthenticatedAttributes.set_Attributes(0, (byte[]) SB_OID_CONTENT_TYPE);
						attr = (byte[]) SB_OID_PKCS7_DATA;
						signer.AuthenticatedAttributes.get_Values(0).Add(FormatAttributeValue(6, attr));
					}
					
					// Adds any revocation attribute after the fixed ones, so it always comes last.
					DoBeforeMessageSigning(signer);
					if (!AsyncMode)
					{
						SetLength(ref input, Count);
						SBMove(Hash, StartIndex, input, 0, Count);
						
						signer.SignChecked(input, ref result, ref outLen, Detached);
						SetLength(ref result, outLen);
						
						stResult = signer.SignChecked(input, ref result, ref outLen, Detached);
					}
					else
					{
						
						signer.InitiateAsyncSign(Hash, StartIndex, Count, ref result, 0, ref outLen, Detached, DCPars, AsyncSignMethod, DCAdditionalData, ref FAsyncState);
						SetLength(ref result, outLen);
						
						stResult = signer.InitiateAsyncSign(Hash, StartIndex, Count, ref result, 0, ref outLen, Detached, DCPars, AsyncSignMethod, DCAdditionalData, ref FAsyncState);
					}
				}
				else
				{
					// Without FCalcHash, the raw bytes buffered by HashBlock are signed as
					// content.
					DoBeforeMessageSigning(signer);
					if (!AsyncMode)
					{
						signer.SignChecked(FHashInput, ref result, ref outLen, Detached);
						SetLength(ref result, outLen);
						
						stResult = signer.SignChecked(FHashInput, ref result, ref outLen, Detached);
					}
					else
					{
						
						// This async path always passes true for detached, whatever the Detached
						// property holds.
						signer.InitiateAsyncSign(FHashInput, 0, ((byte[]) FHashInput).Length, ref result, 0, ref outLen, true, DCPars, AsyncSignMethod, DCAdditionalData, ref FAsyncState);
						SetLength(ref result, outLen);
						
						stResult = signer.InitiateAsyncSign(FHashInput, 0, ((byte[]) FHashInput).Length, ref result, 0, ref outLen, true, DCPars, AsyncSignMethod, DCAdditionalData, ref FAsyncState);
					}
				}
				
				// stResult is the second call's result, and 0 means success.
				if (stResult == 0)
				{
					SetLength(ref result, outLen);
				}
				else
				{
					throw new EElPDFPublicKeySecurityHandlerPKCS7Error("Signing failed (error {0} {1})", stResult, signer.ErrorInfo);
				}
			}
			finally
			{
				object tempobj = signer;
				FreeAndNil(ref tempobj);
				signer = (TElMessageSigner) tempobj;
				ReleaseArray(ref attr);
				ReleaseArray(ref input);
			}
			
			return result;
		}
		
		/// <summary>
		/// Frees each owned identifier before clearing the list, so the list must hold only
		/// TElPKCS7Issuer objects.
		/// </summary>
		protected internal void ClearCertIDs()
		{
			for (int i = 0;i <= FCertIDs.Count - 1; i++)
			{
				(FCertIDs[i] as TElPKCS7Issuer).Free();
				FCertIDs[i] = null;
			}
			FCertIDs.Clear();
		}
		
		/// <summary>
		/// Decodes a revocation-info attribute value: a SEQUENCE holding [0] CRLs, [1] OCSP
		/// responses and [2] other entries, each wrapping a SEQUENCE of items. Parts that do not
		/// match this shape are skipped without error.
		/// </summary>
		protected internal void DecodeRevocationInfo(byte[] V)
		{
			TElASN1ConstrainedTag tag, innerTag;
			TElASN1CustomTag attrTag;
			TElASN1ConstrainedTag attrConstrTag;
			byte[] output = null;
			int i = 0;
			int j = 0;
			int k = 0;
			int result = 0;
			
			tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				if (tag.LoadFromBuffer(V, 0, ((byte[]) V).Length) && tag.GetField(0).CheckType((byte) 48, true))
				{
					for (i = 0;i <= ((TElASN1ConstrainedTag) tag.GetField(0)).Count - 1; i++)
					{
						if (((TElASN1ConstrainedTag) tag.GetField(0)).GetField(i).CheckType((byte) 160, true))
						{
							// CRLS
							innerTag = (TElASN1ConstrainedTag) ((TElASN1ConstrainedTag) tag.GetField(0)).GetField(i);
							if (innerTag.Count == 1 && innerTag.GetField(0).CheckType((byte) 48, true))
							{
								for (j = 0;j <= ((TElASN1ConstrainedTag) innerTag.GetField(0)).Count - 1; j++)
								{
									attrTag = ((TElASN1ConstrainedTag) innerTag.GetField(0)).GetField(j);
									k = 0;
									// Re-encodes each CRL element to bytes so it can be loaded
									// into a fresh CRL object.
									attrTag.SaveToBuffer(ref output, ref k);
									SetLength(ref output, k);
									attrTag.SaveToBuffer(ref output, ref k);
									SetLength(ref output, k);
									
									k = FRevocationInfo.AddCRL();
									result = -1;
									try
									{
										result = FRevocationInfo[k].LoadFromBufferChecked(output, 0, ((byte[]) output).Length);
									}
									catch (Exception e)
									{
										if (SBUtils.__Global.DefaultExceptionHandler(e))
											throw;
									}
									// A CRL that fails to load is removed again, so the list keeps
									// only parseable ones.
									if (result != 0)
									{
										FRevocationInfo.RemoveCRL(k);
									}
								}
								 //For
							}
							 //If
							
						}
						else if (((TElASN1ConstrainedTag) tag.GetField(0)).GetField(i).CheckType((byte) 161, true))
						{
							// OCSP
							innerTag = (TElASN1ConstrainedTag) ((TElASN1ConstrainedTag) tag.GetField(0)).GetField(i);
							if (innerTag.Count == 1 && innerTag.GetField(0).CheckType((byte) 48, true))
							{
								for (j = 0;j <= ((TElASN1ConstrainedTag) innerTag.GetField(0)).Count - 1; j++)
								{
									attrTag = ((TElASN1ConstrainedTag) innerTag.GetField(0)).GetField(j);
									k = 0;
									attrTag.SaveToBuffer(ref output, ref k);
									SetLength(ref output, k);
									attrTag.SaveToBuffer(ref output, ref k);
									SetLength(ref output, k);
									
									// OCSP responses are stored as encoded bytes without being
									// parsed.
									k = FRevocationInfo.AddOCSPResponse();
									FRevocationInfo.set_OCSPResponses(k, output);
								}
							}
							 //If
							
						}
						else if (((TElASN1ConstrainedTag) tag.GetField(0)).GetField(i).CheckType((byte) 162, true))
						{
							// Other
							innerTag = (TElASN1ConstrainedTag) ((TElASN1ConstrainedTag) tag.GetField(0)).GetField(i);
							if (innerTag.Count == 1 && innerTag.GetField(0).CheckType((byte) 48, true))
							{
								for (j = 0;j <= ((TElASN1ConstrainedTag) innerTag.GetField(0)).Count - 1; j++)
								{
									attrTag = ((TElASN1ConstrainedTag) innerTag.GetField(0)).GetField(j);
									if (attrTag.CheckType((byte) 48, true))
									{
										attrConstrTag = (TElASN1ConstrainedTag) attrTag;
										// Other entries are kept only when they are a pair of an
										// OID and an OCTET STRING.
										if (attrConstrTag.Count == 2 && attrConstrTag.GetField(0).CheckType((byte) 6, false) && attrConstrTag.GetField(1).CheckType((byte) 4, false))
										{
											FRevocationInfo.OtherInfo.Add(((TElASN1SimpleTag) attrConstrTag.GetField(0)).Content, ((TElASN1SimpleTag) attrConstrTag.GetField(1)).Content, 0);
										}
										 //If
									}
									 //If
								}
								 //For
							}
							 //If
						}
						 //If
					}
					 //For
				}
				 //If
			}
			finally
			{
				object tempobj = tag;
				FreeAndNil(ref tempobj);
				tag = (TElASN1ConstrainedTag) tempobj;
				ReleaseArray(ref output);
			}
		}
		/// <summary>
		/// Frees each owned timestamp before clearing the list.
		/// </summary>
		protected internal void ClearTimestamps()
		{
			
			for (int i = 0;i <= FTimestamps.Count - 1; i++)
			{
				(FTimestamps[i] as TElClientTSPInfo).Free();
				FTimestamps[i] = null;
			}
			FTimestamps.Clear();
		}
		
		protected internal void SetTSPClient(TElCustomTSPClient Value)
		{
			FTSPClient = Value;
		}
		
		protected internal int GetTimestampCount()
		{
			return FTimestamps.Count;
		}
		
		protected internal int GetCertIDCount()
		{
			return FCertIDs.Count;
		}
		
		protected internal int GetRecipientGroupCount()
		{
			return FRecipientGroups.Count;
		}
		
		/// <summary>
		/// No range check here; an index out of range raises ArrayList's
		/// ArgumentOutOfRangeException, and this also holds for GetTimestamp and GetRecipientGroup.
		/// </summary>
		public TElPKCS7Issuer GetCertIDs(int Index)
		{
			return FCertIDs[Index] as TElPKCS7Issuer;
		}
		
		public TElClientTSPInfo GetTimestamp(int Index)
		{
			return FTimestamps[Index] as TElClientTSPInfo;
		}
		
		public TElPDFPublicKeyRecipientGroup GetRecipientGroup(int Index)
		{
			return FRecipientGroups[Index] as TElPDFPublicKeyRecipientGroup;
		}

		

		/// <summary>
		/// Reads the encryption dictionary: the subfilter name becomes FSubfilterInt, and for s3
		/// and s4 the recipient envelopes are loaded from it. Any failure comes out as the generic
		/// invalid-information error unless DefaultExceptionHandler asks for the original exception
		/// to be rethrown.
		/// </summary>
		protected internal override void LoadCustomEncryptionProps(TElPDFDictionary Dict)
		{
			
			try
			{
				FSubfilter = GetNameObjectFromDictionary(Dict, "SubFilter", "", false);
				FAlgorithm = GetIntObjectFromDictionary(Dict, "V", 0, false);
				// Length defaults to 40 bits when the entry is absent.
				FLength = GetIntObjectFromDictionary(Dict, "Length", 40, false);
				if (FSubfilter == "adbe.pkcs7.s3")
				{
					FSubfilterInt = 3;
				}
				else
				{
					if (FSubfilter == "adbe.pkcs7.s4")
					{
						FSubfilterInt = 4;
					}
					else
					{
						if (FSubfilter == "adbe.pkcs7.s5")
						{
							FSubfilterInt = 5;
						}
						else
						{
							throw new EElPDFPublicKeySecurityHandlerError(721197, "Unsupported security handler subfilter ({0})", FSubfilter);
						}
					}
				}
				
				// s3 and s4 keep Recipients in this dictionary; s5 keeps them in the crypt filter,
				// which LoadCustomCipherInfo reads.
				if (FSubfilterInt < 5)
				{
					TElPDFObject Obj = Dict.GetItemByName("Recipients");
					if (Obj is TElPDFArray)
					{
						ExtractRecipients(Obj as TElPDFArray);
					}
					else
					{
						throw new EElPDFPublicKeySecurityHandlerError(721187, "Invalid security handler information");
					}
				}
				else
				{
					// The CF dictionary is fetched with its required flag set, and the result is
					// not kept.
					GetDictionaryObjectFromDictionary(Dict, "CF", true);
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				throw new EElPDFPublicKeySecurityHandlerError(721187, "Invalid security handler information");
			}
		}
		
		/// <summary>
		/// Reads a signature dictionary: Contents, SubFilter and any Cert strings. It then sets the
		/// signature type, Detached and FHashAlgorithm from the PKCS#7 signer or from the PKCS#1
		/// block.
		/// </summary>
		protected internal override void LoadCustomSignatureProps(TElPDFDictionary Dict, short SignatureType)
		{
			
			try
			{
				FSignature = GetStringObjectFromDictionary(Dict, "Contents", true);
				
				FSubfilter = GetNameObjectFromDictionary(Dict, "SubFilter", "", false);
				
				TElPDFObject Obj = Dict.GetItemByName("Cert");
				// Certificates are loaded before the subfilter branches, because
				// ExtractPKCS1HashAlgorithm below uses the first of them.
				FCertificates.Clear();
				if (Obj != null)
				{
					if (Obj is TElPDFString)
					{
						LoadCert(Obj as TElPDFString);
					}
					else if (Obj is TElPDFArray)
					{
						for (int i = 0;i <= ((Obj as TElPDFArray).Count - 1); i++)
						{
							TElPDFObject O = (Obj as TElPDFArray)[i];
							if (O is TElPDFString)
							{
								LoadCert(O as TElPDFString);
							}
						}
						//for
					}
				}
				
				if (CompareStr(FSubfilter, "adbe.pkcs7.detached") == 0 || CompareStr(FSubfilter, "adbe.pkcs7.sha1") == 0)
				{
					FSignatureType = TSBPDFPublicKeySignatureType.pstPKCS7SHA1;
					// adbe.pkcs7.detached and adbe.pkcs7.sha1 share one signature type, and
					// Detached tells them apart.
					FDetached = CompareStr(FSubfilter, "adbe.pkcs7.detached") == 0;
					TElASN1ConstrainedTag tag = TElASN1ConstrainedTag.CreateInstance();
					int P = 0;
					try
					{
						// P is the length of the first ASN.1 element, and the message is parsed
						// from those P bytes only.
						P = tag.LoadFromBufferSingle(FSignature);
						if (P == -1)
						{
							throw new EElPDFPublicKeySecurityHandlerError(721199, "Invalid PKCS#7 data");
						}
					}
					finally
					{
						object tempobj = tag;
						FreeAndNil(ref tempobj);
						tag = (TElASN1ConstrainedTag) tempobj;
					}
					TElPKCS7Message msg = new TElPKCS7Message();
					try
					{
						int R = msg.LoadFromBufferChecked(CloneArray(FSignature, 0, P));
						if (R != 0 || !(msg.ContentType == TSBPKCS7ContentType.ctSignedData))
						{
							throw new EElPDFPublicKeySecurityHandlerError(721199, R, "Invalid PKCS#7 data (error {0})", R);
						}
						// The embedded certificates join any from the Cert entry in FCertificates.
						for (int i = 0;i <= ((TElCustomCertStorage) msg.SignedData.Certificates).Count - 1; i++)
						{
							FCertificates.AddChecked(((TElCustomCertStorage) msg.SignedData.Certificates).get_Certificates(i), true);
						}
						
						if (msg.SignedData.SignerCount > 0)
						{
							// The first signer's digest OID sets FHashAlgorithm; an unrecognised
							// OID, or no signer at all, falls back to SHA-1.
							if (CompareContent(msg.SignedData[0].DigestAlgorithm, SB_OID_SHA1) || CompareContent(msg.SignedData[0].DigestAlgorithm, SB_OID_SHA1_RSAENCRYPTION) || CompareContent(msg.SignedData[0].DigestAlgorithm, SB_OID_SHA1_RSA))
							{
								FHashAlgorithm = 28929; //SB_ALGORITHM_DGST_SHA1
							}
							else if (CompareContent(msg.SignedData[0].DigestAlgorithm, SB_OID_SHA256) || CompareContent(msg.SignedData[0].DigestAlgorithm, SB_OID_SHA256_RSAENCRYPTION))
							{
								FHashAlgorithm = 28932; //SB_ALGORITHM_DGST_SHA256
							}
							else if (CompareContent(msg.SignedData[0].DigestAlgorithm, SB_OID_SHA384) || CompareContent(msg.SignedData[0].DigestAlgorithm, SB_OID_SHA384_RSAENCRYPTION))
							{
								FHashAlgorithm = 28933; //SB_ALGORITHM_DGST_SHA384
							}
							else if (CompareContent(msg.SignedData[0].DigestAlgorithm, SB_OID_SHA512) || CompareContent(msg.SignedData[0].DigestAlgorithm, SB_OID_SHA512_RSAENCRYPTION))
							{
								FHashAlgorithm = 28934; //SB_ALGORITHM_DGST_SHA512
							}
							else if (CompareContent(msg.SignedData[0].DigestAlgorithm, SB_OID_MD5))
							{
								FHashAlgorithm = 28930; //SB_ALGORITHM_DGST_MD5
							}
							else if (CompareContent(msg.SignedData[0].DigestAlgorithm, SB_OID_MD2))
							{
								FHashAlgorithm = 28931; //SB_ALGORITHM_DGST_MD2
							}
							else if (CompareContent(msg.SignedData[0].DigestAlgorithm, SB_OID_RIPEMD160))
							{
								FHashAlgorithm = 28937; //SB_ALGORITHM_DGST_RIPEMD160
							}
							else
							{
								FHashAlgorithm = 28929;
								//SB_ALGORITHM_DGST_SHA1
							}
						}
						else
						{
							FHashAlgorithm = 28929; //SB_ALGORITHM_DGST_SHA1
						}
						
					}
					finally
					{
						object tempobj2 = msg;
						FreeAndNil(ref tempobj2);
						msg = (TElPKCS7Message) tempobj2;
					}
				}
				else if (CompareStr(FSubfilter, "adbe.x509.rsa_sha1") == 0)
				{
					FSignatureType = TSBPDFPublicKeySignatureType.pstX509RSASHA1;
					FHashAlgorithm = ExtractPKCS1HashAlgorithm();
				}
				
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				throw new EElPDFPublicKeySecurityHandlerError(721187, "Invalid security handler information");
			}
		}
		
		/// <summary>
		/// Reads the named crypt filter: its recipients, the key length implied by CFM, and
		/// EncryptMetadata.
		/// </summary>
		protected internal override void LoadCustomCipherInfo(TElPDFDictionary Dict, string StreamEncHandlerName, string StringEncHandlerName)
		{
			
			// Only one filter for both streams and strings is supported.
			if (CompareStr(StreamEncHandlerName, StringEncHandlerName) != 0)
			{
				throw new EElPDFPublicKeySecurityHandlerError(721203, "Unsupported feature");
			}
			try
			{
				TElPDFDictionary CryptDict = GetDictionaryObjectFromDictionary(Dict, StreamEncHandlerName, true);
				
				TElPDFObject Obj = CryptDict.GetItemByName("Recipients");
				if (Obj is TElPDFArray)
				{
					ExtractRecipients(Obj as TElPDFArray);
				}
				else
				{
					throw new EElPDFPublicKeySecurityHandlerError(721187, "Invalid security handler information");
				}
				
				String CryptName = GetNameObjectFromDictionary(CryptDict, "CFM", "None", false);
				
				// CFM names map to key lengths: AESV2 and V2 give 128 bits, AESV3 gives 256, and
				// any other value leaves FLength unchanged.
				if (CompareStr(CryptName, "AESV2") == 0)
				{
					FLength = 128;
				}
				else if (CompareStr(CryptName, "AESV3") == 0)
				{
					FLength = 256;
				}
				else if (CompareStr(CryptName, "V2") == 0)
				{
					FLength = 128;
				}
				
				ReleaseString(ref CryptName);
				
				if (FAlgorithm == 4 || FAlgorithm == 5)
				{
					// EncryptMetadata defaults to true when absent.
					FEncryptMetadata = GetBooleanObjectFromDictionary(CryptDict, "EncryptMetadata", true, false);
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				throw new EElPDFPublicKeySecurityHandlerError(721187, "Invalid security handler information");
			}
		}
		
		protected internal override void LoadCustomDocumentInfo(TElPDFFile F)
		{
			
			FPDFFile = F;
		}
		
		/// <summary>
		/// Writes SubFilter, V, Length, Filter and, for s4, Recipients.
		/// </summary>
		protected internal override void SaveCustomEncryptionProps(TElPDFDictionary Dict)
		{
			
			string SubfilterStr = null;
			int V = 0;
			TElPDFArray RecipArr = null;
			TElPDFString RecipStr = null;
			int i = 0;
			
			// s4 writes V 2; s5 writes V 5 when the stream algorithm is 28679 and 4 otherwise; any
			// other FSubfilterInt, including 3 from a loaded file, throws.
			if (FSubfilterInt == 4)
			{
				SubfilterStr = "adbe.pkcs7.s4";
				V = 2;
			}
			else
			{
				if (FSubfilterInt == 5)
				{
					SubfilterStr = "adbe.pkcs7.s5";
					if (FStreamEncryptionAlgorithm == 28679)
					{
						V = 5;
					}
					else
					{
						V = 4;
					}
				}
				else
				{
					throw new EElPDFPublicKeySecurityHandlerError(720897, "Internal error {0}", "ElPDFPublicKeySecurityHandler.SaveCustomEncryptionProps.1");
				}
			}
			try
			{
				AddNameObjectToDictionary(Dict, "SubFilter", SubfilterStr);
			}
			finally
			{
				ReleaseString(ref SubfilterStr);
			}
			AddIntObjectToDictionary(Dict, "V", V);
			AddIntObjectToDictionary(Dict, "Length", FLength);
			
			// Filter is CustomName when set, else GetName.
			if (CustomName == null || CustomName.Length == 0)
			{
				AddNameObjectToDictionary(Dict, "Filter", GetName());
			}
			else
			{
				AddNameObjectToDictionary(Dict, "Filter", CustomName);
			}
			
			// Only s4 writes recipients here; s5 writes them into the crypt filter through
			// SaveCustomCipherInfo.
			if (FSubfilterInt == 4)
			{
				RecipArr = new TElPDFArray(FPDFFile);
				RecipArr.Render = true;
				for (i = 0;i <= RecipientGroupCount - 1; i++)
				{
					RecipStr = new TElPDFString(FPDFFile);
					RecipStr.Str = StringOfBytes(this[i].FRecipientBlob);
					RecipArr.Add(RecipStr);
				}
				Dict.Add(BytesOfString("Recipients"), RecipArr);
			}
		}
		
		/// <summary>
		/// Fills the crypt filter named DefaultCryptFilter with every group's envelope and the
		/// EncryptMetadata flag; Length is written only when FLength differs from 128.
		/// </summary>
		protected internal override void SaveCustomCipherInfo(TElPDFDictionary Dict, TSBPDFEncryptionSubject Subject, ref string FilterName)
		{
			
			FilterName = "DefaultCryptFilter";
			
			TElPDFArray RArr = new TElPDFArray(FPDFFile);
			RArr.Render = true;
			
			TElPDFString RStr = null;
			for (int i = 0;i <= RecipientGroupCount - 1; i++)
			{
				RStr = new TElPDFString(FPDFFile);
				RStr.Str = StringOfBytes(this[i].FRecipientBlob);
				RArr.Add(RStr);
			}
			Dict.Add(BytesOfString("Recipients"), RArr);
			
			TElPDFBoolean Bool = new TElPDFBoolean(FPDFFile);
			Bool.Bool = FEncryptMetadata;
			Dict.Add(BytesOfString("EncryptMetadata"), Bool);
			
			if (FLength != 128)
			{
				AddIntObjectToDictionary(Dict, "Length", FLength, true);
			}
		}
		
		/// <summary>
		/// Writes SubFilter from the signature type and, for adbe.x509.rsa_sha1, the Cert entry.
		/// </summary>
		protected internal override void SaveCustomSignatureProps(TElPDFDictionary Dict)
		{
			
			String SubFilter = null;
			byte[] CertStr = null;
			TElPDFArray CertArr = null;
			if (FSignatureType == TSBPDFPublicKeySignatureType.pstX509RSASHA1)
			{
				SubFilter = "adbe.x509.rsa_sha1";
			}
			else if (FSignatureType == TSBPDFPublicKeySignatureType.pstPKCS7SHA1)
			{
				if (Detached)
				{
					SubFilter = "adbe.pkcs7.detached";
				}
				else
				{
					SubFilter = "adbe.pkcs7.sha1";
				}
			}
			else
			{
				// An unrecognised signature type writes an empty SubFilter name.
				SubFilter = "";
			}
			try
			{
				AddNameObjectToDictionary(Dict, "SubFilter", SubFilter);
			}
			finally
			{
				ReleaseString(ref SubFilter);
			}
			
			if (FSignatureType == TSBPDFPublicKeySignatureType.pstX509RSASHA1)
			{
				if (FCertStorage == null || FCertStorage.Count == 0)
				{
					throw new EElPDFPublicKeySecurityHandlerError(721201, "No signing certificate found");
				}
				// A single certificate is written as one string; with several, a chain is written
				// starting at the first certificate with a private key.
				if (FCertStorage.Count == 1)
				{
					// добавляем в подпись только один сертификат
					int l = 0;
					try
					{
						FCertStorage.get_Certificates(0).SaveToBuffer(ref CertStr, ref l);
						SetLength(ref CertStr, l);
						FCertStorage.get_Certificates(0).SaveToBuffer(ref CertStr, ref l);
						SetLength(ref CertStr, l);
						
						AddStringObjectToDictionary(Dict, "Cert", CertStr, TPDFStringEncoding.seBinary);
					}
					finally
					{
						ReleaseArray(ref CertStr);
					}
				}
				else
				{
					int IRef = -1;
					for (int i = 0;i <= FCertStorage.Count - 1; i++)
					{
						if (FCertStorage.get_Certificates(i).PrivateKeyExists)
						{
							IRef = i;
							break;
						}
					}
					// When no certificate has a private key, no Cert entry is written.
					if (IRef < 0)
					{
						
						return ;
					}
					CertArr = new TElPDFArray(FPDFFile);
					ArrayList Refs = new ArrayList();
					try
					{
						while (true)
						{
							if (IRef < 0)
							{
								break;
							}
							TElX509Certificate C = FCertStorage.get_Certificates(IRef);
							// Meeting the same certificate twice means the issuer walk loops, so
							// this throws instead of running forever.
							if (Refs.IndexOf(C) >= 0)
							{
								throw new EElPDFPublicKeySecurityHandlerError(721198, "Invalid signing certificate chain");
							}
							Refs.Add(C);
							int l = 0;
							C.SaveToBuffer(ref CertStr, ref l);
							SetLength(ref CertStr, l);
							C.SaveToBuffer(ref CertStr, ref l);
							SetLength(ref CertStr, l);
							AddStringObjectToArray(CertArr, CertStr, TPDFStringEncoding.seBinary);
							// A negative index ends the walk.
							IRef = FCertStorage.GetIssuerCertificate(C);
						}
					}
					finally
					{
						object tempobj = Refs;
						FreeAndNil(ref tempobj);
						Refs = (ArrayList) tempobj;
						ReleaseArray(ref CertStr);
					}
					
					CertArr.Render = true;
					Dict.Add(BytesOfString("Cert"), CertArr);
				}
			}
		}
		
		/// <summary>
		/// Returns a copy of the stream key, deriving it first if needed, so callers cannot change
		/// FStreamKey through the result.
		/// </summary>
		protected internal override byte[] GenerateEncryptionKey()
		{
			
			if (!FKeyCalculated)
			{
				ProduceStreamKey();
			}
			if (!FKeyCalculated)
			{
				throw new EElPDFPublicKeySecurityHandlerError(721209, "Failed to generate encryption key");
			}
			byte[] result = null;
			SetLength(ref result, ((byte[]) FStreamKey).Length);
			SBMove(FStreamKey, 0, result, 0, ((byte[]) result).Length);
			return result;
		}
		
		protected internal override void BeginEncryption(TElPDFObject Obj)
		{
		}
		protected internal override bool EncryptBlock(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
		{
			
			return false;
		}
		protected internal override bool EndEncryption(ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
		{
			
			return false;
		}
		protected internal override void BeginDecryption(TElPDFObject Obj)
		{
			
			// Opens the session key before any decryption; the key itself is derived later by
			// ProduceStreamKey.
			if (!FKeyDecrypted)
			{
				DecryptSessionKey();
			}
		}
		protected internal override bool DecryptBlock(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
		{
			
			return false;
		}
		protected internal override bool EndDecryption(ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
		{
			
			return false;
		}
		/// <summary>
		/// Starts a hashing pass: with FCalcHash it creates a fresh digest object, otherwise it
		/// empties FHashInput.
		/// </summary>
		protected internal override void BeginHashCalculation()
		{
			if (FCalcHash)
			{
				object tempobj = FHashFunction;
				FreeAndNil(ref tempobj);
				FHashFunction = (TElHashFunction) tempobj;
				
				// An rsa_sha1 signature loaded with an unknown digest gets a second extraction
				// attempt, then falls back to SHA-1.
				if (((byte[]) FSignature).Length > 0 && FHashAlgorithm == 32767 && SignatureType == TSBPDFPublicKeySignatureType.pstX509RSASHA1) //SB_ALGORITHM_UNKNOWN
				{
					FHashAlgorithm = ExtractPKCS1HashAlgorithm();
					if (FHashAlgorithm == 32767)
					{
						FHashAlgorithm = 28929; //SB_ALGORITHM_DGST_SHA1
					}
				}
				
				// For adbe.pkcs7.sha1 the document digest is always SHA-1, whatever FHashAlgorithm
				// says.
				if (SignatureType == TSBPDFPublicKeySignatureType.pstPKCS7SHA1 && !Detached)
				{
					FHashFunction = new TElHashFunction(28929, (TElCPParameters) null, FCryptoProviderManager, (TElCustomCryptoProvider) null);
				}
				else
				{
					FHashFunction = new TElHashFunction(FHashAlgorithm, (TElCPParameters) null, FCryptoProviderManager, (TElCustomCryptoProvider) null);
				}
			}
			else
			{
				SetLength(ref FHashInput, 0);
			}
		}
		protected internal override bool HashBlock(byte[] InBuffer, int InStartIndex, int InCount)
		{
			if (FCalcHash)
			{
				FHashFunction.Update(InBuffer, InStartIndex, InCount);
			}
			else
			{
				// Appends to the buffer, so blocks of 100 and 50 bytes leave 150 bytes in
				// FHashInput.
				int OldSize = ((byte[]) FHashInput).Length;
				SetLength(ref FHashInput, OldSize + InCount);
				SBMove(InBuffer, InStartIndex, FHashInput, OldSize, InCount);
			}
			return true;
		}
		protected internal override byte[] EndHashCalculation()
		{
			
			byte[] result;
			// Without FCalcHash the returned digest is empty, and FHashInput keeps the collected
			// bytes.
			if (FCalcHash)
			{
				result = FHashFunction.Finish();
				object tempobj = FHashFunction;
				FreeAndNil(ref tempobj);
				FHashFunction = (TElHashFunction) tempobj;
				
			}
			else
			{
				result = EmptyArray();
			}
			
			return result;
		}
		protected internal override byte[] SignHash(byte[] Hash, int StartIndex, int Count)
		{
			
			byte[] result = null;
			
			CheckLicenseKey(32);
			if (!SwSPackageIncluded(5))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			return SignHashChecked(Hash, StartIndex, Count);
		}

		/// <summary>What SignHash does once the licence is checked.</summary>
		internal byte[] SignHashChecked(byte[] Hash, int StartIndex, int Count)
		{
			byte[] result = null;
			// adbe.x509.rsa_sha1 signs with PKCS#1 and the PKCS#7 type signs a CMS message, both
			// synchronously.
			if (FSignatureType == TSBPDFPublicKeySignatureType.pstX509RSASHA1)
			{
				result = SignHashPKCS1(Hash, StartIndex, Count, false, null, EmptyArray());
			}
			else if (FSignatureType == TSBPDFPublicKeySignatureType.pstPKCS7SHA1)
			{
				result = SignHashPKCS7(Hash, StartIndex, Count, false, default(TSBDCAsyncSignMethod), null, EmptyArray());
			}
			else
			{
				throw new EElPDFSecurityHandlerError(721204, "Unsupported signature type");
			}
			
			return result;
		}
		
		/// <summary>
		/// Checks the license and chooses a check by FSubfilter; an unrecognised subfilter returns
		/// false without an error.
		/// </summary>
		protected internal override bool ValidateHash(byte[] Hash, int StartIndex, int Count)
		{
			
			bool result = false;
			CheckLicenseKey(32);
			if (!SwSPackageIncluded(5))
			{
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (CompareContent(FSubfilter, "adbe.x509.rsa_sha1"))
			{
				result = ValidateHashPKCS1(Hash, StartIndex, Count);
			}
			else if (CompareContent(FSubfilter, "adbe.pkcs7.detached"))
			{
				result = ValidateHashPKCS7Detached(Hash, StartIndex, Count, true);
			}
			else if (CompareContent(FSubfilter, "adbe.pkcs7.sha1"))
			{
				result = ValidateHashPKCS7Detached(Hash, StartIndex, Count, false);
			}
			return result;
		}
		
		protected internal override byte[] InitiateAsyncSign(byte[] Hash, int StartIndex, int Count, TSBDCAsyncSignMethod AsyncSignMethod, TElDCParameters DCPars, byte[] AdditionalData, ref TElDCAsyncState State)
		{
			
			byte[] result = null;
			
			if (FSignatureType == TSBPDFPublicKeySignatureType.pstX509RSASHA1)
			{
				result = SignHashPKCS1(Hash, StartIndex, Count, true, DCPars, AdditionalData);
			}
			else if (FSignatureType == TSBPDFPublicKeySignatureType.pstPKCS7SHA1)
			{
				result = SignHashPKCS7(Hash, StartIndex, Count, true, AsyncSignMethod, DCPars, AdditionalData);
			}
			else
			{
				throw new EElPDFSecurityHandlerError(721204, "Unsupported signature type");
			}
			// The helper stored its async state in FAsyncState, and that state is handed back to
			// the caller.
			State = FAsyncState;
			
			return result;
		}
		
		protected internal override byte[] CompleteAsyncSign(byte[] PreSig, TElDCAsyncState State)
		{
			SBUtils.__Global.CheckLicenseKey();
			return CompleteAsyncSignChecked(PreSig, State);
		}

		/// <summary>What CompleteAsyncSign does once the licence is checked (the PKCS#7 load's check).</summary>
		internal override byte[] CompleteAsyncSignChecked(byte[] PreSig, TElDCAsyncState State)
		{
			byte[] result = null;
			TElASN1SimpleTag tag = null;
			TElDCBaseMessage rawMsg = null;
			TElDCOperationResponseMessage msg = null;
			TElMessageSigner signer = null;
			byte[] signRes = null;
			int outLen = 0;
			int stResult = 0;
			
			// PKCS#1: the remote response's raw signature is wrapped in an OCTET STRING, and
			// PreSig is not used.
			if (FSignatureType == TSBPDFPublicKeySignatureType.pstX509RSASHA1)
			{
				
				rawMsg = State.FindMessageByType(TElDCOperationResponseMessage.MetaClass.Instance);
				if (rawMsg == null)
				{
					throw new EElPDFPublicKeySecurityHandlerError(721211, "Bad asynchronous operation state");
				}
				
				msg = rawMsg as TElDCOperationResponseMessage;
				signRes = msg.OperationResult;
				tag = TElASN1SimpleTag.CreateInstance();
				try
				{
					tag.TagId = 4;
					tag.Content = signRes;
					outLen = 0;
					tag.SaveToBuffer(ref result, ref outLen);
					SetLength(ref result, outLen);
					tag.SaveToBuffer(ref result, ref outLen);
					SetLength(ref result, outLen);
				}
				finally
				{
					object tempobj = tag;
					FreeAndNil(ref tempobj);
					tag = (TElASN1SimpleTag) tempobj;
					ReleaseArray(ref signRes);
				}
			}
			else if (FSignatureType == TSBPDFPublicKeySignatureType.pstPKCS7SHA1)
			{
				// асинхронная подпись
				signer = new TElMessageSigner(null);
				
				try
				{
					// Completion runs on a fresh signer; only the TSP client is carried over, and
					// everything else comes from PreSig and State.
					signer.TSPClient = TSPClient;
					
					signer.CompleteAsyncSignChecked(PreSig, 0, ((byte[]) PreSig).Length, ref result, 0, ref outLen, State);
					SetLength(ref result, outLen);
					
					stResult = signer.CompleteAsyncSignChecked(PreSig, 0, ((byte[]) PreSig).Length, ref result, 0, ref outLen, State);
					
					if (stResult == 0)
					{
						SetLength(ref result, outLen);
					}
					else
					{
						throw new EElPDFPublicKeySecurityHandlerPKCS7Error("Signing failed (error {0} {1})", stResult, signer.ErrorInfo);
					}
				}
				finally
				{
					object tempobj2 = signer;
					FreeAndNil(ref tempobj2);
					signer = (TElMessageSigner) tempobj2;
				}
			}
			else
			{
				throw new EElPDFSecurityHandlerError(721204, "Unsupported signature type");
			}
			
			return result;
		}
		
		protected internal override byte[] ExtractAsyncData(TElDCAsyncState State)
		{
			return TElMessageSigner.ExtractAdditionalDataFromAsyncState(State);
		}
		
		/// <summary>
		/// Estimates how many bytes the signature will need, and throws in sync mode when no
		/// certificate has a private key.
		/// </summary>
		protected internal override int GetEstimatedSignatureSize(bool AsyncMode)
		{
			int result = 0; 
			TElASN1SimpleTag tag = null;
			TElMessageSigner signer = null;
			TElDCAsyncState state = null;
			byte[] content = null;
			byte[] attr = null;
			int index = 0;
			int len = 0;  
			int size = 0;
			
			if (!AsyncMode && (FCertStorage == null || FCertStorage.Count == 0))
			{
				throw new EElPDFPublicKeySecurityHandlerError(721201, "No signing certificate found");
			}
			state = null;
			
			index = -1;
			if (!AsyncMode)
			{
				for (int i = 0;i <= FCertStorage.Count - 1; i++)
				{
					if (FCertStorage.get_Certificates(i).PrivateKeyExists)
					{
						index = i;
						break;
					}
				}
				
				if (index == -1)
				{
					throw new EElPDFPublicKeySecurityHandlerError(721201, "No signing certificate found");
				}
			}
			try
			{
				if (SignatureType == TSBPDFPublicKeySignatureType.pstX509RSASHA1)
				{
					
					if (!AsyncMode)
					{
						// One byte more than the key size: a 2048-bit key gives 257 content bytes,
						// encoded as 261 with the OCTET STRING header.
						SetLength(ref content, FCertStorage.get_Certificates(index).GetPublicKeySize() / 8 + 1);
					}
					else
					{
						SetLength(ref content, 257);
					}
					
					tag = TElASN1SimpleTag.CreateInstance();
					try
					{
						tag.Content = content;
						result = 0;
						// The size-only call leaves the encoded length in result.
						tag.SaveToBuffer(ref content, ref result);
					}
					finally
					{
						object tempobj = tag;
						FreeAndNil(ref tempobj);
						tag = (TElASN1SimpleTag) tempobj;
					}
				}
				else if (SignatureType == TSBPDFPublicKeySignatureType.pstPKCS7SHA1)
				{
					signer = new TElMessageSigner(null);
					try
					{
						signer.CryptoProviderManager = FCryptoProviderManager;
						signer.CertStorage = FCertStorage;
						signer.IncludeCertificates = true;
						signer.HashAlgorithm = FHashAlgorithm;
						signer.TSPClient = FTSPClient;
						
						signer.AuthenticatedAttributes.Count = 1;
						signer.AuthenticatedAttributes.set_Attributes(0, (byte[]) SB_OID_MESSAGE_DIGEST);
						// A 64-byte placeholder digest stands in for the message-digest value, the
						// size of the largest digest used here (SHA-512).
						SetLength(ref attr, 64);
						signer.AuthenticatedAttributes.get_Values(0).Add(FormatAttributeValue(4, attr));
						len = 0;
						if (!AsyncMode)
						{
							
							SetLength(ref content, 0);
							signer.SignChecked(content, ref content, ref len, Detached);
						}
						else
						{
							signer.InitiateAsyncSign(content, 0, 0, ref content, 0, ref len, Detached, ref state);
						}
						// Adds 256 spare bytes plus the revocation estimate from
						// DoAddRevocationInfo.
						result = len + 256;
						size = 0;
						
						DoAddRevocationInfo(ref size);
						result += size;
					}
					finally
					{
						object tempobj2 = signer;
						FreeAndNil(ref tempobj2);
						signer = (TElMessageSigner) tempobj2;
					}
				}
				else
				{
					result = 0;
				}
			}
			finally
			{
				ReleaseArray(ref content);
				ReleaseArray(ref attr);
			}
			
			return result;
		}
		
		/// <summary>
		/// Asks the TSP client for a timestamp over the first ASN.1 element of FSignature and
		/// returns the resulting blob; it throws when no client is set or the request fails.
		/// </summary>
		protected internal override byte[] AddSignatureTimestamp()
		{
			byte[] data = null;
			byte[] timestamp = null;
			
			if (FTSPClient == null)
			{
				throw new EElPDFPublicKeySecurityHandlerError(721205, "TSP client component not found");
			}
			
			try
			{
				TElASN1ConstrainedTag cnt = TElASN1ConstrainedTag.CreateInstance();
				TElMessageSigner signer;
				int index = 0;
				int RVal = 0;
				
				try
				{
					index = cnt.LoadFromBufferSingle(FSignature);
					if (index == -1)
					{
						throw new EElPDFPublicKeySecurityHandlerError(721199, "Invalid PKCS#7 data");
					}

					SetLength(ref data, index);
					SBMove(FSignature, 0, data, 0, index);
					
				}
				finally
				{
					object tempobj = cnt;
					FreeAndNil(ref tempobj);
					cnt = (TElASN1ConstrainedTag) tempobj;
				}
				
				signer = new TElMessageSigner(null);
				try
				{
					signer.TSPClient = FTSPClient;
					
					index = 0;
					RVal = signer.Timestamp(data, 0, ((byte[]) data).Length, ref timestamp, 0, ref index);
					SetLength(ref timestamp, index);
					
					RVal = signer.Timestamp(data, 0, ((byte[]) data).Length, ref timestamp, 0, ref index);
					if (RVal != 0)
					{
						throw new EElPDFPublicKeySecurityHandlerPKCS7Error("Signing failed (error {0} {1})", RVal, signer.ErrorInfo);
					}
					SetLength(ref timestamp, index);
				}
				finally
				{
					object tempobj2 = signer;
					FreeAndNil(ref tempobj2);
					signer = (TElMessageSigner) tempobj2;
				}
				
				return timestamp;
			}
			finally
			{
				ReleaseArray(ref data);
				ReleaseArray(ref timestamp);
			}
		}
		
		/// <summary>
		/// Fills display strings from the first certificate with a private key, or else the first
		/// certificate; with none it writes unknown-signer text.
		/// </summary>
		protected internal override bool GetSignatureInfo(ref string Header, ref string SignerInfo, ref string AlgoInfo)
		{
			TElX509Certificate cert = null;
			string s = null;
			if (FCertStorage != null)
			{
				for (int i = 0;i <= FCertStorage.Count - 1; i++)
				{
					if (FCertStorage.get_Certificates(i).PrivateKeyExists)
					{
						cert = FCertStorage.get_Certificates(i);
						break;
					}
				}
			}
			
			if (cert == null)
			{
				if (FCertStorage != null && FCertStorage.Count > 0)
				{
					cert = FCertStorage.get_Certificates(0);
				}
			}
			
			if (cert == null)
			{
				Header = "Unknown Signer";
				SignerInfo = "Unknown Signer";
				AlgoInfo = "Unknown Algorithm";
				return true;
			}
			
			// The header is the common name, else the organization, else the email; when all three
			// are empty, Header keeps the caller's value.
			if (((string) cert.SubjectName.CommonName).Length > 0)
			{
				Header = cert.SubjectName.CommonName;
			}
			else if (((string) cert.SubjectName.Organization).Length > 0)
			{
				Header = cert.SubjectName.Organization;
			}
			else if (((string) cert.SubjectName.EMailAddress).Length > 0)
			{
				Header = cert.SubjectName.EMailAddress;
			}
			SignerInfo = "";
			int cnt = 0;
			if (((string) cert.SubjectName.CommonName).Length > 0)
			{
				SignerInfo = SignerInfo + "CN=" + cert.SubjectName.CommonName;
				cnt++;
			}
			if (((string) cert.SubjectName.Country).Length > 0)
			{
				if (((string) SignerInfo).Length > 0)
				{
					SignerInfo = SignerInfo + "\r" + "\n";
				}
				SignerInfo = SignerInfo + "C=" + cert.SubjectName.Country;
				cnt++;
			}
			if (((string) cert.SubjectName.Organization).Length > 0)
			{
				if (((string) SignerInfo).Length > 0)
				{
					SignerInfo = SignerInfo + "\r" + "\n";
				}
				SignerInfo = SignerInfo + "O=" + cert.SubjectName.Organization;
				cnt++;
			}
			if (((string) cert.SubjectName.EMailAddress).Length > 0)
			{
				if (((string) SignerInfo).Length > 0)
				{
					SignerInfo = SignerInfo + "\r" + "\n";
				}
				SignerInfo = SignerInfo + "E=" + cert.SubjectName.EMailAddress;
				cnt++;
			}
			
			// Other subject entries are added until there are four lines in all: with CN and O
			// present, at most two more are added.
			for (int i = 0;i <= cert.SubjectRDN.Count - 1; i++)
			{
				if (cnt >= 4)
				{
					break;
				}
				if (CompareContent(cert.SubjectRDN.get_OIDs(i), SB_CERT_OID_COMMON_NAME) || CompareContent(cert.SubjectRDN.get_OIDs(i), SB_CERT_OID_COUNTRY) || CompareContent(cert.SubjectRDN.get_OIDs(i), SB_CERT_OID_ORGANIZATION) || CompareContent(cert.SubjectRDN.get_OIDs(i), SB_CERT_OID_EMAIL))
				{
					// Already added
				}
				else
				{
					if (((string) SignerInfo).Length > 0)
					{
						SignerInfo = SignerInfo + "\r" + "\n";
					}
					SignerInfo = SignerInfo + OIDToStr(cert.SubjectRDN.get_OIDs(i)) + "=";
					s = GetRDNStringValue(cert.SubjectRDN, i);
					SignerInfo = SignerInfo + s;
					cnt++;
				}
			}
			//for
			
			AlgoInfo = "RSA/" + IntToStr(cert.GetPublicKeySize()) + " bits";
			
			return true;
		}
		
		/// <summary>
		/// Always throws; this handler does not update signatures.
		/// </summary>
		protected internal override byte[] UpdateSignature(ref bool SignatureValueChanged, ref bool DocumentChanged)
		{
			
			throw new EElPDFPublicKeySecurityHandlerError(721203, "Unsupported feature");
		}
		protected internal override bool IsEncryptionFormatSupported(string Format)
		{
			
			return Format == "adbe.pkcs7.s3" || Format == "adbe.pkcs7.s4" || Format == "adbe.pkcs7.s5";
		}
		protected internal override bool IsSignatureFormatSupported(string Format)
		{
			
			return Format == "adbe.x509.rsa_sha1" || Format == "adbe.pkcs7.detached" || Format == "adbe.pkcs7.sha1";
		}
		/// <summary>
		/// Creates the owned lists and stores and sets defaults: SHA-1, the rsa_sha1 type, Detached
		/// true and hashing off.
		/// </summary>
		protected internal override void Initialize()
		{
			
			base.Initialize();
			FRecipientGroups = new ArrayList();
			FCertificates = new TElMemoryCertStorage(null);
			FKeyDecrypted = false;
			FKeyCalculated = false;
			SetLength(ref FRecipientBlob, 0);
			SetLength(ref FStreamKey, 0);
			SetLength(ref FSeed, 0);
			SetLength(ref FSignature, 0);
			SetLength(ref FHashInput, 0);
			FSignatureType = TSBPDFPublicKeySignatureType.pstX509RSASHA1;
			FGenerating = false;
			FHashAlgorithm = 28929; //SB_ALGORITHM_DGST_SHA1
			
			TSPClient = null;
			FTimestamps = new ArrayList();
			FIgnoreTimestampFailure = false;
			
			FDetached = true;
			FRevocationInfo = new TElPDFPublicKeyRevocationInfo();
			FCertIDs = new ArrayList();
			FLastValidationResult = 0;
			FAsyncState = null;
			FCertStorage = null;
			FHashFunction = null;
			FPDFFile = null;
			FSubfilter = EmptyString;
			FAlgorithm = 0;
			FLength = 0;
			FSubfilterInt = 0;
			FCalcHash = false;
		}
		/// <summary>
		/// Clears the lists first so their elements are freed, then frees the lists, stores and
		/// buffers.
		/// </summary>
		protected internal override void FinalizeHandler()
		{
			ClearTimestamps();
			ClearRecipientGroups();
			ClearCertIDs();
			
			object tempobj = FRecipientGroups;
			FreeAndNil(ref tempobj);
			FRecipientGroups = (ArrayList) tempobj;
			
			tempobj = FCertificates;
			FreeAndNil(ref tempobj);
			FCertificates = (TElMemoryCertStorage) tempobj;
			
			tempobj = FCertIDs;
			FreeAndNil(ref tempobj);
			FCertIDs = (ArrayList) tempobj;
			
			tempobj = FTimestamps;
			FreeAndNil(ref tempobj);
			FTimestamps = (ArrayList) tempobj;
			
			tempobj = FRevocationInfo;
			FreeAndNil(ref tempobj);
			FRevocationInfo = (TElPDFPublicKeyRevocationInfo) tempobj;
			
			tempobj = FHashFunction;
			FreeAndNil(ref tempobj);
			FHashFunction = (TElHashFunction) tempobj;
			
			ReleaseArray(ref FRecipientBlob);
			ReleaseArray(ref FStreamKey);
			ReleaseArray(ref FSeed);
			ReleaseArray(ref FSignature);
			ReleaseArray(ref FHashInput);
			ReleaseString(ref FSubfilter);
			
			FPDFFile = null;
			FAsyncState = null;
			TSPClient = null;
			base.FinalizeHandler();
		}
		/// <summary>
		/// Checks the license, then builds one recipient envelope per group and fixes the subfilter
		/// and key length.
		/// </summary>
		protected internal override void InitializeEncryption(TElPDFFile F)
		{
			SBUtils.__Global.CheckLicenseKey();
			InitializeEncryptionChecked(F);
		}

		/// <summary>What InitializeEncryption does once the licence is checked (the recipients' copy and envelope checks).</summary>
		internal void InitializeEncryptionChecked(TElPDFFile F)
		{
			base.InitializeEncryption(F);
			FPDFFile = F;
			FGenerating = true;
			
			// s4 is chosen only for stream algorithm 28673 with encrypted or absent metadata;
			// everything else uses s5.
			if (StreamEncryptionAlgorithm == 28673 && (FEncryptMetadata || FMetadata == null))
			{
				FSubfilterInt = 4;
			}
			else
			{
				FSubfilterInt = 5;
			}
			
			SetLength(ref FSeed, 20);
			byte[] r = null;
			byte[] result = null;
			try
			{
				SBRndGenerate(FSeed, 0, ((byte[]) FSeed).Length);
				
				int pCntr = 0;
				// Stops at the first group with any recipient, and throws when every group is
				// empty.
				for (int i = 0;i <= RecipientGroupCount - 1; i++)
				{
					pCntr += this[i].RecipientCount;
					if (pCntr > 0)
					{
						break;
					}
				}
				
				if (pCntr == 0)
				{
					throw new EElPDFPublicKeySecurityHandlerError(721206, "No proper certificate for encryption found");
				}
				
				SetLength(ref FRecipientBlob, 0);
				TElMessageEncryptor enc = new TElMessageEncryptor(null);
				TElMemoryCertStorage mcs = new TElMemoryCertStorage(null);
				try
				{
					enc.CryptoProviderManager = FCryptoProviderManager;
					for (int i = 0;i <= RecipientGroupCount - 1; i++)
					{
						mcs.Clear();
						for (int j = 0;j <= this[i].RecipientCount - 1; j++)
						{
							mcs.AddChecked(this[i][j], true);
						}
						enc.CertStorage = mcs;
						
						// Each group uses its own key encryption algorithm, which must be one of
						// the listed codes.
						enc.Algorithm = this[i].KeyEncryptionAlgorithm;
						
						if (enc.Algorithm != 28676 && enc.Algorithm != 28673 && enc.Algorithm != 28674 && enc.Algorithm != 28675 && enc.Algorithm != 28677 && enc.Algorithm != 28678 && enc.Algorithm != 28679)
						{
							throw new EElPDFPublicKeySecurityHandlerError(721207, "Unsupported key encryption algorithm: {0}", enc.Algorithm);
						}
						
						enc.UseUndefSize = false;
						
						// The envelope content is the 20-byte seed followed by 4 bytes of the
						// group's permissions, 24 bytes in all.
						r = FSeed;
						SetLength(ref r, ((byte[]) r).Length + 4);
						uint Permissions = this[i].Permissions.Save(3, true);
						SBMove(IntToByteArray((int) Permissions, true), 0, r, ((byte[]) r).Length - 4, 4);
						
						
						// s5 turns on implicit content encoding in the encryptor, and s4 turns it
						// off.
						if (FSubfilterInt == 5)
						{
							enc.UseImplicitContentEncoding = true;
						}
						else
						{
							enc.UseImplicitContentEncoding = false;
						}
						
						int OutLen = 0;
						enc.EncryptBuffer(r, ref result, ref OutLen);
						SetLength(ref result, OutLen);
						
						int Res = enc.EncryptBuffer(r, ref result, ref OutLen);
						if (Res != 0)
						{
							throw new EElPDFPublicKeySecurityHandlerError(721208, Res, "Encryption failed (error {0})", Res);
						}
						SetLength(ref result, OutLen);
						
						(FRecipientGroups[i] as TElPDFPublicKeyRecipientGroup).SetRecipientBlob(result);
						int OldLen = ((byte[]) FRecipientBlob).Length;
						SetLength(ref FRecipientBlob, OldLen + OutLen);
						SBMove(result, 0, FRecipientBlob, OldLen, OutLen);
						
					}
				}
				finally
				{
					object tempobj = enc;
					FreeAndNil(ref tempobj);
					enc = (TElMessageEncryptor) tempobj;
					tempobj = mcs;
					FreeAndNil(ref tempobj);
					mcs = (TElMemoryCertStorage) tempobj;
				}
				
			}
			finally
			{
				ReleaseArray(ref result);
			}
			// These checks run only after the envelopes are built, so a failure here still leaves
			// FSeed and FRecipientBlob filled.
			if (StreamEncryptionAlgorithm != StringEncryptionAlgorithm)
			{
				throw new EElPDFPublicKeySecurityHandlerError(721203, "Unsupported feature");
			}
			if (StreamEncryptionAlgorithm != 28673 && StreamEncryptionAlgorithm != 28677 && StreamEncryptionAlgorithm != 28679)
			{
				throw new EElPDFPublicKeySecurityHandlerError(721159, "Unsupported algorithm: {0}", StreamEncryptionAlgorithm);
			}
			
			// 28679 gives 256-bit keys, and 28673 and 28677 give 128-bit keys.
			if (StreamEncryptionAlgorithm == 28679)
			{
				FLength = 256;
			}
			else
			{
				FLength = 128;
			}
		}
		
		
		/// <summary>
		/// Rebuilds the recipient groups from a Recipients array; a non-string item or a string
		/// that does not parse throws.
		/// </summary>
		protected internal void ExtractRecipients(TElPDFArray Recipients)
		{
			TElPKCS7Message msg = null;
			TElPDFPublicKeyRecipientGroup Grp = null;
			byte[] S = null;
			int OldLen = 0;
			
			ClearRecipientGroups();
			SetLength(ref FRecipientBlob, 0);
			
			try
			{
				for (int i = 0;i <= (int) (Recipients.Count - 1L); i++)
				{
					if (Recipients[i] is TElPDFString)
					{
						S = BytesOfString((Recipients[i] as TElPDFString).Str);
						OldLen = ((byte[]) FRecipientBlob).Length;
						SetLength(ref FRecipientBlob, OldLen + ((byte[]) S).Length);
						// Every string is appended, even ones that are not enveloped data, so
						// FRecipientBlob mirrors the array exactly as it is hashed.
						SBMove(S, 0, FRecipientBlob, OldLen, ((byte[]) S).Length);
						msg = new TElPKCS7Message();
						if (msg.LoadFromBufferChecked(S) == 0)
						{
							if (msg.ContentType == TSBPKCS7ContentType.ctEnvelopedData)
							{
								// The group keeps the message; messages of any other content type
								// are freed here.
								Grp = new TElPDFPublicKeyRecipientGroup(msg, this);
								FRecipientGroups.Add(Grp);
							}
							else
							{
								object tempobj = msg;
								FreeAndNil(ref tempobj);
								msg = (TElPKCS7Message) tempobj;
							}
						}
						else
						{
							throw new EElPDFPublicKeySecurityHandlerError(721187, "Invalid security handler information");
						}
					}
					else
					{
						throw new EElPDFPublicKeySecurityHandlerError(721187, "Invalid security handler information");
					}
				}
				//for
			}
			finally
			{
				ReleaseArray(ref S);
			}
		}
		
		protected internal override bool IsSignatureHandler()
		{
			
			return true;
		}
		
		protected internal override bool IsEncryptionHandler()
		{
			
			return true;
		}
		
		protected internal override void PreInitializeSigning(TElPDFFile F)
		{
			FPDFFile = F;
		}
		
		protected internal override void InitializeSigning(TElPDFFile F)
		{
			// Turns on digest mode, so the hash methods compute a digest instead of collecting raw
			// bytes.
			FCalcHash = true;
		}
		
		protected internal override void InitializeVerifying(TElPDFFile F)
		{
			
			// Also drops timestamps from earlier checks, since ValidateHashPKCS7Detached only adds
			// to the list.
			FCalcHash = true;
			ClearTimestamps();
			
		}
		
		/// <summary>
		/// Returns the handler to its unkeyed, unsigned state: groups, identifiers, timestamps, key
		/// flags and buffers are cleared, and SHA-1 and rsa_sha1 are restored.
		/// </summary>
		public override void Reset()
		{
			
			base.Reset();
			ClearTimestamps();
			ClearRecipientGroups();
			ClearCertIDs();
			FKeyDecrypted = false;
			FKeyCalculated = false;
			SetLength(ref FRecipientBlob, 0);
			SetLength(ref FStreamKey, 0);
			SetLength(ref FSeed, 0);
			SetLength(ref FSignature, 0);
			SetLength(ref FHashInput, 0);
			FSignatureType = TSBPDFPublicKeySignatureType.pstX509RSASHA1;
			FGenerating = false;
			FHashAlgorithm = 28929; //SB_ALGORITHM_DGST_SHA1
			
			object tempobj = FHashFunction;
			FreeAndNil(ref tempobj);
			FHashFunction = (TElHashFunction) tempobj;
			
			FLastValidationResult = 0;
		}
		
		public int AddRecipientGroup()
		{
			
			TElPDFPublicKeyRecipientGroup Grp = new TElPDFPublicKeyRecipientGroup();
			// Returns the new group's index in FRecipientGroups.
			return FRecipientGroups.Add(Grp);
		}
		
		public void RemoveRecipientGroup(int Index)
		{
			
			// Frees the group before removing it; an index out of range throws with the index in
			// the message.
			if (Index >= 0 && Index < FRecipientGroups.Count)
			{
				(FRecipientGroups[Index] as TElPDFPublicKeyRecipientGroup).Free();
				FRecipientGroups.RemoveAt(Index);
			}
			else
			{
				throw new EElPDFPublicKeySecurityHandlerError(720899, "Index out of bounds ({0})", Index);
			}
		}
		
		public void ClearRecipientGroups()
		{
			
			// Frees each group before clearing the list.
			for (int i = 0;i <= FRecipientGroups.Count - 1; i++)
			{
				(FRecipientGroups[i] as TElPDFPublicKeyRecipientGroup).Free();
				FRecipientGroups[i] = null;
			}
			FRecipientGroups.Clear();
		}
		
		public override string GetName()
		{
			
			// Used as the Filter name by SaveCustomEncryptionProps when CustomName is empty.
			return "MivaZo.SecureBlackbox";
		}
		
		public override string GetDescription()
		{
			
			return "Adobe PKCS#7 encryption";
		}
		
		/// <summary>
		/// For PKCS#7 types, searches FCertificates with the signer identifiers from the last
		/// verification, so ValidateHash must run first or null is returned; rsa_sha1 returns the
		/// first certificate.
		/// </summary>
		public virtual TElX509Certificate GetSignerCertificate()
		{
			
			TElX509Certificate result = null;
			TElPKCS7Issuer key = null;
			TElCertificateLookup lookup = null;
			int i = 0;
			int idx = 0;
			if (SignatureType != TSBPDFPublicKeySignatureType.pstX509RSASHA1)
			{
				lookup = new TElCertificateLookup(null);
				try
				{
					for (i = 0;i <= FCertIDs.Count - 1; i++)
					{
						key = FCertIDs[i] as TElPKCS7Issuer;
						lookup.Options = 3;
						// Looks up by subject key identifier when the identifier has one,
						// otherwise by issuer name and serial number; the first match wins.
						if (key.IssuerType == TSBPKCS7IssuerType.itSubjectKeyIdentifier)
						{
							lookup.SubjectKeyIdentifier = key.SubjectKeyIdentifier;
							lookup.Criteria = 128;
						}
						else
						{
							lookup.IssuerRDN.Assign(key.Issuer);
							lookup.SerialNumber = key.SerialNumber;
							lookup.Criteria = 1025;
						}
						idx = FCertificates.FindFirst(lookup);
						if (idx >= 0)
						{
							result = FCertificates.get_Certificates(idx);
							
							return result;
						}
					}
				}
				finally
				{
					object tempobj = lookup;
					FreeAndNil(ref tempobj);
					lookup = (TElCertificateLookup) tempobj;
				}
			}
			else if (FCertificates.Count > 0)
			{
				result = FCertificates.get_Certificates(0);
			}
			
			return result;
		}
		
		/// <summary>
		/// Read-only indexer over the recipient groups, using GetRecipientGroup without a range
		/// check.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("RecipientGroups")]
		public TElPDFPublicKeyRecipientGroup this[int Index]
		{
			get
			{
				return GetRecipientGroup(Index);
			}
			
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public TElPKCS7Issuer get_CertIDs(int Index)
		{
			return GetCertIDs(Index);
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public TElClientTSPInfo get_Timestamps(int Index)
		{
			return GetTimestamp(Index);
		}
		
		public int RecipientGroupCount
		{
			get
			{
				return GetRecipientGroupCount();
			}
		}
		
		public TElCustomCertStorage CertStorage
		{
			get
			{
				return FCertStorage;
			}
			set
			{
				FCertStorage = value;
			}
		}
		
		public TElMemoryCertStorage Certificates
		{
			get
			{
				return FCertificates;
			}
		}
		
		public TSBPDFPublicKeySignatureType SignatureType
		{
			get
			{
				return FSignatureType;
			}
			set
			{
				FSignatureType = value;
			}
		}
		
		public int HashAlgorithm
		{
			get
			{
				return FHashAlgorithm;
			}
			set
			{
				FHashAlgorithm = value;
			}
		}
		
		public bool Detached
		{
			get
			{
				return FDetached;
			}
			set
			{
				FDetached = value;
			}
		}
		
		public int CertIDCount
		{
			get
			{
				return GetCertIDCount();
			}
		}
		
		public int TimestampCount
		{
			get
			{
				return GetTimestampCount();
			}
		}
		
		public TElPDFPublicKeyRevocationInfo RevocationInfo
		{
			get
			{
				return FRevocationInfo;
			}
		}
		
		public int LastValidationResult
		{
			get
			{
				return FLastValidationResult;
			}
		}
		
		public byte[] SignatureContents
		{
			// Returns the internal array itself, so changes to it change FSignature.
			get
			{
				return FSignature;
			}
		}

		public override TElPDFSecurityHandler.MetaClass GetMetaClass()
		{
			return TElPDFPublicKeySecurityHandler.MetaClass.fInstance;
		}

		public TElCustomTSPClient TSPClient
		{
			get
			{
				return FTSPClient;
			}
			set
			{
				// Goes through SetTSPClient, which only stores the reference.
				SetTSPClient(value);
			}
		}
		
		public bool IgnoreTimestampFailure
		{
			get
			{
				return FIgnoreTimestampFailure;
			}
			set
			{
				FIgnoreTimestampFailure = value;
			}
		}
		/// <summary>
		/// Parses one certificate from a PDF string and adds it to FCertificates; the local
		/// certificate is freed in every case, and a parse failure propagates.
		/// </summary>
		private void LoadCert(TElPDFString CertStr)
		{
			TElX509Certificate Cert = new TElX509Certificate(null);
			try
			{
				byte[] arr = BytesOfString(CertStr.Str);
				try
				{
					Cert.LoadFromBufferChecked(arr, 0, arr.Length);
				}
				finally
				{
					ReleaseArray(ref arr);
				}
				FCertificates.AddChecked(Cert, true);
			}
			finally
			{
				object tempobj = Cert;
				FreeAndNil(ref tempobj);
				Cert = (TElX509Certificate) tempobj;
			}
		}
		/// <summary>
		/// When any revocation data is held, encodes it in the same shape DecodeRevocationInfo
		/// reads and adds it to the signer as a signed attribute; otherwise does nothing.
		/// </summary>
		private void DoBeforeMessageSigning(TElMessageSigner Signer)
		{
			TElASN1ConstrainedTag tag, revTag, respTag;
			TElASN1SimpleTag attrTag;
			byte[] arr = null;
			
			if (FRevocationInfo.CRLCount > 0 || FRevocationInfo.OCSPResponseCount > 0 || FRevocationInfo.OtherInfo.Count > 0)
			{
				try
				{
					tag = TElASN1ConstrainedTag.CreateInstance();
					try
					{
						tag.TagId = 48;
						int i = 0, j = 0, size = 0;
						// CRLS
						if (FRevocationInfo.CRLCount > 0)
						{
							revTag = (TElASN1ConstrainedTag) tag.GetField(tag.AddField(true));
							revTag.TagId = 160;
							revTag = (TElASN1ConstrainedTag) revTag.GetField(revTag.AddField(true));
							revTag.TagId = 48;
							for (i = 0; i <= FRevocationInfo.CRLCount - 1; i++)
							{
								j = 0;
								FRevocationInfo[i].SaveToBuffer(ref arr, ref j);
								SetLength(ref arr, j);
								
								// A CRL whose second save does not return 0 is left out.
								if (FRevocationInfo[i].SaveToBuffer(ref arr, ref j) == 0)
								{
									SetLength(ref arr, j);
									attrTag = (TElASN1SimpleTag) revTag.GetField(revTag.AddField(false));
									// Each item is already a complete encoded element, so the
									// wrapping tag writes no header of its own.
									attrTag.WriteHeader = false;
									attrTag.Content = CloneArray(arr);
								}
							}
							 //for
							
						}
						 //if

						// OCSPs
						if (FRevocationInfo.OCSPResponseCount > 0)
						{
							revTag = (TElASN1ConstrainedTag) tag.GetField(tag.AddField(true));
							revTag.TagId = 161;
							revTag = (TElASN1ConstrainedTag) revTag.GetField(revTag.AddField(true));
							revTag.TagId = 48;
							for (i = 0; i <= FRevocationInfo.OCSPResponseCount - 1; i++)
							{
								attrTag = (TElASN1SimpleTag) revTag.GetField(revTag.AddField(false));
								attrTag.WriteHeader = false;
								attrTag.Content = FRevocationInfo.get_OCSPResponses(i);
							}
							 //for
							
						}
						 //if

						// Other
						if (FRevocationInfo.OtherInfo.Count > 0)
						{
							revTag = (TElASN1ConstrainedTag) tag.GetField(tag.AddField(true));
							revTag.TagId = 162;
							revTag = (TElASN1ConstrainedTag) revTag.GetField(revTag.AddField(true));
							revTag.TagId = 48;
							for (i = 0; i <= FRevocationInfo.OtherInfo.Count - 1; i++)
							{
								respTag = (TElASN1ConstrainedTag) revTag.GetField(revTag.AddField(true));
								respTag.TagId = 48;
								attrTag = (TElASN1SimpleTag) respTag.GetField(respTag.AddField(false));
								attrTag.TagId = 6;
								attrTag.Content = FRevocationInfo.OtherInfo.get_OIDs(i);
								attrTag = (TElASN1SimpleTag) respTag.GetField(respTag.AddField(false));
								attrTag.TagId = 4;
								attrTag.Content = FRevocationInfo.OtherInfo.get_Values(i);
							}
							 //for
							
						}
						 //if

						size = 0;
						tag.SaveToBuffer(ref arr, ref size);
						SetLength(ref arr, size);
						
						tag.SaveToBuffer(ref arr, ref size);
						SetLength(ref arr, size);
					}
					finally
					{
						object tempobj = tag;
						FreeAndNil(ref tempobj);
						tag = (TElASN1ConstrainedTag) tempobj;
					}
					// Appends the attribute after any already present.
					Signer.AuthenticatedAttributes.Count = Signer.AuthenticatedAttributes.Count + 1;
					Signer.AuthenticatedAttributes.set_Attributes(Signer.AuthenticatedAttributes.Count - 1, (byte[]) __Global.SB_OID_ADBE_REVOCATION_INFO_ARCHIVAL);
					Signer.AuthenticatedAttributes.get_Values(Signer.AuthenticatedAttributes.Count - 1).Add(arr);
				}
				finally
				{
					ReleaseArray(ref arr);
				}
			}
		}
		
		/// <summary>
		/// Estimates the encoded revocation data: each item's size plus 8, plus 32 overall. Two
		/// 1000-byte CRLs and one 500-byte OCSP response give 1008 + 1008 + 508 + 32 = 2556; with
		/// no data the result is 0.
		/// </summary>
		private void DoAddRevocationInfo(ref int RevocationLen)
		{
			
			byte[] arr = null;
			int res = 0;
			
			if (FRevocationInfo.CRLCount > 0 || FRevocationInfo.OCSPResponseCount > 0 || FRevocationInfo.OtherInfo.Count > 0)
			{
				int i = 0;
				int j = 0;
				for (i = 0; i <= FRevocationInfo.CRLCount - 1; i++)
				{
					j = 0;
					FRevocationInfo[i].SaveToBuffer(ref arr, ref j);
					res += j + 8;
				}
				
				for (i = 0; i <= FRevocationInfo.OCSPResponseCount - 1; i++)
				{
					res += ((byte[]) FRevocationInfo.get_OCSPResponses(i)).Length + 8;
				}
				
				for (i = 0; i <= FRevocationInfo.OtherInfo.Count - 1; i++)
				{
					res += ((byte[]) FRevocationInfo.OtherInfo.get_OIDs(i)).Length + ((byte[]) FRevocationInfo.OtherInfo.get_Values(i)).Length + 8;
				}
				
				res += 32;
			}
			
			RevocationLen = res;
		}
		
		/// <summary>
		/// Decodes only the first revocation-info attribute that has a value.
		/// </summary>
		private void DoGetRevocationInfo(TElMessageVerifier Verifier)
		{
			byte[] arr = EmptyArray();
			for (int i = 0; i <= Verifier.Attributes.Count - 1; i++)
			{
				if (CompareContent(Verifier.Attributes.get_Attributes(i), __Global.SB_OID_ADBE_REVOCATION_INFO_ARCHIVAL) && Verifier.Attributes.get_Values(i).Count > 0)
				{
					arr = (byte[]) Verifier.Attributes.get_Values(i)[0];
					DecodeRevocationInfo(arr);
					break;
				}
			}
		}
		
		/// <summary>
		/// Replaces FCertIDs with copies of the verifier's signer identifiers; a copy that fails is
		/// freed and skipped unless DefaultExceptionHandler asks for a rethrow.
		/// </summary>
		private void DoGetCertIDs(TElMessageVerifier Verifier)
		{
			ClearCertIDs();
			TElPKCS7Issuer key;
			for (int i = 0; i <= Verifier.CertIDCount - 1; i++)
			{
				key = new TElPKCS7Issuer();
				try
				{
					key.Assign(Verifier.get_CertIDs(i));
					FCertIDs.Add(key);
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
					object tempobj = key;
					FreeAndNil(ref tempobj);
					key = (TElPKCS7Issuer) tempobj;
				}
			}
		}
		/// <summary>
		/// Factory type for the handler: one shared instance reports the actual type and creates
		/// new handlers, and the static constructor registers that instance.
		/// </summary>
		public new class MetaClass : TElPDFSecurityHandler.MetaClass
		{
			internal static readonly TElPDFPublicKeySecurityHandler.MetaClass fInstance = new MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(TElPDFPublicKeySecurityHandler);
				}
			}
			public static TElPDFPublicKeySecurityHandler.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			public override object @new()
			{
				return new TElPDFPublicKeySecurityHandler();
			}
		}
	}
}
