namespace SBCMS
{
	using SBCryptoProv;
	using SBCustomCertStorage;
	using SBSymmetricCrypto;
	using SBPublicKeyCrypto;
	using SBUtils;
	using SBX509;
	using SBPKCS7Utils;
	using SBPKCS7;
	using SBCMS;
	using SBTypes;
	using SBCustomCrypto;
	using SBAlgorithmIdentifier;
	using SBASN1Tree;
	using SBCRLStorage;
	using SBOCSPStorage;
	using static SBUtils.__Global;
	using static SBConstants.__Global;
	using static SBX509.__Global;
	using static SBRDN.__Global;
	using static SBASN1Tree.__Global;
	using static SBPKCS7.__Global;
	
	
	using System;
	
	// Represents a SignedAndEnvelopedData
	[PopulateAsyncMethods(true)]
	public class TElSignedAndEnvelopedCMSMessage : TElSignedCMSMessage
	{
	// protected:
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;
		protected internal TElCustomCertStorage FRecipients;
		protected internal int FAlgorithm;
		protected internal int FBitsInKey;
		protected internal bool FUseImplicitContentEncoding;
		protected internal bool FUseOAEP;
		protected internal bool FAlignEncryptedKey;
		protected internal byte[] FGOSTParamSet;
		
		/// <summary>
		/// Loading needs the content type to be signed-and-enveloped; any other type is rejected
		/// before any key work starts.
		/// </summary>
		protected internal override void AfterLoad()
		{
			TElX509Certificate Cert;
			TElPKCS7Recipient Recipient = null;
			byte[] Key = null;
			if (FMessage.ContentType != TSBPKCS7ContentType.ctSignedAndEnvelopedData) 
				throw new EElCMSError(9254, "No signed and enveloped data found");
			// Signature objects are built from the loaded signers first, so they exist even when
			// no recipient is configured and the content stays encrypted.
			SetupSignatureRefs();
			// With no recipient certificates the content is wrapped as it stands and no decryption
			// is attempted.
			if (FRecipients.Count == 0) 
			{
				if (FContent == null) 
					FContent = new TElCMSContent(FMessage.SignedAndEnvelopedData);
			}
			else 
			{
				// crti is the first certificate index the next search may use; after a failed key
				// recovery it moves one past the certificate that failed.
				int crti = 0;
				Recipient = null;
				TElSymmetricKeyMaterial contentKey = null;
				bool success = false;
				do 
				{
					Cert = FindRecipientCertificate(FMessage, ref Recipient, ref crti);
					if (Cert == null) 
						throw new EElCMSError(9253, "No recipients certificate found");
					// A plain byte key from DecryptKey is tried first; key material from
					// ImportEncryptedSymmetricKey is tried only when that fails for the same
					// certificate.
					if (!(DecryptKey(Cert, Recipient, ref Key))) 
						if (!(ImportEncryptedSymmetricKey(Cert, Recipient, FMessage, ref contentKey))) 
							crti++;
						else 
							success = true;
					else 
						success = true;
				}
				while (!(success || crti >= FRecipients.Count));
				// Reaching here without success means every candidate certificate failed, which
				// differs from the case above where no matching certificate exists at all.
				if (!(success)) 
					throw new EElCMSError(9250, "No decryption key found");
				try 
				{
					// Exactly one of Key and contentKey is normally set here, depending on which
					// recovery path succeeded.
					int Code = DecryptContentAndSignersDigest(Key, contentKey);
					if (Code != 0) 
						throw new EElCMSError(9267, "Error decryption content", Code);
				}
				finally 
				{
					// The imported key material belongs to this method and is freed even when
					// content decryption throws.
					if (contentKey != null) 
					{
						object obj = contentKey;
						FreeAndNil(ref obj);
						contentKey = (TElSymmetricKeyMaterial)obj;
					}
				}
			}
			// A message whose content has size zero is treated as detached.
			FDetached = FContent.Size == 0;
			FContentType = CloneArray(FMessage.SignedAndEnvelopedData.EncryptedContent.ContentType);
			FContentVersion = FMessage.SignedAndEnvelopedData.Version;
		}
		
		protected internal override void Reset()
		{
			// Existing signature objects are cleared before the base reset, which keeps them from
			// outliving the message they refer to.
			if (FSignatures != null) 
				ClearSignatures();
			base.Reset();
			// These three assignments run after base.Reset so the base defaults cannot overwrite
			// the signed-and-enveloped type, version 1 and the data content type.
			FMessage.ContentType = TSBPKCS7ContentType.ctSignedAndEnvelopedData;
			FMessage.SignedAndEnvelopedData.Version = 1;
			FMessage.SignedAndEnvelopedData.EncryptedContent.ContentType = (byte[]) SBConstants.__Global.SB_OID_PKCS7_DATA;
		}
		
		/// <summary>
		/// One signature object is added per signer in signer order; with zero signers nothing is
		/// added.
		/// </summary>
		protected internal override void SetupSignatureRefs()
		{
			TElCMSSignature Signature = null;
			{
				int stop = FMessage.SignedAndEnvelopedData.SignerCount - 1;
				int Index = 0;
				if (Index <= stop)
					do 
					{
						Signature = new TElCMSSignature(this, FMessage.SignedAndEnvelopedData.get_Signers(Index));
						FSignatures.Add(Signature);
						Index++;
					}
					while (Index <= stop);
			}
		}
		
		protected internal override TElMemoryCertStorage GetCertificates()
		{
			// Each of these getters returns null rather than throwing when the message or its
			// store is missing.
			TElMemoryCertStorage result = null;
			if ((FMessage != null) && ((FMessage.SignedAndEnvelopedData != null) && (FMessage.SignedAndEnvelopedData.Certificates != null))) 
				result = FMessage.SignedAndEnvelopedData.Certificates;
			return result;
		}
		
		protected internal override TElMemoryCRLStorage GetCRLs()
		{
			TElMemoryCRLStorage result = null;
			if ((FMessage != null) && ((FMessage.SignedAndEnvelopedData != null) && (FMessage.SignedAndEnvelopedData.CRLs != null))) 
				result = FMessage.SignedAndEnvelopedData.CRLs;
			return result;
		}
		
		protected internal override TElOCSPResponseStorage GetOCSPResponses()
		{
			TElOCSPResponseStorage result = null;
			if ((FMessage != null) && ((FMessage.SignedAndEnvelopedData != null) && (FMessage.SignedAndEnvelopedData.OCSPs != null))) 
				result = FMessage.SignedAndEnvelopedData.OCSPs;
			return result;
		}
		
