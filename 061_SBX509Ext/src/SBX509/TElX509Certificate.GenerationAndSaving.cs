/*
 * Creates, signs and exports an X.509 certificate. Generation gets a key pair in one of three
 * ways: made fresh, taken from a PKCS#10 request, or finished asynchronously through BeginGenerate
 * and EndGenerate. It then picks the signer (the CA copy in FCACert or the certificate's own key)
 * and writes DER while FGenerate is set, the flag under which SaveToStream builds and signs a new
 * structure. Those bytes are then loaded back through ReadCertificateFromASN. The Save methods
 * export the stored DER (FPData, FAllSize) or the private key as raw, PEM, PKCS#12, PKCS#7,
 * Microsoft blob or PVK data, often in two calls: one to learn the size, one to fill. Validate
 * checks a self-signed signature.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using SBCryptoProv;

using SBRDN;
using SBPublicKeyCrypto;
using SBX509Ext;
using SBPKCS12;
using SBPKCS10;
using SBPKCS7;
using SBPEM;
using SBMSKeyBlob;
using SBASN1Tree;
using SBASN1;
using SBUtils;
using SBPKIAsync;
using static SBUtils.__Global;
using static SBConstants.__Global;

namespace SBX509
{
	public partial class TElX509Certificate : System.ComponentModel.Component
	{
		/// <summary>
		/// Forces a self-signed certificate even when a CA is set: FCAAvailable is cleared for the
		/// Generate call and its earlier value is put back afterwards.
		/// </summary>
		public void CAGenerate(int Algorithm, int DWordsInEncryptKey)
		{
			bool Temp = false;

			Temp = FCAAvailable;
			FCAAvailable = false;
			this.Generate(Algorithm, DWordsInEncryptKey);
			FCAAvailable = Temp;
		}

		/// <summary>
		/// Issues Certificate from a PKCS#10 request and signs it with this certificate, which acts
		/// as the CA. This certificate must hold a private key, and the request signature must
		/// verify. Any earlier content of Certificate is cleared.
		/// </summary>
		/// <summary>
		/// The key algorithm that a signature or key algorithm code stands for: RSA (0) for the
		/// RSA signature codes, DSA (4) for DSA with SHA-1 (5), the code itself otherwise.
		/// </summary>
		static int KeyAlgorithmOf(int Algorithm)
		{
			// Example: 9 maps to 0 and 5 maps to 4, while 11, 12 and 6 are returned unchanged.
			// Callers that treat 11 and 12 like 0 test for them themselves. The mapping is
			// idempotent, so applying it to its own result gives the same code.
			switch (Algorithm)
			{
				case 1: case 2: case 3: case 7: case 8: case 9: case 10: case 13:
					return 0;
				case 5:
					return 4;
				default:
					return Algorithm;
			}
		}

		/// <summary>
		/// Builds and signs the certificate from its properties (subject, validity, serial number,
		/// extensions). A new key pair of DWordsInEncryptKey 32-bit words is made for Algorithm,
		/// except when the key came from a request or from BeginGenerate. Without a CA the
		/// certificate is self-signed; with one, the CA's key signs it and the CA's subject is the
		/// issuer. Algorithm may be a signature algorithm (SHA-256 with RSA, ...) or a key
		/// algorithm, which signs with SHA-1 (RSA, DSA).
		/// </summary>
		public void Generate(int Algorithm, int DWordsInEncryptKey)
		{
			CheckLicenseKey();
			GenerateCertificate(Algorithm, DWordsInEncryptKey);
		}

		/// <summary>
		/// Generate's work after its licence check.
		/// </summary>
		internal void GenerateCertificate(int Algorithm, int DWordsInEncryptKey)
		{
			int SigAlgorithm;
			// After EndGenerate, FPreserveKeyMaterial means the key pair is already in place and
			// the signature code stored by BeginGenerate is reused, so Algorithm and
			// DWordsInEncryptKey are not read on that path. For a request, Generate(Request, ...)
			// has already loaded the public key, so only the codes are set here.
			if (FPreserveKeyMaterial)
				SigAlgorithm = FGenSignatureAlgorithm;
			else if (FGeneratingFromRequest)
			{
				FGenEncryptAlgorithm = KeyAlgorithmOf(Algorithm);
				SigAlgorithm = Algorithm;
			}
			else
			{
				FGenEncryptAlgorithm = KeyAlgorithmOf(Algorithm);
				SigAlgorithm = Algorithm;
				// Key families 0, 11 and 12 go to GenerateRSA with the dword count itself, while
				// DSA and DH receive it shifted left by 5 (times 32). For example, 32 dwords pass
				// 1024 to GenerateDSA.
				if ((FGenEncryptAlgorithm == 0) || (FGenEncryptAlgorithm == 11) || (FGenEncryptAlgorithm == 12))
					GenerateRSA(DWordsInEncryptKey);
				else if (FGenEncryptAlgorithm == 4)
					GenerateDSA(DWordsInEncryptKey << 5);
				else if (FGenEncryptAlgorithm == 6)
					GenerateDH(DWordsInEncryptKey << 5);
				else
					__Global.RaiseX509Error(__Global.SB_X509_ERROR_UNSUPPORTED_ALGORITHM);
			}
			// Set on every path, so the public key algorithm written into the to-be-signed data
			// matches the key family chosen above.
			FtbsCertificate.FSubjectPublicKeyInfo.FPublicKeyAlgorithm = FGenEncryptAlgorithm;
			// Key is the subject's pair; in the self-signed branch it is also the signing key, and
			// it is restored as FKeyMaterial at the end.
			TElPublicKeyMaterial Key = FKeyMaterial;
			if (FCAAvailable && (FCACert != null))
			{
				// The CA copy must carry a private key because its key material becomes
				// FSigningKey.
				if (!FCACert.PrivateKeyExists)
					__Global.RaiseX509Error(__Global.SB_X509_ERROR_NO_PRIVATE_KEY);
				FSigningKey = FCACert.KeyMaterial;
				FIssuerRDN.Assign(FCACert.SubjectRDN);
				int CAKey = KeyAlgorithmOf(FCACertType);
				// The requested code is replaced by FCACertType when it is a bare key code equal
				// to the CA's family, when its family differs from the CA's, or when exactly one
				// of it and the CA's public key algorithm is 11. Example: with FCACertType 3
				// (family 0), a request of 9 is kept (family 0, not equal to 0, neither is 11),
				// but a request of 5 (family 4) becomes 3.
				if ((SigAlgorithm == CAKey) || (KeyAlgorithmOf(SigAlgorithm) != CAKey) || (SigAlgorithm == 11) != (FCACert.PublicKeyAlgorithm == 11))
					SigAlgorithm = FCACertType;
			}
			else
			{
				FSigningKey = Key;
				FIssuerRDN.Assign(FSubjectRDN);
				// Self-signed: the issuer name and FNewIssuer mirror the subject.
				FNewIssuer = FNewSubject;
			}
			// Bare key codes turn into a signature code: 0 becomes 3 and 4 becomes 5, which
			// KeyAlgorithmOf maps back to 0 and 4.
			if (SigAlgorithm == 0)
				SigAlgorithm = 3;
			else if (SigAlgorithm == 4)
				SigAlgorithm = 5;
			// Signing needs the private half. Codes 6 and 12 are refused as signature codes, so a
			// self-signed certificate for a key of family 6 always stops here.
			if ((FSigningKey == null) || !FSigningKey.SecretKey || (SigAlgorithm == 6) || (SigAlgorithm == 12))
				__Global.RaiseX509Error(__Global.SB_X509_ERROR_NO_PRIVATE_KEY);
			FGenSignatureAlgorithm = SigAlgorithm;
			FSignatureAlgorithmInt = SigAlgorithm;
			if ((FtbsCertificate.FSerialNumber == null) || (FtbsCertificate.FSerialNumber.Length == 0))
			{
				byte[] Serial = new byte[8];
				SBRandom.__Global.SBRndGenerate(Serial, 0, Serial.Length);
				// An 8-byte random serial is made only when none was set. Clearing the top bit
				// keeps the DER INTEGER positive, and setting bit 0 keeps the first byte non-zero.
				// For example, a first byte of 0x80 becomes 0x01 and 0xFE becomes 0x7F.
				Serial[0] = (byte)((Serial[0] & 0x7F) | 0x01);
				FtbsCertificate.FSerialNumber = Serial;
			}
			byte[] Der = null;
			int Size = 0;
			// The first InternalSaveToBuffer call reports the needed Size; the second fills a
			// buffer of exactly that size. FGenerate is the flag SaveToStream checks to build and
			// sign fresh DER instead of writing FPData, and the finally clears it even if signing
			// throws.
			FGenerate = true;
			try
			{
				InternalSaveToBuffer(ref Der, ref Size);
				Der = new byte[Size];
				InternalSaveToBuffer(ref Der, ref Size);
			}
			finally
			{
				FGenerate = false;
			}
			// Reading the new certificate back sets every property from its bytes; the key pair
			// (with its private half) is kept in place of the public key read from them.
			FKeyMaterial = null;
			// The old parsed state and extensions are dropped, then FPData and FAllSize take the
			// new DER. The offset and size are reset to 0 before ReadCertificateFromASN parses it.
			ClearData();
			FCertificateExtensions.ClearExtensions();
			FAllSize = Size;
			FPData = Der;
			FCertificateOffset = 0;
			FCertificateSize = 0;
			ReadCertificateFromASN();
			if (FKeyMaterial != null)
				FKeyMaterial.Dispose();
			FKeyMaterial = Key;
		}

		public void Generate(TElCertificateRequest Request, TElX509Certificate Certificate)
		{
			CheckLicenseKey();

			if (!this.PrivateKeyExists)
				throw new EElCertificateException("Private key not found");

			if (Certificate == null)
				throw new EElCertificateException("Invalid pointer");

			if (!Request.ValidateSignature())
				throw new EElCertificateException("Invalid request signature");

			// Certificate is cleared and gets this certificate as its CA. CAAvailable makes
			// GenerateCertificate sign with that copy and take its subject as issuer.
			Certificate.ClearData();
			Certificate.SetCACertificate(this);
			Certificate.CAAvailable = true;

			// Count is sized first, then the OID, value and tag of each request subject entry are
			// set by index.
			Certificate.SubjectRDN.Count = Request.Subject.Count;
			int i = 0;

            while (i <= Request.Subject.Count - 1)
			{
				Certificate.SubjectRDN.set_OIDs(i, CloneBuffer(Request.Subject.get_OIDs(i)));
				Certificate.SubjectRDN.set_Values(i, CloneBuffer(Request.Subject.get_Values(i)));
				Certificate.SubjectRDN.set_Tags(i, Request.Subject.get_Tags(i));

				i++;
			}

			if ((Request.PublicKeyAlgorithm == 0) ||
				(Request.PublicKeyAlgorithm == 11) ||
				(Request.PublicKeyAlgorithm == 12))
			{
				// GetRSAParams is called twice: with null arrays to get the sizes, then again
				// after SetLength to fill them.
				byte[] modulus = null;
				byte[] exponent = null;
				int modulusSize = 0;
				int exponentSize = 0;
				Request.GetRSAParams(ref modulus, ref modulusSize, ref exponent, ref exponentSize);
				SetLength(ref modulus, modulusSize);
				SetLength(ref exponent, exponentSize);
				Request.GetRSAParams(ref modulus, ref modulusSize, ref exponent, ref exponentSize);
				// Only a public key comes from the request, so the CA key set above is the one
				// that signs.
				Certificate.FKeyMaterial = new TElRSAKeyMaterial(Certificate.CryptoProvider);
				((TElRSAKeyMaterial)Certificate.FKeyMaterial).LoadPublic(modulus, 0, modulusSize, exponent, 0, exponentSize);
			}
			else
				if (Request.PublicKeyAlgorithm == 4)
				{
					byte[] P = null;
					byte[] Q = null;
					byte[] G = null;
					byte[] Y = null;
					int ps = 0;
					int qs = 0;
					int gs = 0;
					int ys = 0;
					Request.GetDSAParams(ref P, ref ps, ref Q, ref qs, ref G, ref gs, ref Y, ref ys);
					SetLength(ref P, ps);
					SetLength(ref Q, qs);
					SetLength(ref G, gs);
					SetLength(ref Y, ys);
					Request.GetDSAParams(ref P, ref ps, ref Q, ref qs, ref G, ref gs, ref Y, ref ys);
					Certificate.FKeyMaterial = new TElDSAKeyMaterial(Certificate.CryptoProvider);
					((TElDSAKeyMaterial)Certificate.FKeyMaterial).ImportPublicKey(P, 0, ps, Q, 0, qs, G, 0, gs, Y, 0, ys);
				}
				else
					throw new EElCertificateException("Unknown algorithm");

			// FGeneratingFromRequest makes GenerateCertificate keep this key instead of making
			// one, so the key size 16 is not used. Each accepted request code (0, 4, 11, 12) is a
			// key code, so the CA rule in GenerateCertificate always picks the CA's FCACertType as
			// the signature code.
			Certificate.FGeneratingFromRequest = true;
            Certificate.Generate(Request.PublicKeyAlgorithm, 16);
		}
		/// <summary>
		/// Issues this certificate from Parent, which must have a private key. Signature codes are
		/// reduced to key codes with the same mapping as KeyAlgorithmOf, so a fresh key of that
		/// family is made and the parent's FCACertType always becomes the signature code.
		/// </summary>
		public void Generate(TElX509Certificate Parent, int Algorithm, int DWordsInEncryptKey)
		{
			CheckLicenseKey();

			if (!Parent.PrivateKeyExists)
				__Global.RaiseX509Error(20483);

			this.SetCACertificate(Parent);
			this.CAAvailable = true;
			int Temp = Algorithm; 
			if (Temp == 1
				||  Temp == 2
				||	Temp == 3
				||	Temp == 7
				||	Temp == 8
				||	Temp == 9
				||	Temp == 10
				||	Temp == 13)
			{
				Algorithm = 0;
			}
			else
				if (Temp == 5)
				{
					Algorithm = 4;
				};

			// FParent is set only for the duration of the Generate call.
			FParent = Parent;
			this.Generate(Algorithm, DWordsInEncryptKey);
			FParent = null;
		}
		/// <summary>
		/// Starts key generation on the global async calculator and keeps the token; no certificate
		/// is built until EndGenerate. The requested code is kept in FGenSignatureAlgorithm, which
		/// EndGenerate's Generate call reuses, and its key family goes to FGenEncryptAlgorithm.
		/// </summary>
		public void BeginGenerate(int Algorithm, int DWordsInEncryptKey)
		{
			bool tmp2;
			int tmp3;
			int tmp4;
			int tmp5;
			FGenSignatureAlgorithm = Algorithm;
			tmp2 = FGenSignatureAlgorithm == 1 || FGenSignatureAlgorithm == 2 || FGenSignatureAlgorithm == 3 || FGenSignatureAlgorithm == 7 || FGenSignatureAlgorithm == 8 || FGenSignatureAlgorithm == 9 || FGenSignatureAlgorithm == 10 || FGenSignatureAlgorithm == 13;
			if (tmp2) 
			{
				FGenEncryptAlgorithm = 0;
			}
			else
			{
				if (FGenSignatureAlgorithm == 5)
					FGenEncryptAlgorithm = 4;
				else
					FGenEncryptAlgorithm = Algorithm;
			}
			// Both RSA and DSA receive dwords times 32 here (32 gives 1024), unlike
			// GenerateCertificate, which hands GenerateRSA the dword count. Family 6 is not
			// accepted.
			tmp3 = DWordsInEncryptKey * 32;
			tmp4 = FGenEncryptAlgorithm;
			tmp5 = tmp4;
			if (tmp5 == 0 || tmp5 == 11 || tmp5 == 12)
			{
				FGenerationToken = SBPKIAsync.__Global.GetGlobalAsyncCalculator().BeginRSAGeneration(tmp3);
			}
			else if (tmp5 == 4)
			{
				FGenerationToken = SBPKIAsync.__Global.GetGlobalAsyncCalculator().BeginDSAGeneration(tmp3);
			}
			else
				throw new EX509Error("Invalid public key algorithm");
		}

		public void BeginGenerate(TElX509Certificate Parent, int Algorithm, int DWordsInEncryptKey)
		{
			bool tmpIf1;
			int cpk;
			byte[] cp = null;
			int tmp4;
			int tmp5;
			int tmp6;
			CheckLicenseKey();

			// The CA is loaded from Parent's DER plus its exported key bytes rather than cloned.
			// The key is fetched with the two-call size pattern, and a parent without a private
			// key or with zero exported bytes raises the same error as Generate(Parent, ...).
			tmpIf1 = true;
			if (Parent.PrivateKeyExists)
			{
				cpk = 0;
				Parent.SaveKeyToBuffer(ref cp, ref cpk);
				SetLength(ref cp, cpk);
				Parent.SaveKeyToBuffer(ref cp, ref cpk);
				SetLength(ref cp, cpk);
				if (cpk == 0)
					tmpIf1 = false;
			}
			else
				tmpIf1 = false;

			if (!tmpIf1)
				__Global.RaiseX509Error(20483);
			SetCACertificate(Parent.CertificateBinary);
			SetCAPrivateKey(cp);
			CAAvailable = true;
			tmp4 = Algorithm; 
			tmp5 = tmp4;
			tmp6 = tmp5;
			if (tmp6 == 1 || tmp6 == 2 || tmp6 == 3 || tmp6 == 7 || tmp6 == 8 || tmp6 == 9 || tmp6 == 10 || tmp6 == 13)
			{
				Algorithm = 0;
			}
			else
			
			if (tmp6 == 5)
			{
				Algorithm = 4;
			};
			// FParent stays set until EndGenerate clears it.
			FParent = Parent;
			this.BeginGenerate(Algorithm, DWordsInEncryptKey);
		}

		public void EndGenerate()
		{
			// Only valid after BeginGenerate, while a token is pending.
			if (FGenerationToken == null)
				throw new EX509Error("Certificate is not being generated (use BeginGenerate() method)");

			try
			{
				int tmp1;
				int tmp2;
				tmp1 = FGenEncryptAlgorithm;
				tmp2 = tmp1;
				// RSAGenerateDone or DSAGenerateDone is chosen by the key family recorded in
				// BeginGenerate. The finally frees and nulls the token even if finishing throws,
				// so later calls see nothing pending.
				if (tmp2 == 0 || tmp2 == 11 || tmp2 == 12)
				{
					RSAGenerateDone();
				}
				else
				if (tmp2 == 4)
				{
					DSAGenerateDone();
				}
				else
					throw new EX509Error("Invalid public key algorithm");
			}
			finally
			{
				if (FGenerationToken != null) 
				{
				object Obj = FGenerationToken;	FreeAndNil(ref Obj);	FGenerationToken = Obj as TElPublicKeyComputationToken;
				}
			}

			// FPreserveKeyMaterial tells GenerateCertificate to keep the finished key and reuse
			// FGenSignatureAlgorithm; the -1 and 0 arguments are not read on that path.
			FPreserveKeyMaterial = true;
			try
			{
				this.Generate(-1, 0);
			}
			finally
			{
				FPreserveKeyMaterial = false;
			}

			// Clears the parent recorded by BeginGenerate(Parent, ...) once the certificate is
			// built.
			FParent = null;
		}

		public void CancelGeneration()
		{
			// Throws when nothing is pending. Otherwise the token is cancelled and then freed in
			// finally, even if Cancel throws, so a new BeginGenerate can start.
			if (FGenerationToken != null)
			{
				try
				{
					FGenerationToken.Cancel();
				}
				finally
				{
					if (FGenerationToken != null) 
					{
					object Obj = FGenerationToken;	FreeAndNil(ref Obj);	FGenerationToken = Obj as TElPublicKeyComputationToken;
					}
				}
			}
			else
				throw new EX509Error("Certificate is not being generated (use BeginGenerate() method)");
		}

		public bool AsyncOperationFinished()
		{
			// Returns false when nothing is pending, so "never started" looks the same as "still
			// running".
			return (FGenerationToken != null &&
				FGenerationToken.Finished);
		}

		public bool SaveToBuffer(out byte[] Buffer)
		{
			// Copies the stored DER (the first FAllSize bytes of FPData) without rebuilding it,
			// and always returns true.
			Buffer = null;
			SetLength(ref Buffer, FAllSize);
			Move(FPData, 0, Buffer, 0, FAllSize);

			return true;
		}

		public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			bool Result;

			Result = true;
			// If Size is too small, Size receives FAllSize, false is returned and Buffer is
			// untouched. Example: Size 0 on a 900-byte certificate gives false with Size 900.
			// Otherwise Buffer must already hold FAllSize bytes.
			if (Size < FAllSize)
			{
				Size = FAllSize;
				Result = false;
				return Result;
			}

			Size = FAllSize;
			Move(FPData, 0, Buffer, 0, FAllSize);
			return Result;
		}

		public bool SaveKeyToBuffer(out byte[] Buffer)
		{
			bool Result = true;
			int Size = 0;
			Buffer = null;
			// The first call, with Size 0, learns the length; the buffer is then sized and filled.
			// With no key, Size stays 0 and both calls return false.
			SaveKeyToBuffer(ref Buffer, ref Size);
			SetLength(ref Buffer, Size);
			Result = SaveKeyToBuffer(ref Buffer, ref Size);
			return Result;
		}

		public bool SaveKeyToBuffer(ref byte[] Buffer, ref int Size)
		{
			bool Result = false;

			try
			{

				if (FKeyMaterial != null)
				{
					int Sz;
					byte[] Probe = null;

					Sz = 0;
					// SaveSecret into a null Probe with Sz 0 reports the secret length. The real
					// write happens only when the caller's Size is large enough, and Size is then
					// set to that length. Any exception becomes a false result.
					FKeyMaterial.SaveSecret(ref Probe, 0, ref Sz);
					if (Sz <= Size)
					{
						FKeyMaterial.SaveSecret(ref Buffer, 0, ref Sz);
						Result = true;
					}
					else
						Result = false;
					Size = Sz;
				}
				else
					Result = false;
			}
			catch
			{
				Result = false;
			}
			return Result;
		}


		public bool SaveToBufferPEM(out byte[] Buffer, string PassPhrase)
		{
			bool Result;

			// Makes a single Encode call with a null Buffer and Size -1, with no size retry.
			int Size = -1;
			Buffer = null;
			Result = SaveToBufferPEM(ref Buffer, ref Size, PassPhrase);
			return Result;
		}

		public bool SaveToBufferPEM(ref byte[] Buffer, ref int Size, string PassPhrase)
		{
			bool Result;

			byte[] Data = null;
			int Sz;
			bool bEncrypt;
			int bufSize;

			// The stored DER is wrapped with the CERTIFICATE label, and a non-empty PassPhrase
			// turns on encryption. Size goes in as Buffer's capacity and comes back as Encode sets
			// it.
			SetLength(ref Data, FAllSize);
			Sz = FAllSize;
			this.SaveToBuffer(ref Data, ref Sz);
			bEncrypt = (PassPhrase != null) && (PassPhrase.Length > 0);
			bufSize = Size;
			Result = SBPEM.__Global.Encode(Data, ref Buffer, ref bufSize, "CERTIFICATE", bEncrypt, PassPhrase);
			Size = bufSize;

			return Result;
		}

		public bool SaveKeyToBufferPEM(out byte[] Buffer, string PassPhrase)
		{
			bool Result;

			byte[] Data = null;
			bool bEncrypt;
			string Label;
			this.SaveKeyToBuffer(out Data);
			bEncrypt = (PassPhrase != null) && (PassPhrase.Length > 0);
			// The label follows the subject key code: 0 gives RSA, 4 gives DSA, 6 gives DH, and
			// any other code gives the generic label. Unlike the ref overload, 11 and 12 get the
			// generic label here.
			if (FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 0)
			{
				Label = "RSA PRIVATE KEY";
			}
			else
				if (FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 4)
				{
					Label = "DSA PRIVATE KEY";
				}
				else
					if (FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 6)
					{
						Label = "DH PRIVATE KEY";
					}
					else
					{
						Label = "PRIVATE KEY";
					}
			int tmpLen = -1;
			Buffer = null;
			Result = SBPEM.__Global.Encode(Data, ref Buffer, ref tmpLen, Label, bEncrypt, PassPhrase);
			return Result;
		}

		public bool SaveKeyToBufferPEM(ref byte[] Buffer, ref int Size, string PassPhrase)
		{
			bool Result;

			byte[] Data = null;
			bool bEncrypt;
			int bufSize;
			string Label;
			int Len;

			// Two-call fetch of the key. Zero key bytes return false with Size 0 before any
			// encoding.
			Len = 0;
			SetLength(ref Data, 0);
			this.SaveKeyToBuffer(ref Data, ref Len);
			SetLength(ref Data, Len);
			this.SaveKeyToBuffer(ref Data, ref Len);
			if (Len == 0)
			{
				Size = 0;
				Result = false;
				return Result;
			}
			bEncrypt = (PassPhrase != null) && (PassPhrase.Length > 0);
			bufSize = Size;
			// Codes 0, 11 and 12 share the RSA label, the same grouping GenerateCertificate uses
			// for GenerateRSA.
			if ((FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 0) ||
				(FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 11) ||
				(FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 12))
			{
				Label = "RSA PRIVATE KEY";
			}
			else
				if (FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 4)
				{
					Label = "DSA PRIVATE KEY";
				}
				else
					if (FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 6)
					{
						Label = "DH PRIVATE KEY";
					}
					else
					{
						Label = "PRIVATE KEY";
					}
			Result = SBPEM.__Global.Encode(Data, ref Buffer, ref bufSize, Label, bEncrypt, PassPhrase);
			Size = bufSize;

			return Result;
		}

		public int SaveToBufferPFX(out byte[] Buffer, string Password, int KeyEncryptionAlgorithm, int CertEncryptionAlgorithm)
		{
			int Result;

			int Size = 0;
			Buffer = null;
			// Tries a 4096-byte buffer with Size 0 first. On 7956, the code the StartIndex
			// overload itself returns for a too-small buffer, the buffer is resized to the
			// reported Size and the save is repeated. On 0 the buffer is trimmed to Size.
			SetLength(ref Buffer, 4096);
			Result = SaveToBufferPFX(ref Buffer, ref Size, Password, KeyEncryptionAlgorithm, CertEncryptionAlgorithm);
			if (Result == 7956)
			{
				SetLength(ref Buffer, Size);
				Result = SaveToBufferPFX(ref Buffer, ref Size, Password, KeyEncryptionAlgorithm, CertEncryptionAlgorithm);
			}
			else
				if (Result == 0)
					SetLength(ref Buffer, Size);

			return Result;
		}

		public int SaveToBufferPFX(ref byte[] Buffer, ref int Size, string Password, int KeyEncryptionAlgorithm, int CertEncryptionAlgorithm)
		{
			int Result;

			TElPKCS12Message pfx = null;

			pfx = new TElPKCS12Message();
			try
			{
				// The PKCS#12 message holds this certificate, uses 2048 iterations and the given
				// algorithms and password, and is freed in finally. Its SaveToBuffer code is
				// returned as is.
				pfx.Iterations = 2048;
				pfx.KeyEncryptionAlgorithm = KeyEncryptionAlgorithm;
				pfx.CertEncryptionAlgorithm = CertEncryptionAlgorithm;
				pfx.Password = Password;
				pfx.Certificates.Add(this, true);
				Result = pfx.SaveToBuffer(ref Buffer, ref Size);
			}
			finally
			{
				object Obj = pfx;	FreeAndNil(ref Obj);	pfx = Obj as TElPKCS12Message;
			}
			return Result;
		}

		public int SaveToBufferPFX(ref byte[] Buffer, int StartIndex, ref int Size, string Password)
		{
			int Result;

			byte[] LocalBuffer;

			// Always uses the pair 29187/29189, the same pair SaveToStreamPFX(Stream, string)
			// uses, then copies to Buffer at StartIndex. If the result exceeds Size, Size gets the
			// needed length and 7956 is returned. Buffer must hold StartIndex + Size bytes.
			Result = SaveToBufferPFX(out LocalBuffer, Password, 29187, 29189);

            if (Result == 0)
			{
				if ((LocalBuffer != null ? LocalBuffer.Length : 0) > Size)
				{
					Size = (LocalBuffer != null ? LocalBuffer.Length : 0);
					Result = 7956;
				}
				else
				{
					Size = (LocalBuffer != null ? LocalBuffer.Length : 0);
					Move(LocalBuffer, 0, Buffer, StartIndex, Size);
				}
			}
			return Result;
		}

		public int SaveToBufferSPC(out byte[] Buffer)
		{
			int Result;

			int Size = 0;

			Buffer = null;
			// The result of the first, sizing call is ignored; only the second call's result is
			// returned.
			SaveToBufferSPC(ref Buffer, ref Size);
			SetLength(ref Buffer, Size);
			Result = SaveToBufferSPC(ref Buffer, ref Size);
			SetLength(ref Buffer, Size);

			return Result;
		}

		public int SaveToBufferSPC(ref byte[] Buffer, ref int Size)
		{
			int Result = 0;

			TElPKCS7Message Msg = null;
			Msg = new TElPKCS7Message();
			try
			{
				// Packs this certificate alone into a version-1 signed-data message; no signer is
				// added here. Returns 20487 when the message's SaveToBuffer returns false,
				// otherwise 0.
				Msg.ContentType = TSBPKCS7ContentType.ctSignedData;
				Msg.SignedData.Version = 1;
				Msg.SignedData.Certificates.Add(this, true);


				if (!Msg.SaveToBuffer(ref Buffer, ref Size))
					Result = 20487;
			}
			finally
			{
				object Obj = Msg;	FreeAndNil(ref Obj);	Msg = Obj as TElPKCS7Message;
			}
			return Result;
		}

		public int SaveKeyToBufferMS(out byte[] Buffer)
		{
			int Result;

			// Makes a single call with a null Buffer and Size -1.
			int Size = -1;
			Buffer = null;
			Result = SaveKeyToBufferMS(ref Buffer, ref Size);

			return Result;
		}

		public int SaveKeyToBufferMS(ref byte[] Buffer, ref int Size)
		{
			int Result;

			byte[] Writeme = null;
			bool Res;
			int Sz;

			// Returns 8453 when no key bytes can be exported and 8454 for key codes other than 0
			// and 4. Code 0 is written as blob type 1 and code 4 as type 2.
			if (!this.SaveKeyToBuffer(out Writeme))
                Result = 8453;
			else
			{
				// Sz keeps the caller's capacity so a failed write can be classified: 8452 when
				// WriteMSKeyBlob raised Size above it, 8450 otherwise. Example: capacity 100 with
				// a needed 596 gives 8452.
				Sz = Size;
				if (PublicKeyAlgorithm == 0)
				{
					Res = SBMSKeyBlob.__Global.WriteMSKeyBlob(Writeme, ref Buffer, ref Size, 1);
				}
				else
					if (PublicKeyAlgorithm == 4)
					{
						Res = SBMSKeyBlob.__Global.WriteMSKeyBlob(Writeme, ref Buffer, ref Size, 2);
					}
					else
					{
						Result = 8454;
						return Result;
					}

				if (Res)
					Result = 0;
				else
					if (Sz < Size)
						Result = 8452;
					else
						Result = 8450;
			}
			return Result;
		}

		public int SaveKeyToBufferNET(out byte[] Buffer)
		{
			Buffer = null;
			return -1;
		}

		public int SaveKeyToBufferNET(ref byte[] Buffer, ref int Size)
		{
			return -1;
		}

		public int SaveKeyToBufferPVK(out byte[] Buffer, string Password, [DefaultParameterValue(true)] bool UseStrongEncryption)
		{
			int Result;

			int Size = 0;
			Buffer = null;
			// The first, sizing call's result is ignored; the second call's result is returned.
			SaveKeyToBufferPVK(ref Buffer, ref Size, Password, UseStrongEncryption);
			SetLength(ref Buffer, Size);
			Result = SaveKeyToBufferPVK(ref Buffer, ref Size, Password, UseStrongEncryption);
			SetLength(ref Buffer, Size);
			return Result;
		}

		public int SaveKeyToBufferPVK(ref byte[] Buffer, ref int Size, string Password, [DefaultParameterValue(true)] bool UseStrongEncryption)
		{
			int Result;

			byte[] BlobData = null;
			int BlobLen = 0;
			byte BlobType;
			int Len;
			byte[] Salt0 = null;
			byte[] Salt = null;
			TPVKHeader Hdr;

			// Key bytes are fetched with the two-call pattern. A missing key or a failed second
			// fetch returns 20483.
			SaveKeyToBuffer(ref BlobData, ref BlobLen);

			if ((BlobLen == 0) || (!PrivateKeyExists))
			{
				Result = 20483;
				return Result;
			}

			SetLength(ref BlobData, BlobLen);

			if (!SaveKeyToBuffer(ref BlobData, ref BlobLen))
			{
				Result = 20483;
				return Result;
			}

			SetLength(ref BlobData, BlobLen);

			if (PublicKeyAlgorithm == 0)
				BlobType = 1;
			else if (PublicKeyAlgorithm == 4)
				BlobType = 2;
			else
			{
				Result = 20484;
				return Result;
			}

			Len = 0;
			// The key becomes a Microsoft key blob, again sized by a first call. Fewer than 8
			// bytes returns 20486, since encryption starts at offset 8.
			SBMSKeyBlob.__Global.WriteMSKeyBlob(BlobData, ref Salt0, ref Len, BlobType);
			SetLength(ref Salt0, Len);

			if (!SBMSKeyBlob.__Global.WriteMSKeyBlob(BlobData, ref Salt0, ref Len, BlobType))
			{
				Result = 20485;
				return Result;
			}

			if (Len < 8)
			{
				Result = 20486;
				return Result;
			}

			if ((Password != null) && (Password.Length > 0))
			{
				if (Size < (Len + 16 + Marshal.SizeOf(typeof(TPVKHeader))))
				{
					Result = 20487;
					Size = (Len + 16 + Marshal.SizeOf(typeof(TPVKHeader)));
					return Result;
				}
				// With a password the output is header, 16 salt bytes, then the blob, and too
				// small a Size returns 20487 with Size set to that total. The salt from RC4Key and
				// the password bytes go to PVK_DeriveKey, whose flag is the inverse of
				// UseStrongEncryption. The derived key RC4-encrypts the blob in place.
				Salt = RC4Key();
				byte[] w2 = __Global.PVK_DeriveKey(BytesOfString(Password), Salt, !UseStrongEncryption);
				byte[] KeyData = null;
				SetLength(ref KeyData, Len - 8);
				Move(Salt0, 8, KeyData, 0, (KeyData != null ? KeyData.Length : 0)); // the first 8 bytes are not encrypted
				EncryptRC4(w2, ref KeyData);
				Move(KeyData, 0, Salt0, 8, Len - 8);
				Hdr.encrypted = 1;
				Hdr.saltlen = 16;
			}
			else
			{
				// Without a password the output is header plus blob, with no salt and the
				// encrypted flag 0.
				if (Size < (Len + Marshal.SizeOf(typeof(TPVKHeader))))
				{
					Result = 20487;
					Size = (Len + Marshal.SizeOf(typeof(TPVKHeader)));
					return Result;
				}
				Hdr.encrypted = 0;
				Hdr.saltlen = 0;
			}

			Hdr.magic = 2964713758;
			Hdr.reserved = 0;
			if (BlobType == 1)
				Hdr.keytype = 1;
			else
				Hdr.keytype = 2;
			// keytype mirrors the blob type and keylen is the blob length. The written layout is
			// header, saltlen bytes of salt, then blob, and Size returns the total.
			Hdr.keylen = (uint)(Len);

			Move(StructureToByteArray(Hdr), 0, Buffer, 0, Marshal.SizeOf(typeof(TPVKHeader)));
			Move(Salt, 0, Buffer, Marshal.SizeOf(typeof(TPVKHeader)), (int)Hdr.saltlen);
			Move(Salt0, 0, Buffer, Marshal.SizeOf(typeof(TPVKHeader)) + (int)Hdr.saltlen, Len);
			Size = Marshal.SizeOf(typeof(TPVKHeader)) + (int)Hdr.saltlen + Len;
			return 0;
		}

		public void SaveToStream(Stream Stream)
		{
			byte[][] Certificate = null;

			// Normally writes the stored DER. While FGenerate is set it builds a three-element
			// SEQUENCE instead: the to-be-signed data, the signature algorithm, and the value
			// WriteSignatureValue derives from the encoded to-be-signed bytes.
			if (!FGenerate)
				Stream.Write(FPData, 0, FAllSize);
			else
			{

				SetLength(ref Certificate, 3);
				Certificate[0] = WriteTBSCertificate();
				Certificate[1] = WriteSignatureAlgorithm();
				Certificate[2] = WriteSignatureValue(Certificate[0]);
				byte[] cp;
				cp = SBASN1.__Global.WriteSequence(Certificate);
				Stream.Write(cp, 0, (cp != null ? cp.Length : 0));
			}
		}

		public void SaveKeyToStream(Stream Stream)
		{
			byte[] Buffer = null;
			int Size = 0;

			// Two-call pattern. With no key, Size stays 0 and nothing is written.
			SetLength(ref Buffer, Size);
			this.SaveKeyToBuffer(ref Buffer, ref Size);
			SetLength(ref Buffer, Size);
			this.SaveKeyToBuffer(ref Buffer, ref Size);
			Stream.Write(Buffer, 0, Size);
		}

		public void SaveToStreamPEM(Stream Stream, string PassPhrase)
		{
			byte[] Buffer = null;
			int Size;

			// Gives the PEM encoder four times the DER length as room and makes one Encode call.
			// The Size it sets decides how much is written.
			SetLength(ref Buffer, FAllSize * 4);
			Size = (Buffer != null ? Buffer.Length : 0);
			this.SaveToBufferPEM(ref Buffer, ref Size, PassPhrase);
			Stream.Write(Buffer, 0, Size);
		}

		public void SaveKeyToStreamPEM(Stream Stream, string PassPhrase)
		{
			byte[] Buffer = null;
			int Size = 0;

			// The first call learns the PEM size, the second fills a buffer of that size.
			SetLength(ref Buffer, Size);
			this.SaveKeyToBufferPEM(ref Buffer, ref Size, PassPhrase);
			SetLength(ref Buffer, Size);
			this.SaveKeyToBufferPEM(ref Buffer, ref Size, PassPhrase);
			Stream.Write(Buffer, 0, Size);
		}

		public int SaveToStreamPFX(Stream Stream, string Password, int KeyEncryptionAlgorithm, int CertEncryptionAlgorithm)
		{
			int Result;

			byte[] Buffer = null;
			int Size = 0;
			SetLength(ref Buffer, 0);
			// A sizing call with an empty buffer is followed by the real save. Only a 0 result
			// writes to Stream, and the code is returned either way.
			SaveToBufferPFX(ref Buffer, ref Size, Password, KeyEncryptionAlgorithm, CertEncryptionAlgorithm);
			SetLength(ref Buffer, Size);
			Result = SaveToBufferPFX(ref Buffer, ref Size, Password, KeyEncryptionAlgorithm, CertEncryptionAlgorithm);
			if (Result == 0)
				Stream.Write(Buffer, 0, Size);

			return Result;
		}

		public int SaveToStreamPFX(Stream Stream, string Password)
		{
			int Result;

			Result = this.SaveToStreamPFX(Stream, Password, 29187, 29189);
			return Result;
		}

		public int SaveToStreamSPC(Stream Stream)
		{
			int Result;

			byte[] Buffer = null;
			int Size = 0;
			SaveToBufferSPC(ref Buffer, ref Size);
			SetLength(ref Buffer, Size);
			Result = SaveToBufferSPC(ref Buffer, ref Size);
			if (Result == 0)
				Stream.Write(Buffer, 0, Size);

			return Result;
		}

		public bool SaveKeyValueToBuffer(ref byte[] Buffer, ref int Size)
		{
			bool Result;

			byte[] KeyE;

			if (FKeyMaterial == null)
			{
				Result = false;
				return Result;
			}

			// Exports only the raw private value: PrivateExponent for code 0, X for codes 4 and 6,
			// and EmptyArray for any other code. The size contract matches SaveToBuffer: too small
			// a Size returns false with the needed length.
			switch (PublicKeyAlgorithm)
			{
				case 0:
					KeyE = ((TElRSAKeyMaterial)FKeyMaterial).PrivateExponent;
					break;
				case 4:
					KeyE = ((TElDSAKeyMaterial)FKeyMaterial).X;
					break;
				case 6:
					KeyE = ((TElDHKeyMaterial)FKeyMaterial).X;
					break;
				default:
					KeyE = EmptyArray();
					break;

			}

			if (Size >= (KeyE != null ? KeyE.Length : 0))
			{
				Size = (KeyE != null ? KeyE.Length : 0);
				Move(KeyE, 0, Buffer, 0, Size);
				Result = true;
				return Result;
			}
			Size = (KeyE != null ? KeyE.Length : 0);
			Result = false;
			return Result;
		}

		public int SaveKeyToStreamMS(Stream Stream)
		{
			int Result;

			byte[] Buffer = null;
			int Size = 0;

			SaveKeyToBufferMS(ref Buffer, ref Size);
			SetLength(ref Buffer, Size);
			Result = SaveKeyToBufferMS(ref Buffer, ref Size);
			if (Result == 0)
				Stream.Write(Buffer, 0, Size);

			return Result;
		}

		public int SaveKeyToStreamNET(Stream Stream, string Password)
		{
			return -1;
		}

		public int SaveKeyToStreamPVK(Stream Stream, string Password, [DefaultParameterValue(true)] bool UseStrongEncryption)
		{
			int Result;

			byte[] Buffer = null;
			int Size = 0;
			SaveKeyToBufferPVK(ref Buffer, ref Size, Password, UseStrongEncryption);
			SetLength(ref Buffer, Size);
			Result = SaveKeyToBufferPVK(ref Buffer, ref Size, Password, UseStrongEncryption);
			if (Result == 0)
				Stream.Write(Buffer, 0, Size);

			return Result;
		}

		public void SetIssuer(TName Issuer)
		{
			// Only stores the name. The self-signed path of GenerateCertificate overwrites
			// FNewIssuer with FNewSubject.
			FNewIssuer = Issuer;
		}

		public void SetSubject(TName Subject)
		{
			FNewSubject = Subject;
		}

		public void SetCACertificate(byte[] Buffer)
		{
			// FCACert is created on first use and reused afterwards. It is parsed from Buffer,
			// then AdjustCACertificateProperties runs.
			if (FCACert == null)
				FCACert = new TElX509Certificate((Component)null);

			FCACert.LoadFromBuffer(Buffer);
            AdjustCACertificateProperties();
        }
        /// <summary>
        /// FCACert must already exist, so one of the SetCACertificate overloads has to be called
        /// first.
        /// </summary>
        public void SetCAPrivateKey(byte[] Buffer)
		{
			FCACert.LoadKeyFromBuffer(Buffer);
		}
		public void SetCACertificate(TElX509Certificate Cert)
		{
			if (FCACert == null)
				FCACert = new TElX509Certificate((Component)null);

			// Cert is cloned into FCACert, which is created on first use, and then
			// AdjustCACertificateProperties runs as in the byte overload.
			Cert.Clone(FCACert, true);
			AdjustCACertificateProperties();
		}

		public bool Validate()
		{
			bool Result;

			CheckLicenseKey();

			// Only self-signed certificates are checked; any other certificate returns false.
			// Verification covers FCertificateSize bytes of FPData from FCertificateOffset,
			// checked against the certificate's own key.
			if (!this.SelfSigned)
			{
				Result = false;
				return Result;
			}

			// Signature code 11 on a subject key of code 0 or 11 selects PSS, with the salt size
			// and hash taken from the signature parameters.
			if (((FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 0) &&
				   (FtbsCertificate.FSignature.Algorithm == 11)) ||
				((FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 11) &&
				(FtbsCertificate.FSignature.Algorithm == 11)))
			{
				TElRSAPublicKeyCrypto RSA = null;
				RSA = new TElRSAPublicKeyCrypto(FCryptoProvider);
				try
				{
					TElRSAKeyMaterial tmp = ((TElRSAKeyMaterial)FKeyMaterial);
					tmp.SaltSize = ((TElRSAPSSSignParameters)FtbsCertificate.FSignature).SaltSize;
					tmp.HashAlgorithm = ((TElRSAPSSSignParameters)FtbsCertificate.FSignature).HashAlgorithm;
					RSA.KeyMaterial = FKeyMaterial;
					RSA.InputIsHash = false;
					RSA.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPSS;
					Result = (RSA.VerifyDetached(FPData, FCertificateOffset, FCertificateSize, Signature, 0, Signature != null ? Signature.Length : 0) == TSBPublicKeyVerificationResult.pkvrSuccess);
				}
				finally
				{
					object Obj = RSA;	FreeAndNil(ref Obj);	RSA = Obj as TElRSAPublicKeyCrypto;
				}
			}
			else
				if ((FtbsCertificate.FSignature != null) && (FtbsCertificate.FSignature.Algorithm == 12))
				{
					// Signature code 12 is not verified and gives false.
					Result = false;
					return Result;
				}
				else
					if (FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 0)
					{
						// Other code-0 keys verify with the hash that
						// GetHashAlgorithmBySigAlgorithm picks for SignatureAlgorithm.
						TElRSAPublicKeyCrypto RSA = null;
						RSA = new TElRSAPublicKeyCrypto(FCryptoProvider);
						try
						{
							RSA.KeyMaterial = FKeyMaterial;
							RSA.InputIsHash = false;
							RSA.HashAlgorithm = GetHashAlgorithmBySigAlgorithm(SignatureAlgorithm);
							Result = (RSA.VerifyDetached(FPData, FCertificateOffset, FCertificateSize, Signature, 0, Signature != null ? Signature.Length : 0) == TSBPublicKeyVerificationResult.pkvrSuccess);
						}
						finally
						{
							object Obj = RSA;	FreeAndNil(ref Obj);	RSA = Obj as TElRSAPublicKeyCrypto;
						}
					}
					else
						if (FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 4)
						{
							// Code-4 keys verify with no hash setting. Any other key code falls
							// through to false.
							TElDSAPublicKeyCrypto DSA = null;
							DSA = new TElDSAPublicKeyCrypto(FCryptoProvider);
							try
							{
								DSA.KeyMaterial = FKeyMaterial;
								DSA.InputIsHash = false;
								Result = (DSA.VerifyDetached(FPData, FCertificateOffset, FCertificateSize, Signature, 0, Signature != null ? Signature.Length : 0) == TSBPublicKeyVerificationResult.pkvrSuccess);
							}
							finally
							{
								object Obj = DSA;	FreeAndNil(ref Obj);	DSA = Obj as TElDSAPublicKeyCrypto;
							}
						}
						else
							Result = false;
			return Result;
		}
	}
}
