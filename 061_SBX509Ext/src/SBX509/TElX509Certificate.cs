/*
 * Parses and builds the encoded structure of an X.509 certificate for the partial
 * TElX509Certificate class. Reading starts at ReadCertificate, which checks the licence.
 * ReadCertificateChecked then resets offsets and has ReadCertificateFromASN parse FPData into the
 * TBS part, the signature algorithm and the signature value, after which SetupKeyMaterial runs.
 * Writing is driven by the FGen* codes: WriteTBSCertificate joins the version, serial, signature,
 * issuer, validity, subject, key info and optional extensions into one sequence, and
 * WriteSignatureValue signs those TBS bytes with FSigningKey. The per-algorithm key writers read
 * FKeyMaterial, which the Generate methods replace, and return an empty buffer when it is of the
 * wrong kind.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;

using SBConstants;
using SBUtils;
using SBASN1; 
using SBASN1Tree; 
using SBSocket; 
using SBTypes; 
using SBSymmetricCrypto; 
using SBCryptoProv; 
using SBPublicKeyCrypto; 
using SBRDN; 
using SBX509Ext;
using SBPKCS12; 
using SBMessages;
using SBWinCertStorage;
using SBStringList;
using SBCustomCertStorage;
using SBPEM;
using SBPKCS8;
using SBHashFunction;
using SBPKIAsync;

namespace SBX509
{
	/// <summary>
	/// Implements an X509 public certificate.
	/// Use it to open X509 certificate file or create new offline certificate.
	/// Can also be used to sign subordinate X509 certificates.
	/// </summary>
	[ToolboxItem(true)]
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public partial class TElX509Certificate : Component
	{
		private bool FDisposed = false;
		protected TElTBSCertificate FtbsCertificate = null;
		protected TElEncryptionParameters FSignatureAlgorithm = null;
		protected TElRSAPSSSignParameters FPSSParams = null;
		protected TElRSAOAEPEncryptionParameters FOAEPParams = null;
		protected TElX509Certificate FParent = null;
		protected IntPtr FCertHandle = IntPtr.Zero;
		protected TElCustomCryptoProvider FCryptoProvider = null;
		/// <summary>
		/// Key that WriteSignatureValue hands to the signing object to sign the TBS bytes.
		/// </summary>
		protected TElPublicKeyMaterial FSigningKey = null;
		/// <summary>
		/// Signature bytes read from the certificate, stored without the leading unused-bits byte
		/// of the bit string.
		/// </summary>
		protected byte[] FSignatureValue = null;
		protected TName FIssuerName;
		protected TName FSubjectName;
		protected bool FNegativeSerial = false;
		protected byte FErrorCode = 0;
		/// <summary>
		/// Raw certificate bytes parsed by ReadCertificateFromASN; only the first FAllSize bytes
		/// are read.
		/// </summary>
		protected byte[] FPData = null;
		protected int FAllSize = 0;
		protected int FCertificateSize = 0;
		protected int FCertificateOffset = 0;
		protected int FSignatureAlgorithmInt = 0;
		protected bool FGeneratingFromRequest = false;
		/// <summary>
		/// Numeric public-key algorithm code that WriteSubjectPublicKeyInfo and
		/// WriteSubjectPublicKey use to choose the OID, the parameters and the key encoding.
		/// </summary>
		protected int FGenEncryptAlgorithm = 0;
		/// <summary>
		/// Numeric signature algorithm code shared by WriteSignatureAlgorithm, WriteSignature and
		/// WriteSignatureValue, so all three must see the same value while one certificate is
		/// written.
		/// </summary>
		protected int FGenSignatureAlgorithm = 0;
		protected TName FNewSubject;
		protected TName FNewIssuer;
		/// <summary>
		/// When set, PSS signature parameters are taken from FParent, or from a fixed default set
		/// when FParent is null, instead of from FPSSParams.
		/// </summary>
		protected bool FCAAvailable = false;
		protected int FCACertType = 0;
		protected int FCACertTypeSign = 0;
		protected byte[] FCAKeyIdentifier = null;
		protected TElX509Certificate FCACert = null;
		protected byte[] FOurKeyIdentifier = null;
		protected bool FGenerate = false;
		protected TElCertificateExtensions FCertificateExtensions = null;
		protected TElRelativeDistinguishedName FIssuerRDN = null;
		protected TElRelativeDistinguishedName FSubjectRDN = null;
		protected bool FPreserveKeyMaterial = false;
		protected bool FStrictMode = false;
		protected bool FUseUTF8 = false;

		protected TElPublicKeyComputationToken FGenerationToken = null;

		/// <summary>
		/// Key material that the Generate methods free and replace, and that the public-key writers
		/// encode.
		/// </summary>
		protected TElPublicKeyMaterial FKeyMaterial = null;

		protected byte[] FPublicKeyBlob = null;

		protected internal TElBaseCertStorage FCertStorage = null;
		protected internal int FBelongsTo = 0;
		protected internal string FStorageName = "";
		protected internal TElX509CertificateChain FChain = null;

		/// <summary>
		/// Treats the certificate as self-signed when the issuer and subject RDNs compare equal.
		/// When both flag bits 1 and 2 are set in Included, the subject and authority key
		/// identifiers must also match, so equal names with different key identifiers give false.
		/// </summary>
		protected bool GetCertificateSelfSigned()
		{
			bool Result;

			Result = SBMessages.__Global.CompareRDN(FIssuerRDN, FSubjectRDN);
			
			if (Result)
				if ((FCertificateExtensions.Included & 2) == 2 &&
					(FCertificateExtensions.Included & 1) == 1)
					Result = SBUtils.__Global.CompareContent(FCertificateExtensions.SubjectKeyIdentifier.KeyIdentifier, FCertificateExtensions.AuthorityKeyIdentifier.KeyIdentifier);

			return Result;
		}
		
		protected void ReadCertificate()
		{
			SBUtils.__Global.CheckLicenseKey();
			ReadCertificateChecked();
		}

		/// <summary>What ReadCertificate does once the licence is checked.</summary>
		internal void ReadCertificateChecked()
		{
			// Resets the offset and size and clears BelongsTo before parsing, so none of the
			// earlier values survive a reload.
			FCertificateOffset = 0;
			FCertificateSize = 0;
			BelongsTo = 0;
			ReadCertificateFromASN();
		}

		protected void ReadCertificateFromASN()
		{
			TElASN1ConstrainedTag Cert;

			Cert = new TElASN1ConstrainedTag();
			try
			{
				// Parses only the first FAllSize bytes of FPData; a buffer that fails to load
				// becomes a certificate exception.
				if (!Cert.LoadFromBuffer(FPData, 0, FAllSize))
					throw new EElCertificateException("Invalid certificate data");
				
				// Requires exactly one top-level element, and it must be a constructed tag of type
				// 48.
				if ((Cert.Count != 1) || !Cert.GetField(0).CheckType(48, true))
					throw new EElCertificateException("Invalid certificate data");
				
				// The certificate element must have exactly three children, in this order: the TBS
				// sequence, the algorithm sequence and a primitive of type 3 holding the
				// signature.
				if ((Cert.GetField(0) as TElASN1ConstrainedTag).Count != 3 ||
					!((Cert.GetField(0) as TElASN1ConstrainedTag).GetField(0)).CheckType(48, true) ||
					!((Cert.GetField(0) as TElASN1ConstrainedTag).GetField(1)).CheckType(48, true) ||
					!((Cert.GetField(0) as TElASN1ConstrainedTag).GetField(2)).CheckType(3, false))
					throw new EElCertificateException("Invalid certificate data");

				LoadTBSCertificate((Cert.GetField(0) as TElASN1ConstrainedTag).GetField(0) as TElASN1ConstrainedTag);
				LoadSignatureAlgorithm((Cert.GetField(0) as TElASN1ConstrainedTag).GetField(1) as TElASN1ConstrainedTag);
				byte[] Value = ((Cert.GetField(0) as TElASN1ConstrainedTag).GetField(2) as TElASN1SimpleTag).Content;
				// The first content byte of a bit string is its unused-bits count, so copying
				// starts at offset 1. An empty value leaves FSignatureValue as it was.
				if (Value != null && Value.Length > 0)
					FSignatureValue = SBUtils.__Global.CloneBuffer(Value, 1, Value.Length - 1);
				SetupKeyMaterial();
			}
			finally
			{
				// Frees the parse tree whether parsing succeeded or threw.
				Object tempObj = Cert; SBUtils.__Global.FreeAndNil(ref tempObj); Cert = tempObj as TElASN1ConstrainedTag;
			}			
		}

		/// <summary>
		/// Decodes Content by string tag: 30 as big-endian UTF-16, 12 as UTF-8, and anything else
		/// through StringOfBytes. The text goes into the Name field whose OID matches; an OID
		/// matching none of the listed ones is ignored and Name is left unchanged. Changes reach
		/// the caller through the ref parameter.
		/// </summary>
		protected void AddFieldByOID(ref TName Name, byte[] OID, byte Tag, byte[] Content)
		{
			string S;
			
			if (Tag == 30)
				S = System.Text.Encoding.BigEndianUnicode.GetString(Content);
			else
				if (Tag == 12)
					S = System.Text.Encoding.UTF8.GetString(Content);
				else
					S = SBUtils.__Global.StringOfBytes(Content);

			if (SBUtils.__Global.CompareContent(OID, new byte[] { 0x55, 0x04, 0x03 }))
				Name.CommonName = S;
			else
				if (SBUtils.__Global.CompareContent(OID, new byte[] { 0x55, 0x04, 0x06 }))
					Name.Country = S;
				else
					if (SBUtils.__Global.CompareContent(OID, new byte[] { 0x55, 0x04, 0x07 }))
						Name.Locality = S;
					else
						if (SBUtils.__Global.CompareContent(OID, new byte[] { 0x55, 0x04, 0x08 }))
						Name.StateOrProvince = S;
					else
						if (SBUtils.__Global.CompareContent(OID, new byte[] { 0x55, 0x04, 0x0A }))
						Name.Organization = S;
					else
						if (SBUtils.__Global.CompareContent(OID, new byte[] { 0x55, 0x04, 0x0B }))
						Name.OrganizationUnit = S;
					else
						if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_CERT_OID_EMAIL))
						Name.EMailAddress = S;
		}

		protected System.DateTime GetValidFrom()
		{
			TValidity V = FtbsCertificate.Validity;
			return (V.NotBefore);
		}

		/// <summary>
		/// Reads Validity, changes NotBefore and assigns the whole value back. This makes the
		/// update go through the Validity setter even if the getter hands out a copy. SetValidTo
		/// follows the same pattern.
		/// </summary>
		protected void SetValidFrom(System.DateTime Value)
		{
			TValidity V = FtbsCertificate.Validity;
			V.NotBefore = Value;
			FtbsCertificate.Validity = V;
		}

		protected System.DateTime GetValidTo()
		{
			TValidity V = FtbsCertificate.Validity;
			return (V.NotAfter);
		}

		protected void SetValidTo(System.DateTime Value)
		{
			TValidity V = FtbsCertificate.Validity;
			V.NotAfter = Value;
			FtbsCertificate.Validity = V;
		}

		protected int GetPublicKeyAlgorithm()
		{
			return (FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm);
		}

		/// <summary>
		/// Words counts 32-bit words: Words &lt;&lt; 5 multiplies by 32, so Words = 32 asks for a
		/// 1024-bit key. Any earlier key material is freed first, and the result is true whenever
		/// the method returns.
		/// </summary>
		protected internal bool GenerateRSA(int Words)
		{
			if (FKeyMaterial != null)
			{
				Object tempObj = FKeyMaterial; SBUtils.__Global.FreeAndNil(ref tempObj); FKeyMaterial = tempObj as TElPublicKeyMaterial;
			}
			FKeyMaterial = new TElRSAKeyMaterial(FCryptoProvider);
			FKeyMaterial.Generate(Words << 5);
			return true;
		}

		/// <summary>
		/// Bits is passed to Generate unchanged, unlike GenerateRSA, which takes a word count.
		/// </summary>
		protected internal bool GenerateDSA(int Bits)
		{
			if (FKeyMaterial != null)
			{
				Object tempObj = FKeyMaterial; SBUtils.__Global.FreeAndNil(ref tempObj); FKeyMaterial = tempObj as TElPublicKeyMaterial;
			}
			FKeyMaterial = new TElDSAKeyMaterial(FCryptoProvider);
			FKeyMaterial.Generate(Bits);
			return true;
		}

		protected internal bool GenerateDH(int Bits)
		{
			if (FKeyMaterial != null)
			{
				Object tempObj = FKeyMaterial; SBUtils.__Global.FreeAndNil(ref tempObj); FKeyMaterial = tempObj as TElPublicKeyMaterial;
			}
			FKeyMaterial = new TElDHKeyMaterial(FCryptoProvider);
			FKeyMaterial.Generate(Bits);
			return true;
		}

		protected internal byte[] WriteTBSCertificate()
		{
			byte[][] A = null;
			bool WriteExtensions;

			// Extensions are appended as an eighth element only when a standard extension flag is
			// set or other extensions exist. The matching test in WriteVersion raises the version
			// to at least 3.
			WriteExtensions = (FCertificateExtensions.Included != 0) || (FCertificateExtensions.OtherCount > 0);
			if (WriteExtensions)
				SBUtils.__Global.SetLength(ref A, 8);
			else
				SBUtils.__Global.SetLength(ref A, 7);

			// The element order defines the TBS structure and must not change.
			A[0] = WriteVersion();
			A[1] = WriteSerialNumber();
			A[2] = WriteSignature();
			A[3] = WriteIssuer();
			A[4] = WriteValidity();
			A[5] = WriteSubject();
			A[6] = WriteSubjectPublicKeyInfo();

			if (WriteExtensions)
			{
				// The extension writer is freed in the finally block even if writing throws.
				TElExtensionWriter EW = new TElExtensionWriter(FCertificateExtensions, true);
				try
				{
					A[7] = EW.WriteExtensions();
				}
				finally
				{
					Object tempObj = EW; SBUtils.__Global.FreeAndNil(ref tempObj); EW = tempObj as TElExtensionWriter;
				}
			}

			// Every element is already encoded; WriteSequence only wraps them together.
			return (SBASN1.__Global.WriteSequence(A));
		}

		protected internal byte[] WriteSignatureAlgorithm()
		{
			System.Collections.ArrayList TempParameters = new System.Collections.ArrayList();
			byte[] Result = null;

			// Maps FGenSignatureAlgorithm to its OID, which WriteAlgorithmIdentifier writes with a
			// NULL parameter. A code not listed here leaves Result null.
			if (FGenSignatureAlgorithm == 2)
				Result = WriteAlgorithmIdentifier((byte[])SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION, TempParameters);
			else
				if (FGenSignatureAlgorithm == 1)
					Result = WriteAlgorithmIdentifier((byte[])SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION, TempParameters);
				else
					if (FGenSignatureAlgorithm == 3)
						Result = WriteAlgorithmIdentifier((byte[])SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION, TempParameters);
					else
						if (FGenSignatureAlgorithm == 7)
							Result = WriteAlgorithmIdentifier((byte[])SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION, TempParameters);
						else
							if (FGenSignatureAlgorithm == 8)
								Result = WriteAlgorithmIdentifier((byte[])SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION, TempParameters);
							else
								if (FGenSignatureAlgorithm == 9)
									Result = WriteAlgorithmIdentifier((byte[])SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION, TempParameters);
								else
									if (FGenSignatureAlgorithm == 10)
										Result = WriteAlgorithmIdentifier((byte[])SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION, TempParameters);
									else
										if (FGenSignatureAlgorithm == 5)
										{
											Result = WriteAlgorithmIdentifier((byte[])SBConstants.__Global.SB_OID_DSA_SHA1, TempParameters);
										} 
										else
											if (FGenSignatureAlgorithm == 13)
											{
												Result = WriteAlgorithmIdentifier((byte[])SBConstants.__Global.SB_OID_RSASIGNATURE_RIPEMD160, TempParameters);
											}
											else
												if (FGenSignatureAlgorithm == 11)
											{
												// For PSS, the parameters come from FParent when a
												// CA is available, or from a fixed default set when
												// there is no parent. Without a CA, the
												// certificate's own FPSSParams are used.
												if (FCAAvailable)
												{
													if (FParent != null)
													{
														TempParameters.Add(TElRSAKeyMaterial.WritePSSParams(FParent.PSSParams.HashAlgorithm, 
															FParent.PSSParams.SaltSize, FParent.PSSParams.MGF, FParent.PSSParams.TrailerField));
													}
													else TempParameters.Add(
															TElRSAKeyMaterial.WritePSSParams(28929, 20, 513, 1)
														);
												}
												else
												{
													TempParameters.Add(TElRSAKeyMaterial.WritePSSParams(FPSSParams.HashAlgorithm, FPSSParams.SaltSize, FPSSParams.MGF, 
														FPSSParams.TrailerField));
												}
												Result = WriteAlgorithmIdentifier((byte[])SBConstants.__Global.SB_OID_RSAPSS, TempParameters);
											}

			return Result;
		}

		/// <summary>
		/// Signs the TBS bytes with FSigningKey for the selected algorithm and wraps the signature
		/// in a bit string. Code 12 yields an encoded NULL, and any unlisted code yields an empty
		/// buffer.
		/// </summary>
		protected internal byte[] WriteSignatureValue(byte[] TBSCertificate)
		{
			bool RSAminus1;

			byte[] Temp = null;
			int TempL;
			byte[] SV = null;
			TElRSAPublicKeyCrypto RC;
			TElDSAPublicKeyCrypto DC;
			byte[] Result = SBUtils.__Global.EmptyBuffer;

			// Every code that WriteSignatureAlgorithm maps to a parameterless RSA OID shares this
			// branch.
			RSAminus1 = FGenSignatureAlgorithm == 2 || FGenSignatureAlgorithm == 1
				|| FGenSignatureAlgorithm == 3 || FGenSignatureAlgorithm == 7
				|| FGenSignatureAlgorithm == 8 || FGenSignatureAlgorithm == 9
				|| FGenSignatureAlgorithm == 10 || FGenSignatureAlgorithm == 13;
			if (RSAminus1)
			{
				RC = new TElRSAPublicKeyCrypto(FGenSignatureAlgorithm, (TElCustomCryptoProvider)null); 
				try
				{
					RC.KeyMaterial = FSigningKey;
					RC.UseAlgorithmPrefix = true;
					RC.InputIsHash = false;
					// The first SignDetached call gets TempL = 0 and an unsized buffer so that it
					// can report the needed length. The buffer is then sized, the second call
					// writes the signature, and the buffer is trimmed to the length actually
					// produced.
					TempL = 0;
					RC.SignDetached(TBSCertificate, 0, (TBSCertificate == null) ? 0 : TBSCertificate.Length, ref Temp, 0, ref TempL);
					SBUtils.__Global.SetLength(ref Temp, TempL);
					RC.SignDetached(TBSCertificate, 0, (TBSCertificate == null) ? 0 : TBSCertificate.Length, ref Temp, 0, ref TempL);
					SBUtils.__Global.SetLength(ref Temp, TempL);
				}
				finally
				{
					Object tempObj = RC; SBUtils.__Global.FreeAndNil(ref tempObj); RC = tempObj as TElRSAPublicKeyCrypto;
				}
				Result = SBASN1.__Global.WriteBitString(Temp);
			} 
			else
				if (FGenSignatureAlgorithm == 11)
			{
				RC = new TElRSAPublicKeyCrypto(FGenSignatureAlgorithm, (TElCustomCryptoProvider)null); 
				try
				{
					RC.KeyMaterial = FSigningKey;
					RC.InputIsHash = false;
					RC.UseAlgorithmPrefix = true;
					// Same two-pass signing as the RSA branch above, into SV.
					TempL = 0;
					RC.SignDetached(TBSCertificate, 0, (TBSCertificate == null) ? 0 : TBSCertificate.Length, ref SV, 0, ref TempL);
					SBUtils.__Global.SetLength(ref SV, TempL);
					RC.SignDetached(TBSCertificate, 0, (TBSCertificate == null) ? 0 : TBSCertificate.Length, ref SV, 0, ref TempL);
					SBUtils.__Global.SetLength(ref SV, TempL);
				}
				finally
				{
					Object tempObj1 = RC; SBUtils.__Global.FreeAndNil(ref tempObj1); RC = tempObj1 as TElRSAPublicKeyCrypto;
				}
				Result = SBASN1.__Global.WriteBitString(SV);
			}
				else if (FGenSignatureAlgorithm == 12)
			{
				Result = SBASN1.__Global.WriteNULL();
			}
				else if (FGenSignatureAlgorithm == 5)
			{
				// The DSA branch sets no algorithm prefix; otherwise it signs with the same
				// two-pass pattern.
				DC = new TElDSAPublicKeyCrypto(FGenSignatureAlgorithm, (TElCustomCryptoProvider)null); 
				try
				{
					DC.KeyMaterial = FSigningKey;
					DC.InputIsHash = false;
					TempL = 0;
					DC.SignDetached(TBSCertificate, 0, (TBSCertificate == null) ? 0 : TBSCertificate.Length, ref SV, 0, ref TempL);
					SBUtils.__Global.SetLength(ref SV, TempL);
					DC.SignDetached(TBSCertificate, 0, (TBSCertificate == null) ? 0 : TBSCertificate.Length, ref SV, 0, ref TempL);
					SBUtils.__Global.SetLength(ref SV, TempL);
				}
				finally
				{
					Object tempObj2 = DC; SBUtils.__Global.FreeAndNil(ref tempObj2); DC = tempObj2 as TElDSAPublicKeyCrypto;
				}
				Result = SBASN1.__Global.WriteBitString(SV);
			}
	
			return Result;
		}

		protected internal byte[] WriteVersion()
		{
			bool WriteExtensions;

			// The version is held 1-based and written as version - 1 inside an explicit tag. It is
			// raised to 3 when extensions are written and clamped to 1..4, and the change stays in
			// FtbsCertificate.FVersion. A stored 1 with extensions becomes 3 and is encoded as
			// integer 2.
			WriteExtensions = (Extensions.Included != 0) || (Extensions.OtherCount > 0);
			if (WriteExtensions && FtbsCertificate.FVersion < 3)
				FtbsCertificate.FVersion = 3;
			if (FtbsCertificate.FVersion < 1)
				FtbsCertificate.FVersion = 1;
			if (FtbsCertificate.FVersion > 4)
				FtbsCertificate.FVersion = 4;
			return (SBASN1.__Global.WriteExplicit(SBASN1.__Global.WriteInteger(FtbsCertificate.FVersion - 1, 2)));
		}

		protected internal byte[] WriteSignature()
		{
			System.Collections.ArrayList Parameters = new System.Collections.ArrayList();
			byte[] Algorithm;

			// Builds the algorithm identifier placed inside the TBS part. The OID comes from
			// GetOIDBySigAlgorithm, and the PSS parameter choice matches WriteSignatureAlgorithm.
			Algorithm = SBConstants.__Global.GetOIDBySigAlgorithm(FGenSignatureAlgorithm);
			if (FGenSignatureAlgorithm == 11)
			{
				if (FCAAvailable)
					if (FParent != null)
					{
						Parameters.Add(TElRSAKeyMaterial.WritePSSParams(FParent.PSSParams.HashAlgorithm, FParent.PSSParams.SaltSize, FParent.PSSParams.MGF, FParent.PSSParams.TrailerField));
					} else Parameters.Add(
							TElRSAKeyMaterial.WritePSSParams(28929, 20, 513, 1)
						);
				else
				{
					Parameters.Add(TElRSAKeyMaterial.WritePSSParams(FPSSParams.HashAlgorithm, FPSSParams.SaltSize, FPSSParams.MGF, FPSSParams.TrailerField));
				}
			}
			return (WriteAlgorithmIdentifier(Algorithm, Parameters));
		}

		protected internal byte[] WriteValidity()
		{
			byte[][] A = null;

			SBUtils.__Global.SetLength(ref A, 2);
			// A time whose year is below 2050 is converted by DateTimeToUTCTime and written as
			// UTCTime; later years use GeneralizedTime. Each bound is checked separately, so the
			// two fields can end up in different forms.
			if (FtbsCertificate.Validity.NotBefore.Year < 2050)
				A[0] = SBASN1.__Global.WriteUTCTime(SBUtils.__Global.DateTimeToUTCTime(FtbsCertificate.Validity.NotBefore));
			else
				A[0] = SBASN1.__Global.WriteGeneralizedTime(FtbsCertificate.Validity.NotBefore);

			if (FtbsCertificate.Validity.NotAfter.Year < 2050)
				A[1] = SBASN1.__Global.WriteUTCTime(SBUtils.__Global.DateTimeToUTCTime(FtbsCertificate.Validity.NotAfter));
			else
				A[1] = SBASN1.__Global.WriteGeneralizedTime(FtbsCertificate.Validity.NotAfter);
			return (SBASN1.__Global.WriteSequence(A));
		}

		protected internal byte[] WriteSubjectPublicKeyInfo()
		{
			System.Collections.ArrayList Parameters;
			byte[][] A = null;
			byte[] Algorithm = null;

			SBUtils.__Global.SetLength(ref A, 2);
			Parameters = new System.Collections.ArrayList();
			// Code 0 adds no parameters, so WriteAlgorithmIdentifier writes NULL. DH and DSA take
			// domain parameters from FKeyMaterial, while PSS and OAEP take theirs from FPSSParams
			// and FOAEPParams. An unlisted code leaves Algorithm null.
			if (FGenEncryptAlgorithm == 0)
			{
				Algorithm = (byte[])SBConstants.__Global.SB_OID_RSAENCRYPTION;
			} 
			else
				if (FGenEncryptAlgorithm == 6)
			{
				Algorithm = (byte[])SBConstants.__Global.SB_OID_DH;
				Parameters.Add(WriteDHParams());
			}
				else if (FGenEncryptAlgorithm == 4)
			{
				Algorithm = (byte[])SBConstants.__Global.SB_OID_DSA;
				Parameters.Add(WriteDSAParams());
			}
				else if (FGenEncryptAlgorithm == 11)
			{
				Algorithm = (byte[])SBConstants.__Global.SB_OID_RSAPSS;
				Parameters.Add(TElRSAKeyMaterial.WritePSSParams(FPSSParams.HashAlgorithm, FPSSParams.SaltSize, FPSSParams.MGF, 
					FPSSParams.TrailerField));
			}
				else if (FGenEncryptAlgorithm == 12)
			{
				Algorithm = (byte[])SBConstants.__Global.SB_OID_RSAOAEP;
				Parameters.Add(TElRSAKeyMaterial.WriteOAEPParams(FOAEPParams.HashAlgorithm, FOAEPParams.MGFHashAlgorithm, 
					FOAEPParams.StrLabel));
			}
			A[0] = WriteAlgorithmIdentifier(Algorithm, Parameters);
			A[1] = WriteSubjectPublicKey();
			return (SBASN1.__Global.WriteSequence(A));
		}

		protected internal byte[] WriteAlgorithmIdentifier(byte[] Algorithm, System.Collections.ArrayList Parameters)
		{
			System.Collections.ArrayList A = new System.Collections.ArrayList();
			// Only Parameters[0] is used, and an empty list gives an encoded NULL. The empty
			// string is a placeholder that the encoded OID replaces at index 0.
			A.Add("");
			if (Parameters.Count == 0)
				A.Add(SBASN1.__Global.WriteNULL());
			else
				A.Add(Parameters[0]);

			SBUtils.TBufferTypeConst OIDTag = (SBUtils.TBufferTypeConst)'\u0006';
			// The OID is encoded by hand as tag 6, a length from WriteSize and the raw OID bytes;
			// a null Algorithm gives length 0.
			A[0] = (byte[])(OIDTag + SBASN1.__Global.WriteSize((uint)((Algorithm == null) ? 0 : Algorithm.Length)) + Algorithm);
			return (SBASN1.__Global.WriteSequence(A));
		}

		/// <summary>
		/// Both arguments must already be encoded; they are placed into a sequence unchanged.
		/// </summary>
		protected internal byte[] WriteAttributeTypeAndValue(byte[] AttributeType, byte[] AttributeValue)
		{
			System.Collections.ArrayList A = new System.Collections.ArrayList();
			A.Add(AttributeType);
			A.Add(AttributeValue);
			return (SBASN1.__Global.WriteSequence(A));
		}

		protected internal byte[] WriteSubjectPublicKey()
		{
			byte[] Result = null;

			// Codes 11 and 12 are written through the same RSA path as code 0. Unlisted codes
			// return null.
			if (FGenEncryptAlgorithm == 0 || FGenEncryptAlgorithm == 11 || FGenEncryptAlgorithm == 12)
				Result = WriteRSAPublicKey();
			else
				if (FGenEncryptAlgorithm == 6)
					Result = WriteDHPublicKey();
				else
					if (FGenEncryptAlgorithm == 4)
						Result = WriteDSAPublicKey();
			return (Result);
		}

		protected internal byte[] WriteDHParams()
		{
			byte[][] A = null;
			byte[] P, G;

			// Returns an empty buffer unless FKeyMaterial is DH key material; otherwise it writes
			// P, G and a constant third integer in that order.
			if (!(FKeyMaterial is TElDHKeyMaterial))
			{
				byte[] TempData1 = SBUtils.__Global.EmptyBuffer;
				return TempData1;
			}

			SBUtils.__Global.SetLength(ref A, 3);
			P = (FKeyMaterial as TElDHKeyMaterial).P;
			G = (FKeyMaterial as TElDHKeyMaterial).G;
			A[0] = SBASN1.__Global.WriteInteger(P, 2);
			A[1] = SBASN1.__Global.WriteInteger(G, 2);
			A[2] = SBASN1.__Global.WriteInteger(SBUtils.__Global.GetByteArrayFromByte(2), 2);
			return (SBASN1.__Global.WriteSequence(A));
		}

		protected internal byte[] WriteRSAPublicKey()
		{
			int L;
			byte[] Temp = null;
			
			if (!(FKeyMaterial is TElRSAKeyMaterial))
			{
				byte[] TempData1 = SBUtils.__Global.EmptyBuffer;
				return TempData1;
			}

			L = 0;
			(FKeyMaterial as TElRSAKeyMaterial).RawPublicKey = true;
			// RawPublicKey is switched on before saving and is left on afterwards. The size is
			// found with the same two-pass call as in signing, and the result is wrapped in a bit
			// string.
			FKeyMaterial.SavePublic(ref Temp, 0, ref L);
			SBUtils.__Global.SetLength(ref Temp, L);
			FKeyMaterial.SavePublic(ref Temp, 0, ref L);
			SBUtils.__Global.SetLength(ref Temp, L);
			return (SBASN1.__Global.WriteBitString(Temp));
		}

		protected internal byte[] WriteDSAParams()
		{
			byte[][] A;
			byte[] V, Q, G;

			// Non-DSA key material gives an empty buffer; otherwise the domain parameters are
			// written in the order P, Q, G.
			if (!(FKeyMaterial is TElDSAKeyMaterial))
			{
				byte[] TempData2 = SBUtils.__Global.EmptyBuffer;
				return TempData2;
			}

			V = (FKeyMaterial as TElDSAKeyMaterial).P;
			Q = (FKeyMaterial as TElDSAKeyMaterial).Q;
			G = (FKeyMaterial as TElDSAKeyMaterial).G;
			A = new byte[][]{ SBASN1.__Global.WriteInteger(V, 2), 
				SBASN1.__Global.WriteInteger(Q, 2), 
				SBASN1.__Global.WriteInteger(G, 2) };
			return (SBASN1.__Global.WriteSequence(A));
		}

		protected internal byte[] WriteDSAPublicKey()
		{
			byte[] Value, Temp;
			if (!(FKeyMaterial is TElDSAKeyMaterial))
			{
				byte[] TempData3 = SBUtils.__Global.EmptyBuffer;
				return TempData3;
			}

			Value = (FKeyMaterial as TElDSAKeyMaterial).Y;
			// The public value Y is encoded as an integer, and that encoding becomes the bit
			// string content.
			Temp = SBASN1.__Global.WriteInteger(Value, 2);
			return (SBASN1.__Global.WriteBitString(Temp));
		}

		protected internal byte[] WriteDHPublicKey()
		{ 
			byte[] Value, Temp;

			if (!(FKeyMaterial is TElDHKeyMaterial))
			{
				byte[] TempData4 = SBUtils.__Global.EmptyBuffer;
				return TempData4;
			}

			// Mirrors WriteDSAPublicKey, using the DH public value Y.
			Value = (FKeyMaterial as TElDHKeyMaterial).Y;
			Temp = SBASN1.__Global.WriteInteger(Value, 2);
			return (SBASN1.__Global.WriteBitString(Temp));
		}

		protected internal byte[] WriteORAddress(byte[] Value)
		{
			byte[][] A = null;

			SBUtils.__Global.SetLength(ref A, 1);
			// Value is converted with StringOfBytes and wrapped as the only element of the
			// sequence.
			A[0] = WriteBuiltInStandardAttributes(SBUtils.__Global.StringOfBytes(Value));
			return (SBASN1.__Global.WriteSequence(A));
		}

		protected internal byte[] WriteBuiltInStandardAttributes(string Value)
		{
			byte[][] A = null;
			byte[] Temp;

			SBUtils.__Global.SetLength(ref A, 1);
			// The text is written as a printable string and wrapped in a primitive with tag 0x61.
			Temp = SBASN1.__Global.WritePrintableString(Value);
			A[0] = SBASN1.__Global.WritePrimitive(0x61, Temp);
			return (SBASN1.__Global.WriteSequence(A));
		}

		protected internal byte[] WritePolicyInformation(TElSinglePolicyInformation P)
		{
			System.Collections.ArrayList A = new System.Collections.ArrayList();
			System.Collections.ArrayList B = new System.Collections.ArrayList();
			System.Collections.ArrayList B1 = new System.Collections.ArrayList();
			System.Collections.ArrayList B1_1 = new TElStringList();
			System.Collections.ArrayList B1_2 = new TElStringList();
			System.Collections.ArrayList B1_2_1 = new TElStringList();

			// The result is the policy OID followed by a qualifier sequence with two entries: a
			// CPS entry and a user-notice entry.
			A.Add(SBASN1.__Global.WriteOID(P.PolicyIdentifier));

			// Without a CPS URI the first qualifier is still added, as an empty sequence.
			if (P.CPSURI != null && P.CPSURI.Length > 0)
			{
				B1.Add(SBASN1.__Global.WriteOID((byte[])SBConstants.__Global.SB_CERT_OID_CPS));
				B1.Add(SBASN1.__Global.WriteStringPrimitive(22, P.CPSURI));
			}
			B.Add(SBASN1.__Global.WriteSequence(B1));
			// B1 is reused for the user-notice qualifier, so it must be cleared after its first
			// use.
			B1.Clear();

			try
			{
				B1.Add(SBASN1.__Global.WriteOID((byte[])SBConstants.__Global.SB_CERT_OID_UNOTICE));
				B1_1.Add(SBASN1.__Global.WriteStringPrimitive(22, P.UserNotice.Organization));
				// Each notice number becomes one integer; with a count of zero the numbers
				// sequence is empty.
				for (int i = 0; i <= P.UserNotice.NoticeNumbersCount - 1; i++)
					B1_2.Add(SBASN1.__Global.WriteInteger(P.UserNotice[i], 2));
				B1_1.Add(SBASN1.__Global.WriteSequence(B1_2));
				// The user notice is a sequence of the organisation-and-numbers sequence followed
				// by the explicit text.
				B1_2_1.Add(SBASN1.__Global.WriteSequence(B1_1));
				B1_2_1.Add(SBASN1.__Global.WriteVisibleString(P.UserNotice.ExplicitText));
				B1.Add(SBASN1.__Global.WriteSequence(B1_2_1));
			}
			finally
			{
				// The three temporary lists are freed even if encoding throws.
				Object tempObj = B1_2_1; SBUtils.__Global.FreeAndNil(ref tempObj); B1_2_1 = tempObj as System.Collections.ArrayList;
				tempObj = B1_1; SBUtils.__Global.FreeAndNil(ref tempObj); B1_1 = tempObj as System.Collections.ArrayList;
				tempObj = B1_2; SBUtils.__Global.FreeAndNil(ref tempObj); B1_2 = tempObj as System.Collections.ArrayList;
			}
			B.Add(SBASN1.__Global.WriteSequence(B1));

			A.Add(SBASN1.__Global.WriteSequence(B));
			return (SBASN1.__Global.WriteSequence(A));
		}
	}
}