		protected internal bool EncryptKey(byte[] Key, TElX509Certificate Certificate, ref byte[] EncryptedKey)
		{
			bool result;
			// Algorithm 12 always takes the OAEP path; algorithm 0 takes it only when UseOAEP is
			// set, and FillRecipient uses the same test so the identifier it writes matches the
			// encryption.
			if ((Certificate.PublicKeyAlgorithm == 12) || ((Certificate.PublicKeyAlgorithm == 0) && FUseOAEP))
			{
				result = EncryptRSAOAEP(Key, Certificate, ref EncryptedKey);
				return result;
			}
			if (Certificate.PublicKeyAlgorithm == 0)
			{
				result = EncryptRSA(Key, Certificate, ref EncryptedKey);
				return result;
			}
			// GOST R 34.10-2001 key transport: this tree holds no GOST key material, crypto or
			// algorithm identifier (its certificates never carry algorithm 24), so these branches
			// and the two GOST methods below stay out of the build (README).
#if SB_GOST_UNITS
			if (Certificate.PublicKeyAlgorithm == 24)
			{
				result = EncryptGOST2001(Key, Certificate, ref EncryptedKey);
				return result;
			}
#endif
			// Any other public key algorithm is unsupported and reports false instead of throwing.
			result = false;
			return result;
		}
		
		protected internal bool DecryptKey(TElX509Certificate Certificate, TElPKCS7Recipient Recipient, ref byte[] Key)
		{
			bool result;
			// The decryption path is chosen from the recipient's key encryption algorithm, not
			// from the certificate, so the sender's choice of OAEP decides it.
			int PKAIndex = GetPKAlgorithmByOID(Recipient.KeyEncryptionAlgorithm);
			if (PKAIndex == 0)
			{
				result = DecryptRSA(Certificate, Recipient, ref Key);
				return result;
			}
			if (PKAIndex == 12)
			{
				result = DecryptRSAOAEP(Certificate, Recipient, ref Key);
				return result;
			}
#if SB_GOST_UNITS
			if (PKAIndex == 24)
			{
				result = DecryptGOST2001(Certificate, Recipient, ref Key);
				return result;
			}
#endif
			result = false;
			return result;
		}
		
		/// <summary>
		/// Returns false with Key set to null when the handler does not rethrow; on success the
		/// caller owns and must free Key.
		/// </summary>
		protected internal bool ImportEncryptedSymmetricKey(TElX509Certificate Certificate, TElPKCS7Recipient Recipient, TElPKCS7Message Msg, ref TElSymmetricKeyMaterial Key)
		{
			TElPublicKeyCrypto Crypto = null;
			TElPublicKeyCryptoFactory Fac = null;
			byte[] ek = null;
			TElKeyMaterial kmat;
			bool result = false;
			try 
			{
				// The factory is freed as soon as the instance is created; the instance is used
				// after the factory is gone.
				Fac = new TElPublicKeyCryptoFactory(FCryptoProviderManager, null);
				try 
				{
					Crypto = Fac.CreateInstance(Recipient.KeyEncryptionAlgorithm);
				}
				finally 
				{
					object obj = Fac;
					FreeAndNil(ref obj);
					Fac = (TElPublicKeyCryptoFactory)obj;
				}
				try 
				{
					Crypto.KeyMaterial = Certificate.KeyMaterial;
					ek = CloneArray(Recipient.EncryptedKey);
					kmat = Crypto.DecryptKey(ek, 0, ek != null ? ek.Length : 0, Msg.SignedAndEnvelopedData.EncryptedContent.ContentEncryptionAlgorithm, Msg.SignedAndEnvelopedData.EncryptedContent.ContentEncryptionAlgorithmParams);
					// Key material that is not symmetric is turned into an exception so it goes
					// through the same handler as other failures.
					if (!(kmat is TElSymmetricKeyMaterial))
							throw (new ESecureBlackboxError(""));
					Key = (TElSymmetricKeyMaterial)(kmat as TElSymmetricKeyMaterial);
					result = true;
				}
				finally 
				{
					object obj = Crypto;
					FreeAndNil(ref obj);
					Crypto = (TElPublicKeyCrypto)obj;
				}
			}
			catch (Exception E) 
			{
				if (DefaultExceptionHandler(E)) 
					throw;
				Key = null;
			}
			return result;
		}
		
		/// <summary>
		/// With alignment on, a key shorter than the RSA modulus is left-padded with zeros to the
		/// modulus length. Example: 256-byte modulus and 255-byte key give offset 1 and one leading
		/// zero byte. Otherwise a copy is returned unchanged.
		/// </summary>
		protected internal byte[] AlignEncrypted(byte[] EK, TElX509Certificate Certificate)
		{
			byte[] result = null;
			// This path casts the key material to RSA, so it is only reached for RSA certificates;
			// the GOST branch of FillRecipient does not call it.
			if ((FAlignEncryptedKey) && ((EK != null ? EK.Length : 0) < (((TElRSAKeyMaterial)(Certificate.KeyMaterial as TElRSAKeyMaterial)).PublicModulus != null ? ((TElRSAKeyMaterial)(Certificate.KeyMaterial as TElRSAKeyMaterial)).PublicModulus.Length : 0))) 
			{
				byte[] buf = ((TElRSAKeyMaterial)(Certificate.KeyMaterial as TElRSAKeyMaterial)).PublicModulus;
				int modulusSize = buf != null ? buf.Length : 0;
				int offset = modulusSize - (EK != null ? EK.Length : 0);
				SetLength(ref result, modulusSize);
				FillChar(result, result != null ? result.Length : 0, 0, 0);
				SBMove(EK, 0, result, 0 + offset, EK != null ? EK.Length : 0);
			}
			else
				result = CloneArray(EK);
			return result;
		}
		
		/// <summary>
		/// Returns false, leaving the recipient partly filled, when the key algorithm is
		/// unsupported or the key cannot be encrypted.
		/// </summary>
		protected internal bool FillRecipient(TElPKCS7Recipient Recipient, TElX509Certificate Certificate, byte[] Key)
		{
			int i;
			int j;
			byte[] ek = null;
			byte[] serial_ = null;
			bool result = false;
			Recipient.Version = 0;
			// The serial number is taken in its original encoding so the recipient matches the
			// certificate byte for byte.
			serial_ = GetOriginalSerialNumber(Certificate);
			Recipient.Issuer.SerialNumber = serial_;
			// The count is set first so every set_ call below writes into an existing slot; OIDs,
			// values, tags and groups are copied per index.
			Recipient.Issuer.Issuer.Count = Certificate.IssuerRDN.Count;
			{
				int stop_1 = Certificate.IssuerRDN.Count - 1;
				i = 0;
				if (i <= stop_1)
					do 
					{
						Recipient.Issuer.Issuer.set_OIDs(i, CloneArray(Certificate.IssuerRDN.get_OIDs(i)));
						Recipient.Issuer.Issuer.set_Values(i, CloneArray(Certificate.IssuerRDN.get_Values(i)));
						Recipient.Issuer.Issuer.set_Tags(i, Certificate.IssuerRDN.get_Tags(i));
						Recipient.Issuer.Issuer.set_Groups(i, Certificate.IssuerRDN.get_Groups(i));
						i++;
					}
					while (i <= stop_1);
			}
			if ((Certificate.PublicKeyAlgorithm == 12) || ((Certificate.PublicKeyAlgorithm == 0) && FUseOAEP))
			{
				// The same hash is used for the OAEP digest and for MGF1: the certificate key's
				// hash, which the key transport below encrypts with.
				j = ((TElRSAKeyMaterial)(Certificate.KeyMaterial as TElRSAKeyMaterial)).HashAlgorithm;
				Recipient.KeyEncryptionAlgorithm = (byte[]) SB_OID_RSAOAEP;
				Recipient.KeyEncryptionAlgorithmParams = TElRSAKeyMaterial.WriteOAEPParams(j, j, "");
				if (!(EncryptKey(Key, Certificate, ref ek)))
					return result;
				Recipient.EncryptedKey = AlignEncrypted(ek, Certificate);
			}
			else if (Certificate.PublicKeyAlgorithm == 0)
			{
				Recipient.KeyEncryptionAlgorithm = GetOIDByPKAlgorithm(0);
				Recipient.KeyEncryptionAlgorithmParams = EmptyArray();
				if (!(EncryptKey(Key, Certificate, ref ek)))
					return result;
				Recipient.EncryptedKey = AlignEncrypted(ek, Certificate);
			}
#if SB_GOST_UNITS
			else if (Certificate.PublicKeyAlgorithm == 24)
			{
				Recipient.KeyEncryptionAlgorithmIdentifier = new TElGOST3410AlgorithmIdentifier();
				Recipient.KeyEncryptionAlgorithmIdentifier.Assign(Certificate.PublicKeyAlgorithmIdentifier);
				Recipient.KeyEncryptionAlgorithm = Recipient.KeyEncryptionAlgorithmIdentifier.AlgorithmOID;
				Recipient.KeyEncryptionAlgorithmParams = Recipient.KeyEncryptionAlgorithmIdentifier.WriteParameters();
				// An explicitly set GOST parameter set wins; only an empty one is filled from the
				// certificate, and the value then stays for later recipients.
				if ((FGOSTParamSet != null ? FGOSTParamSet.Length : 0) == 0) 
					FGOSTParamSet = ((TElGOST3410AlgorithmIdentifier)(Certificate.PublicKeyAlgorithmIdentifier as TElGOST3410AlgorithmIdentifier)).EncryptionParamSet;
				if (!(EncryptKey(Key, Certificate, ref ek)))
					return result;
				// The GOST result is already a complete encoded structure and is stored without
				// alignment.
				Recipient.EncryptedKey = ek;
			}
#endif
			else 
				return result;
			return true;
		}
		
		protected internal bool CertCorrespondsToIssuer(TElX509Certificate Cert, TElPKCS7Issuer Issuer)
		{
			bool result;
			// An RDN issuer needs both the issuer name and the serial number to match; a key
			// identifier issuer compares only the identifier; any other type never matches.
			if (Issuer.IssuerType == TSBPKCS7IssuerType.itIssuerAndSerialNumber)
			{
				if (CompareRDN(Cert.IssuerRDN, Issuer.Issuer))
					result = SerialNumberCorresponds(Cert, Issuer.SerialNumber);
				else
					result = false;
			}
			else if (Issuer.IssuerType == TSBPKCS7IssuerType.itSubjectKeyIdentifier)
				result = CompareContent(Issuer.SubjectKeyIdentifier, Cert.Extensions.SubjectKeyIdentifier.KeyIdentifier);
			else
				result = false;
			return result;
		}
		
		/// <summary>
		/// Returns the first recipient and certificate pair that matches, scanning recipients in
		/// order and, for each, certificates from CertIndex on; only certificates with a private
		/// key qualify. Returns null when none match.
		/// </summary>
		protected internal TElX509Certificate FindRecipientCertificate(TElPKCS7Message Msg, ref TElPKCS7Recipient Recipient, ref int CertIndex)
		{
			int i;
			int j;
			TElX509Certificate result = null;
			{
				int stop_1 = Msg.SignedAndEnvelopedData.RecipientCount - 1;
				i = 0;
				if (i <= stop_1)
					do 
					{
						{
							int stop = FRecipients.Count - 1;
							j = CertIndex;
							if (j <= stop)
								do 
								{
									if ((FRecipients.get_Certificates(j).PrivateKeyExists) && (CertCorrespondsToIssuer(FRecipients.get_Certificates(j), Msg.SignedAndEnvelopedData[i].Issuer))) 
									{
										result = FRecipients.get_Certificates(j);
										Recipient = Msg.SignedAndEnvelopedData[i];
										// CertIndex is written back so the caller can resume the
										// search after this certificate.
										CertIndex = j;
										return result;
									}
									j++;
								}
								while (j <= stop);
						}
						i++;
					}
					while (i <= stop_1);
			}
			return result;
		}
		
		/// <summary>
		/// The key length is looked up by the last byte of the identifier; a one-byte identifier
		/// uses that byte, and an empty one uses entry 0.
		/// </summary>
		protected internal uint GetRC2KeyLengthByIdentifier(byte[] Id)
		{
			uint result;
			if ((Id != null ? Id.Length : 0) > 1)
				result = (uint)(SBMessages.__Global.RC2Identifiers2KeyLength[Id[(Id != null ? Id.Length : 0) - 1]]);
			else
			{
				if ((Id != null ? Id.Length : 0) == 1)
					result = (uint)(SBMessages.__Global.RC2Identifiers2KeyLength[Id[0]]);
				else
					result = SBMessages.__Global.RC2Identifiers2KeyLength[0];
			}
			return result;
		}
		
		/// <summary>
		/// The parameters written here must match what readers expect for FAlgorithm: RC2-style
		/// parameters for 28676, an ASN.1 NULL for 28673, an IV and parameter set sequence for
		/// 28707, and an octet string holding the IV otherwise.
		/// </summary>
		protected internal void SetupAlgorithmParams(TElPKCS7SignedAndEnvelopedData EnvData, byte[] Key, byte[] IV)
		{
			TElASN1ConstrainedTag Params;
			TElASN1SimpleTag Tag;
			byte[] Out = null;
			if (FAlgorithm == 28676) 
				EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = SBMessages.TElMessageEncryptor.FillRC2Params(Key != null ? Key.Length : 0, IV);
			else if (FAlgorithm == 28673) 
				EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = BytesOfString("\x05\x00");
			else if (FAlgorithm == 28707) 
			{
				Params = TElASN1ConstrainedTag.CreateInstance();
				try 
				{
					Params.TagId = 0x30;
					Tag = (TElASN1SimpleTag)(Params.GetField(Params.AddField(false)));
					Tag.TagId = SB_ASN1_OCTETSTRING;
					Tag.Content = IV;
					Tag = (TElASN1SimpleTag)(Params.GetField(Params.AddField(false)));
					Tag.TagId = SB_ASN1_OBJECT;
					Tag.Content = FGOSTParamSet;
					int offset = 0;
					// The first save with a zero offset returns the required size; the buffer is
					// sized and the save repeated to fill it.
					Params.SaveToBuffer(ref Out, 0, ref offset);
					SetLength(ref Out, offset);
					Params.SaveToBuffer(ref Out, 0, ref offset);
					SetLength(ref Out, offset);
					EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = Out;
				}
				finally 
				{
					object obj = Params;
					FreeAndNil(ref obj);
					Params = (TElASN1ConstrainedTag)obj;
				}
			}
			else 
				EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = SBConcatArrays((byte) SB_ASN1_OCTETSTRING, (byte) (IV != null ? IV.Length : 0), IV);
		}
		
		protected internal bool EncryptRSA(byte[] Key, TElX509Certificate Certificate, ref byte[] EncryptedKey)
		{
			int CierSize;
			TElRSAPublicKeyCrypto Crypto = null;
			TElRSAKeyMaterial Key_ = null;
			bool result = false;
			try 
			{
				Crypto = new TElRSAPublicKeyCrypto(FCryptoProviderManager, null);
				try 
				{
					Key_ = new TElRSAKeyMaterial(FCryptoProviderManager, null);
					try 
					{
						// The certificate key is copied into owned key material so setting the
						// crypto type cannot change the certificate's key.
						Key_.Assign(Certificate.KeyMaterial);
						Crypto.KeyMaterial = Key_;
						Crypto.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
						CierSize = 0;
						// The first Encrypt call only reports the needed size in CierSize; the
						// second fills the buffer, and the final SetLength trims it to the size
						// actually written.
						Crypto.Encrypt(Key, 0, Key != null ? Key.Length : 0, ref EncryptedKey, 0, ref CierSize);
						SetLength(ref EncryptedKey, CierSize);
						Crypto.Encrypt(Key, 0, Key != null ? Key.Length : 0, ref EncryptedKey, 0, ref CierSize);
						SetLength(ref EncryptedKey, CierSize);
					}
					finally 
					{
						object obj = Key_;
						FreeAndNil(ref obj);
						Key_ = (TElRSAKeyMaterial)obj;
					}
				}
				finally 
				{
					object obj = Crypto;
					FreeAndNil(ref obj);
					Crypto = (TElRSAPublicKeyCrypto)obj;
				}
				result = true;
			}
			catch (Exception E) 
			{
				if (DefaultExceptionHandler(E)) 
					throw;
			}
			return result;
		}
		
		protected internal bool EncryptRSAOAEP(byte[] Key, TElX509Certificate Certificate, ref byte[] EncryptedKey)
		{
			int CierSize;
			TElRSAPublicKeyCrypto Crypto = null;
			TElRSAKeyMaterial Key_ = null;
			bool result = false;
			try 
			{
				Crypto = new TElRSAPublicKeyCrypto(FCryptoProviderManager, null);
				try 
				{
					Key_ = new TElRSAKeyMaterial(FCryptoProviderManager, null);
					try 
					{
						Key_.Assign(Certificate.KeyMaterial);
						Crypto.KeyMaterial = Key_;
						Crypto.CryptoType = TSBRSAPublicKeyCryptoType.rsapktOAEP;
						CierSize = 0;
						Crypto.Encrypt(Key, 0, Key != null ? Key.Length : 0, ref EncryptedKey, 0, ref CierSize);
						SetLength(ref EncryptedKey, CierSize);
						Crypto.Encrypt(Key, 0, Key != null ? Key.Length : 0, ref EncryptedKey, 0, ref CierSize);
						SetLength(ref EncryptedKey, CierSize);
					}
					finally 
					{
						object obj = Key_;
						FreeAndNil(ref obj);
						Key_ = (TElRSAKeyMaterial)obj;
					}
				}
				finally 
				{
					object obj = Crypto;
					FreeAndNil(ref obj);
					Crypto = (TElRSAPublicKeyCrypto)obj;
				}
				result = true;
			}
			catch (Exception E) 
			{
				if (DefaultExceptionHandler(E)) 
					throw;
			}
			return result;
		}
		
#if SB_GOST_UNITS
		/// <summary>
		/// Builds the encoded key transport structure: the encrypted key and its MAC, then the
		/// parameter set, the originator algorithm and public key, and the UKM. Returns false when
		/// encryption writes nothing or the generated public key is not 64 bytes.
		/// </summary>
		protected internal bool EncryptGOST2001(byte[] Key, TElX509Certificate Certificate, ref byte[] EncryptedKey)
		{
			bool result = false;
			int sz;
			byte[] cierKey = null;
			byte[] CEK_MAC = null;
			byte[] UKM = null;
			byte[] pubKey = null;
			TElGOST2001KeyMaterial Key_ = null;
			TElGOST2001PublicKeyCrypto Crypto = null;
			TElASN1ConstrainedTag ASN, Tag;
			TElASN1SimpleTag ASNst;
			byte[] bitstring = null;
			try 
			{
				Key_ = new TElGOST2001KeyMaterial();
				Crypto = new TElGOST2001PublicKeyCrypto();
				try 
				{
					Key_.ParamSet = ((TElGOST2001KeyMaterial)(Certificate.KeyMaterial as TElGOST2001KeyMaterial)).ParamSet;
					Key_.DigestParamSet = ((TElGOST2001KeyMaterial)(Certificate.KeyMaterial as TElGOST2001KeyMaterial)).DigestParamSet;
					Key_.EncryptionParamSet = ((TElGOST2001KeyMaterial)(Certificate.KeyMaterial as TElGOST2001KeyMaterial)).EncryptionParamSet;
					// A fresh key pair is generated on the certificate's parameter sets, so both
					// sides use the same curve and encryption parameters.
					Key_.Generate();
					Crypto.KeyMaterial = Key_;
					sz = 64;
					SetLength(ref pubKey, sz);
					((TElGOST2001KeyMaterial)(Certificate.KeyMaterial as TElGOST2001KeyMaterial)).SavePublic(ref pubKey, 0, ref sz);
					Crypto.EphemeralKey = pubKey;
					sz = 0;
					Crypto.Encrypt(Key, 0, Key != null ? Key.Length : 0, ref cierKey, 0, ref sz);
					SetLength(ref cierKey, sz);
					Crypto.Encrypt(Key, 0, Key != null ? Key.Length : 0, ref cierKey, 0, ref sz);
					SetLength(ref cierKey, sz);
					if (sz == 0)
						return result;
					CEK_MAC = Crypto.CEKMAC;
					UKM = Crypto.UKM;
					sz = 64;
					SetLength(ref pubKey, sz);
					Key_.SavePublic(ref pubKey, 0, ref sz);
					// The decoder requires a 64-byte public key, so any other size is refused here
					// rather than producing an unreadable message.
					if (sz != 64)
						return result;
				}
				finally 
				{
					object obj = Key_;
					FreeAndNil(ref obj);
					Key_ = (TElGOST2001KeyMaterial)obj;
					obj = Crypto;
					FreeAndNil(ref obj);
					Crypto = (TElGOST2001PublicKeyCrypto)obj;
				}
				// Key material and crypto are freed by now; only the byte arrays copied out of
				// them are used below.
				ASN = TElASN1ConstrainedTag.CreateInstance();
				try 
				{
					ASN.TagId = 0x30;
					Tag = (TElASN1ConstrainedTag)(ASN.GetField(ASN.AddField(true)));
					Tag.TagId = 0x30;
					ASNst = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
					ASNst.TagId = SB_ASN1_OCTETSTRING;
					ASNst.Content = cierKey;
					ASNst = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
					ASNst.TagId = SB_ASN1_OCTETSTRING;
					ASNst.Content = CEK_MAC;
					Tag = (TElASN1ConstrainedTag)(ASN.GetField(ASN.AddField(true)));
					Tag.TagId = 0xA0;
					ASNst = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
					ASNst.TagId = SB_ASN1_OBJECT;
					ASNst.Content = ((TElGOST2001KeyMaterial)(Certificate.KeyMaterial as TElGOST2001KeyMaterial)).EncryptionParamSet;
					TElASN1ConstrainedTag tmp1;
					tmp1 = (TElASN1ConstrainedTag)(Tag.GetField(Tag.AddField(true)));
					tmp1.TagId = 0xA0;
					tmp1.AddField(true);
					Certificate.PublicKeyAlgorithmIdentifier.SaveToTag((TElASN1ConstrainedTag)(tmp1.GetField(0)));
					ASNst = (TElASN1SimpleTag)(tmp1.GetField(tmp1.AddField(false)));
					ASNst.TagId = SB_ASN1_BITSTRING;
					// The bit string content is 0, then 4 and the key length, then the key, which
					// is a zero unused-bits byte followed by an octet string. For a 64-byte key
					// this is 67 bytes beginning 00 04 40.
					SetLength(ref bitstring, (pubKey != null ? pubKey.Length : 0) + 3);
					SBMove(pubKey, 0, bitstring, 3, pubKey != null ? pubKey.Length : 0);
					bitstring[0] = 0;
					bitstring[1] = 4;
					bitstring[2] = (byte)(pubKey != null ? pubKey.Length : 0);
					ASNst.Content = bitstring;
					ASNst = (TElASN1SimpleTag)(Tag.GetField(Tag.AddField(false)));
					ASNst.TagId = SB_ASN1_OCTETSTRING;
					ASNst.Content = CloneArray(UKM);
					sz = 0;
					ASN.SaveToBuffer(ref EncryptedKey, 0, ref sz);
					SetLength(ref EncryptedKey, sz);
					ASN.SaveToBuffer(ref EncryptedKey, 0, ref sz);
					SetLength(ref EncryptedKey, sz);
					result = true;
				}
				finally 
				{
					object obj = ASN;
					FreeAndNil(ref obj);
					ASN = (TElASN1ConstrainedTag)obj;
				}
			}
			finally 
			{
				// The temporary key arrays are released on every exit path, including early
				// returns.
				SBUtils.__Global.ReleaseArrays(ref cierKey, ref UKM, ref CEK_MAC, ref pubKey, ref bitstring);
			}
			return result;
		}
#endif
		
		protected internal void SetGOSTParamSet(byte[] V)
		{
			FGOSTParamSet = CloneArray(V);
		}
		
		/// <summary>
		/// Decryption uses the default crypto type of a new RSA crypto, unlike the OAEP path, which
		/// sets it explicitly.
		/// </summary>
		protected internal bool DecryptRSA(TElX509Certificate Certificate, TElPKCS7Recipient Recipient, ref byte[] Key)
		{
			int dummy;
			TElRSAPublicKeyCrypto Crypto = null;
			TElRSAKeyMaterial Key_ = null;
			byte[] ek;
			bool result = false;
			try 
			{
				Crypto = new TElRSAPublicKeyCrypto(FCryptoProviderManager, null);
				try 
				{
					Key_ = new TElRSAKeyMaterial(FCryptoProviderManager, null);
					try 
					{
						Key_.Assign(Certificate.KeyMaterial);
						Crypto.KeyMaterial = Key_;
						ek = CloneArray(Recipient.EncryptedKey);
						dummy = 0;
						// The first Decrypt call reports the needed size; the second writes the
						// key, which is then trimmed to the written length.
						Crypto.Decrypt(ek, 0, ek != null ? ek.Length : 0, ref Key, 0, ref dummy);
						SetLength(ref Key, dummy);
						Crypto.Decrypt(ek, 0, ek != null ? ek.Length : 0, ref Key, 0, ref dummy);
						SetLength(ref Key, dummy);
						result = true;
					}
					finally 
					{
						object obj = Key_;
						FreeAndNil(ref obj);
						Key_ = (TElRSAKeyMaterial)obj;
					}
				}
				finally 
				{
					object obj = Crypto;
					FreeAndNil(ref obj);
					Crypto = (TElRSAPublicKeyCrypto)obj;
				}
			}
			catch (Exception E) 
			{
				if (DefaultExceptionHandler(E)) 
					throw;
			}
			return result;
		}
		
		protected internal bool DecryptRSAOAEP(TElX509Certificate Certificate, TElPKCS7Recipient Recipient, ref byte[] Key)
		{
			int dummy;
			TElRSAPublicKeyCrypto Crypto = null;
			TElRSAKeyMaterial Key_ = null;
			byte[] ek;
			int hash = 0, mgfHash = 0;
			string label = "";
			bool result;
			try 
			{
				Crypto = new TElRSAPublicKeyCrypto(FCryptoProviderManager, null);
				try 
				{
					Key_ = new TElRSAKeyMaterial(FCryptoProviderManager, null);
					try 
					{
						Key_.Assign(Certificate.KeyMaterial);
						// OAEP hash settings come from the recipient's algorithm parameters when
						// present; otherwise the certificate key's own settings stay in force.
						if (TElRSAKeyMaterial.ReadOAEPParams(Recipient.KeyEncryptionAlgorithmParams, 0, Recipient.KeyEncryptionAlgorithmParams != null ? Recipient.KeyEncryptionAlgorithmParams.Length : 0, ref hash, ref mgfHash, ref label))
							Key_.HashAlgorithm = hash;
						Crypto.KeyMaterial = Key_;
						Crypto.CryptoType = TSBRSAPublicKeyCryptoType.rsapktOAEP;
						ek = CloneArray(Recipient.EncryptedKey);
						dummy = 0;
						Crypto.Decrypt(ek, 0, ek != null ? ek.Length : 0, ref Key, 0, ref dummy);
						SetLength(ref Key, dummy);
						Crypto.Decrypt(ek, 0, ek != null ? ek.Length : 0, ref Key, 0, ref dummy);
						SetLength(ref Key, dummy);
						result = true;
					}
					finally 
					{
						object obj = Key_;
						FreeAndNil(ref obj);
						Key_ = (TElRSAKeyMaterial)obj;
					}
				}
				finally 
				{
					object obj = Crypto;
					FreeAndNil(ref obj);
					Crypto = (TElRSAPublicKeyCrypto)obj;
				}
			}
			catch (Exception E) 
			{
				if (DefaultExceptionHandler(E)) 
					throw;
				result = false;
			}
			return result;
		}
		
#if SB_GOST_UNITS
		/// <summary>
		/// Parses the structure built by EncryptGOST2001 and returns false on any shape mismatch
		/// instead of throwing.
		/// </summary>
		protected internal bool DecryptGOST2001(TElX509Certificate Certificate, TElPKCS7Recipient Recipient, ref byte[] Key)
		{
			TElASN1ConstrainedTag ASN, Tag, Params;
			byte[] ek, cierKey, CEK_MAC, UKM, pubKey;
			TElAlgorithmIdentifier paramsT;
			TElGOST3410AlgorithmIdentifier paramsC;
			TElGOST3410AlgorithmIdentifier @params;
			TElGOST2001PublicKeyCrypto Crypto;
			int o = 0;
			bool result = false;
			ek = CloneArray(Recipient.EncryptedKey);
			ASN = TElASN1ConstrainedTag.CreateInstance();
			try 
			{
				if (ASN.LoadFromBufferSingle(ek, 0, ek != null ? ek.Length : 0) >= 0)
				{
					if ((ASN.Count != 1) || (ASN.GetField(0).CheckType(0x30, true) == false)) 
						return result;
					Tag = (TElASN1ConstrainedTag)(ASN.GetField(0));
					if ((Tag.Count != 2) || ((Tag.GetField(0).CheckType(0x30, true) == false) || (Tag.GetField(1).CheckType(0xA0, true) == false))) 
						return result;
					Tag = (TElASN1ConstrainedTag)(Tag.GetField(0));
					// The inner sequence may hold two or three fields; only the first two, the
					// encrypted key and its MAC, are read.
					if ((Tag.Count < 2) || (Tag.Count > 3) || (Tag.GetField(0).CheckType(SB_ASN1_OCTETSTRING, false) == false)) 
						return result;
					cierKey = ((TElASN1SimpleTag)(Tag.GetField(0))).Content;
					if (Tag.GetField(1).CheckType(SB_ASN1_OCTETSTRING, false) == false) 
						return result;
					CEK_MAC = ((TElASN1SimpleTag)(Tag.GetField(1))).Content;
					Tag = (TElASN1ConstrainedTag)(((TElASN1ConstrainedTag)(ASN.GetField(0))).GetField(1));
					if ((Tag.Count != 3) || Tag.GetField(0).CheckType(SB_ASN1_OBJECT, false) == false) 
						return result;
					if (Tag.GetField(2).CheckType(SB_ASN1_OCTETSTRING, false) == false) 
						return result;
					UKM = ((TElASN1SimpleTag)(Tag.GetField(2))).Content;
					if (Tag.GetField(1).CheckType(0xA0, true) == false)
						return result;
					Params = (TElASN1ConstrainedTag)(((TElASN1ConstrainedTag)(((TElASN1ConstrainedTag)(ASN.GetField(0))).GetField(1))).GetField(1));
					if ((Params.Count != 2) || (Params.GetField(0).CheckType(0x30, true) == false) || (Params.GetField(1).CheckType(SB_ASN1_BITSTRING, false) == false)) 
						return result;
					paramsT = TElAlgorithmIdentifier.CreateFromTag((TElASN1ConstrainedTag)(Params.GetField(0)));
					if (paramsT == null) 
						return result;
					try 
					{
						if (!(paramsT is TElGOST3410AlgorithmIdentifier)) 
							return result;
						paramsC = paramsT as TElGOST3410AlgorithmIdentifier;
						@params = (TElGOST3410AlgorithmIdentifier)(Recipient.KeyEncryptionAlgorithmIdentifier as TElGOST3410AlgorithmIdentifier);
						// The originator's parameter sets must equal the recipient's key
						// encryption parameters, otherwise the shared key would not agree.
						if (!(CompareContent(paramsC.PublicKeyParamSet, @params.PublicKeyParamSet) && CompareContent(paramsC.EncryptionParamSet, @params.EncryptionParamSet) && CompareContent(paramsC.DigestParamSet, @params.DigestParamSet))) 
							return result;
					}
					finally 
					{
						object obj = paramsT;
						FreeAndNil(ref obj);
						paramsT = (TElAlgorithmIdentifier)obj;
					}
					// This reverses the bit string wrapping used when encoding, and the key must
					// then be exactly 64 bytes.
					pubKey = TrimZeros(((TElASN1SimpleTag)(Params.GetField(1))).Content);
					pubKey = SBASN1Tree.__Global.ASN1ReadSimpleValue(pubKey, ref o);
					if ((pubKey != null ? pubKey.Length : 0) != 64) 
						return result;
					Crypto = new TElGOST2001PublicKeyCrypto();
					try 
					{
						Crypto.KeyMaterial = Certificate.KeyMaterial;
						Crypto.EphemeralKey = pubKey;
						Crypto.UKM = UKM;
						Crypto.CEKMAC = CEK_MAC;
						o = 0;
						Crypto.Decrypt(cierKey, 0, cierKey != null ? cierKey.Length : 0, ref Key, 0, ref o);
						SetLength(ref Key, o);
						Crypto.Decrypt(cierKey, 0, cierKey != null ? cierKey.Length : 0, ref Key, 0, ref o);
						SetLength(ref Key, o);
						// Success requires a non-empty key; a zero-length result counts as
						// failure.
						result = o > 0;
					}
					finally 
					{
						object obj = Crypto;
						FreeAndNil(ref obj);
						Crypto = (TElGOST2001PublicKeyCrypto)obj;
					}
				}
			}
			finally 
			{
				object obj = ASN;
				FreeAndNil(ref obj);
				ASN = (TElASN1ConstrainedTag)obj;
			}
			return result;
		}
#endif
		
		/// <summary>
		/// Expects the content algorithm parameters to be one sequence of an octet string IV and an
		/// object identifier parameter set, as written by SetupAlgorithmParams.
		/// </summary>
		protected internal bool ExtractGOSTKeyParameters(TElPKCS7EncryptedContent Content, ref byte[] ParamSet, ref byte[] IV)
		{
			TElASN1ConstrainedTag Params, Tag;
			bool result = false;
			Params = TElASN1ConstrainedTag.CreateInstance();
			try 
			{
				if (!(Params.LoadFromBuffer(Content.ContentEncryptionAlgorithmParams)))
					return result;
				if ((Params.Count != 1) || (Params.GetField(0).IsConstrained == false)) 
					return result;
				Tag = (TElASN1ConstrainedTag)(Params.GetField(0));
				if ((Tag.Count != 2) || (Tag.GetField(0).CheckType(SB_ASN1_OCTETSTRING, false) == false) || (Tag.GetField(1).CheckType(SB_ASN1_OBJECT, false) == false)) 
					return result;
				IV = ((TElASN1SimpleTag)(Tag.GetField(0))).Content;
				ParamSet = ((TElASN1SimpleTag)(Tag.GetField(1))).Content;
				result = true;
			}
			finally 
			{
				object obj = Params;
				FreeAndNil(ref obj);
				Params = (TElASN1ConstrainedTag)obj;
			}
			return result;
		}
		
		/// <summary>
		/// Both buffers must be sized by the caller; they are filled completely with random bytes.
		/// </summary>
		protected internal void GenerateContentKey(ref byte[] KeyBuffer, ref byte[] IVBuffer)
		{
			int i;
			bool oddness;
			int j;
			SBRandom.__Global.SBRndGenerate(KeyBuffer, 0, KeyBuffer != null ? KeyBuffer.Length : 0);
			SBRandom.__Global.SBRndGenerate(IVBuffer, 0, IVBuffer != null ? IVBuffer.Length : 0);
			// For these two algorithms each key byte is forced to odd parity by flipping its
			// lowest bit when the count of set bits is even. Example: 0x03 has two set bits and
			// becomes 0x02; 0x02 has one and is kept.
			if (FAlgorithm == 28675 || FAlgorithm == 28674) 
			{
				{
					int stop_1 = (KeyBuffer != null ? KeyBuffer.Length : 0) - 1;
					i = 0;
					if (i <= stop_1)
						do 
						{
							oddness = false;
							{
								int stop = 7;
								j = 0;
								if (j <= stop)
									do 
									{
										if ((KeyBuffer[i] & (1 << j)) > 0) 
											oddness = !(oddness);
										j++;
									}
									while (j <= stop);
							}
							if (!(oddness)) 
								KeyBuffer[i] = (byte)(KeyBuffer[i] ^ 1);
							i++;
						}
						while (i <= stop_1);
				}
			}
		}
		
		protected internal bool EncryptContent(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key, byte[] IV)
		{
			TElSymmetricCryptoFactory Fac = null;
			TElSymmetricCrypto Crypto = null;
			TElSymmetricKeyMaterial Key_ = null;
			bool result = true;
			try 
			{
				Fac = new TElSymmetricCryptoFactory();
				try 
				{
					Fac.CryptoProviderManager = FCryptoProviderManager;
					// Algorithm 28673 runs without a block mode and all others use CBC, matching
					// the NULL parameters written for it.
					Crypto = Fac.CreateInstance(FAlgorithm, (FAlgorithm == 28673) ? TSBSymmetricCryptoMode.cmDefault : TSBSymmetricCryptoMode.cmCBC);
				}
				finally 
				{
					object obj = Fac;
					FreeAndNil(ref obj);
					Fac = (TElSymmetricCryptoFactory)obj;
				}
				// A null instance means the algorithm is unsupported and the call returns false.
				if (Crypto != null) 
				{
					try 
					{
						Key_ = new TElSymmetricKeyMaterial(null);
						try 
						{
							Key_.Key = Key;
							Key_.IV = IV;
							Crypto.KeyMaterial = Key_;
							// PKCS#5 padding means the output is always longer than the input, by
							// one to a full block.
							Crypto.Padding = TSBSymmetricCipherPadding.cpPKCS5;
							Crypto.Encrypt(InBuffer, 0, InBuffer != null ? InBuffer.Length : 0, ref OutBuffer, 0, ref OutSize);
						}
						finally 
						{
							object obj = Key_;
							FreeAndNil(ref obj);
							Key_ = (TElSymmetricKeyMaterial)obj;
						}
					}
					finally 
					{
						object obj = Crypto;
						FreeAndNil(ref obj);
						Crypto = (TElSymmetricCrypto)obj;
					}
				}
				else 
					result = false;
			}
			catch (Exception E) 
			{
				if (DefaultExceptionHandler(E)) 
					throw;
				result = false;
			}
			return result;
		}
		
		/// <summary>
		/// The storage is only referenced; the destructor frees whatever is held then, including a
		/// storage passed in here.
		/// </summary>
		protected internal void SetRecipients(TElCustomCertStorage Value)
		{
			FRecipients = Value;
		}
		
		protected internal void SetCryptoProviderManager(TElCustomCryptoProviderManager Value)
		{
			FCryptoProviderManager = Value;
		}
		
		/// <summary>
		/// Signs and envelopes (PKCS#7 section 11.1): a fresh content key goes to each recipient,
		/// each signature is made over the plain content and its encrypted digest is encrypted
		/// again with the content key, and the content is encrypted.
		/// </summary>
		protected internal override void BeforeSave()
		{
			TElPKCS7SignedAndEnvelopedData EnvData = FMessage.SignedAndEnvelopedData;
			byte[] Key = null, IV = null, Data = null;
			int KeyLen = 0, IVLen = 0, Size;
			FMessage.ContentType = TSBPKCS7ContentType.ctSignedAndEnvelopedData;
			EnvData.Version = 1;
			if ((FAlgorithm == 28676) || (FAlgorithm == 28673))
			{
				KeyLen = (FBitsInKey > 0 ? FBitsInKey : 128) >> 3;
				IVLen = FAlgorithm == 28676 ? 8 : 0;
			}
			else if (!new TElSymmetricCryptoFactory().GetDefaultKeyAndBlockLengths(FAlgorithm, ref KeyLen, ref IVLen))
				throw new EElCMSError("Unsupported algorithm: " + FAlgorithm.ToString());
			SetLength(ref Key, KeyLen);
			SetLength(ref IV, IVLen);
			GenerateContentKey(ref Key, ref IV);
			while (EnvData.RecipientCount > 0)
				EnvData.RemoveRecipient(0);
			for (int i = 0; i < FRecipients.Count; i++)
			{
				int Index = EnvData.AddRecipient();
				if (!FillRecipient(EnvData[Index], FRecipients.get_Certificates(i), Key))
					EnvData.RemoveRecipient(Index);
			}
			if (EnvData.RecipientCount == 0)
				throw new EElCMSError(9253, "No recipients certificate found");
			while (EnvData.SignerCount > 0)
				EnvData.RemoveSigner(0);
			for (int i = 0; i < SignatureCount; i++)
			{
				this[i].BeforeSave();
				TElPKCS7Signer Signer = EnvData.get_Signers(EnvData.AddSigner());
				Signer.Assign(this[i].FPKCS7Signer);
				byte[] Digest = Signer.EncryptedDigest;
				Size = (Digest != null ? Digest.Length : 0) + 2 * IVLen + 16;
				SetLength(ref Data, Size);
				if (!EncryptContent(Digest, ref Data, ref Size, Key, IV))
					throw new EElCMSError("Failed to encrypt the signer's digest");
				Signer.EncryptedDigest = CloneBuffer(Data, 0, Size);
			}
			if (FMessage.SignedData.Certificates.Count > 0)
				FMessage.SignedData.Certificates.ExportTo(EnvData.Certificates);
			byte[] Plain = Content.ReadAll();
			Size = Plain.Length + 2 * IVLen + 16;
			SetLength(ref Data, Size);
			if (!EncryptContent(Plain, ref Data, ref Size, Key, IV))
				throw new EElCMSError("Failed to encrypt the content");
			EnvData.EncryptedContent.ContentType = FContentType;
			EnvData.EncryptedContent.ContentEncryptionAlgorithm = GetOIDByAlgorithm(FAlgorithm);
			EnvData.EncryptedContent.UseImplicitContentEncoding = FUseImplicitContentEncoding;
			SetupAlgorithmParams(EnvData, Key, IV);
			EnvData.EncryptedContent.EncryptedContent = CloneBuffer(Data, 0, Size);
		}

		/// <summary>
		/// Decrypts the content into FContent and each signer's encrypted digest in place, with
		/// the content key (Key, or the key material a crypto provider imported) and the IV of
		/// the content algorithm's parameters. 0 on success, else an error code.
		/// </summary>
		protected internal int DecryptContentAndSignersDigest(byte[] Key, TElSymmetricKeyMaterial KeyMaterial)
		{
			TElPKCS7EncryptedContent Enc = FMessage.SignedAndEnvelopedData.EncryptedContent;
			int Alg = GetAlgorithmByOID(Enc.ContentEncryptionAlgorithm, false);
			byte[] Params = Enc.ContentEncryptionAlgorithmParams;
			byte[] Plain;
			try
			{
				TElSymmetricKeyMaterial Material = KeyMaterial;
				if (Material == null)
				{
					Material = new TElSymmetricKeyMaterial(null);
					Material.Key = Key;
					// the IV ends the parameters: the OCTET STRING, or RC2's SEQUENCE {version, IV}
					int KeyLen = 0, IVLen = 0;
					if (Alg != 28673)
						new TElSymmetricCryptoFactory().GetDefaultKeyAndBlockLengths(Alg, ref KeyLen, ref IVLen);
					if ((Params != null ? Params.Length : 0) < IVLen)
						return 9268;
					Material.IV = CloneBuffer(Params, Params.Length - IVLen, IVLen);
				}
				Plain = DecryptWith(Alg, Material, Enc.EncryptedContent);
				for (int i = 0; i < SignatureCount; i++)
					this[i].FPKCS7Signer.EncryptedDigest = DecryptWith(Alg, Material, this[i].FPKCS7Signer.EncryptedDigest);
			}
			catch (Exception E)
			{
				if (DefaultExceptionHandler(E))
					throw;
				return 9267;
			}
			FContent = new TElCMSContent();
			FContent.Init(Plain, 0, Plain.Length);
			return 0;
		}

		byte[] DecryptWith(int Alg, TElSymmetricKeyMaterial Material, byte[] Data)
		{
			TElSymmetricCryptoFactory Fac = new TElSymmetricCryptoFactory();
			Fac.CryptoProviderManager = FCryptoProviderManager;
			TElSymmetricCrypto Crypto = Fac.CreateInstance(Alg, (Alg == 28673) ? TSBSymmetricCryptoMode.cmDefault : TSBSymmetricCryptoMode.cmCBC);
			if (Crypto == null)
				throw new EElCMSError("Unsupported algorithm: " + Alg.ToString());
			Crypto.KeyMaterial = Material;
			Crypto.Padding = TSBSymmetricCipherPadding.cpPKCS5;
			byte[] Out = null;
			int Size = 0;
			Crypto.Decrypt(Data, 0, Data.Length, ref Out, 0, ref Size);
			SetLength(ref Out, Size);
			Crypto.Decrypt(Data, 0, Data.Length, ref Out, 0, ref Size);
			SetLength(ref Out, Size);
			return Out;
		}

	// public:
		public TElSignedAndEnvelopedCMSMessage() : base()
		{
			FRecipients = new TElMemoryCertStorage(null);
			// The default content algorithm is one of the two that get the parity adjustment in
			// GenerateContentKey.
			FAlgorithm = 28675;
			FUseImplicitContentEncoding = false;
			FUseOAEP = false;
			FAlignEncryptedKey = false;
		}
		
		public override void Destroy()
		{
			object obj = FRecipients;
			FreeAndNil(ref obj);
			FRecipients = null;
			base.Destroy();
		}
		
		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}
			set
			{
				SetCryptoProviderManager(value);
			}
		}
		
		public TElCustomCertStorage Recipients
		{
			get
			{
				return FRecipients;
			}
			set
			{
				SetRecipients(value);
			}
		}
		
		public int Algorithm
		{
			get
			{
				return FAlgorithm;
			}
			set
			{
				FAlgorithm = value;
			}
		}
		
		public int BitsInKey
		{
			get
			{
				return FBitsInKey;
			}
			set
			{
				FBitsInKey = value;
			}
		}
		
		public bool UseImplicitContentEncoding
		{
			get
			{
				return FUseImplicitContentEncoding;
			}
			set
			{
				FUseImplicitContentEncoding = value;
			}
		}
		
		public bool UseOAEP
		{
			get
			{
				return FUseOAEP;
			}
			set
			{
				FUseOAEP = value;
			}
		}
		
		public bool AlignEncryptedKey
		{
			get
			{
				return FAlignEncryptedKey;
			}
			set
			{
				FAlignEncryptedKey = value;
			}
		}
	}
}
