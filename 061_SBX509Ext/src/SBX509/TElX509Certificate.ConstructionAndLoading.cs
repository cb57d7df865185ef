/*
 * Encodes parts of an X.509 certificate held by TElX509Certificate, and loads certificates and
 * private keys from DER, Base64, PEM, PFX, PKCS#7 and PVK input. Most certificate loaders end in
 * LoadFromBufferChecked, which clears the object, copies the bytes into FPData with their length
 * in FAllSize, and parses them with ReadCertificateChecked. The PFX and PKCS#7 loaders instead
 * parse with a message object and Clone the chosen certificate into this one. Key loaders need
 * FKeyMaterial, which is built from the subject public key info, and pass the private key bytes to
 * its LoadSecret. InternalSaveToBuffer returns the loaded bytes, or rebuilds them when FGenerate
 * is set.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;

using SBASN1Tree;
using SBRDN;
using SBUtils;
using SBStringList;
using SBASN1;
using SBPublicKeyCrypto;
using SBWinCrypt;
using SBPEM;
using static SBUtils.__Global;
using static SBASN1.__Global;
using static SBWinCrypt.__Global;
using static SBPEM.__Global;
namespace SBX509
{
	using SBX509Ext;
	using static SBEncoding.__Global;
	
	public partial class TElX509Certificate : Component
	{

        /// <summary>
        /// Builds a DistributionPoint SEQUENCE from the parts flagged in P.Included, always in the
        /// same order: bit 1 adds the name as [0], bit 4 the reason flags as [1], and bit 2 the CRL
        /// issuer as [2]. If no bit is set, or the name lists are empty, the result is an empty
        /// SEQUENCE.
        /// </summary>
        protected internal byte[] WriteDistributionPoint(TElDistributionPoint P) {
			byte[] result;
			byte[][] bb = null;
			byte[] d = null;
			UInt16 n;
			TElASN1ConstrainedTag t;
			int i;
			object o1;
			object o2;

			SetLength(ref bb, 0);
			if (((P.Included & 1) == 1) && (P.Name.Count > 0)) {
				t = new TElASN1ConstrainedTag();
				try {
					P.Name.SaveToTag(t);
				i = 0;
					// SaveToBuffer runs twice. d is sized from the i left by the first call, the
					// second call fills it, and the last SetLength trims d to the i it reports.
					t.SaveToBuffer(ref d, ref i);
				SetLength(ref d, i);
				t.SaveToBuffer(ref d, ref i);
				SetLength(ref d, i);
				// The first byte, which is the outer tag of the saved name, is overwritten with
				// 0xA0 (context-specific constructed 0). WritePrimitive then wraps the result in a
				// further 0xA0 tag.
				d[0] = 0xA0;
				} finally {
					o1 = t; FreeAndNil(ref o1); t = o1 as TElASN1ConstrainedTag;
				}

				SetLength(ref bb, 1);
				bb[0] = WritePrimitive(0xA0, d);
			}
			if (((P.Included & 4) == 4)) {
				// Moves each set bit of P.ReasonFlags to its position in the encoded bit string.
				// Bits 0x0001 and 0x0080 through 0x0400 stay where they are, while 0x0002 through
				// 0x0040 are mirrored. Example: ReasonFlags 0x0006 gives n = 0x0060. Bits not
				// listed here are dropped.
				n = 0;
				if ((0x0400 & P.ReasonFlags) == 0x0400) n |= 0x0400;
				if ((0x0200 & P.ReasonFlags) == 0x0200) n |= 0x0200;
				if ((0x0100 & P.ReasonFlags) == 0x0100) n |= 0x0100;
				if ((0x0080 & P.ReasonFlags) == 0x0080) n |= 0x0080;
				if ((0x0001 & P.ReasonFlags) == 0x0001) n |= 0x0001;
				if ((0x0002 & P.ReasonFlags) == 0x0002) n |= 0x0040;
				if ((0x0004 & P.ReasonFlags) == 0x0004) n |= 0x0020;
				if ((0x0008 & P.ReasonFlags) == 0x0008) n |= 0x0010;
				if ((0x0010 & P.ReasonFlags) == 0x0010) n |= 0x0008;
				if ((0x0020 & P.ReasonFlags) == 0x0020) n |= 0x0004;
				if ((0x0040 & P.ReasonFlags) == 0x0040) n |= 0x0002;
				d = WriteBitString(GetByteArrayFromWord(n));
				d[0] = 0x81; // context-specific 1
                // bb grows by one slot for each part that is present, so the parts keep the order
                // [0], [1], [2] and absent parts leave no gap.
                int b_len = bb != null ? bb.Length : 0;
                SetLength(ref bb, b_len + 1);
				bb[bb.Length - 1] = d;
			}
			if (((P.Included & 2) == 2) && (P.CRLIssuer.Count > 0)) {
				t = new TElASN1ConstrainedTag();
				try {
					P.CRLIssuer.SaveToTag(t);
				i = 0;
					t.SaveToBuffer(ref d, ref i);
				SetLength(ref d, i);
				t.SaveToBuffer(ref d, ref i);
				SetLength(ref d, i);
				// As with the name, the outer tag of the saved CRL issuer is replaced, here with
				// 0xA2 (context-specific constructed 2). Unlike the name, it is added to bb
				// without a further wrapper.
				d[0] = 0xA2;
				} finally {
					o2 = t; FreeAndNil(ref o2); t = o2 as TElASN1ConstrainedTag;
				}
                int b_len = bb != null ? bb.Length : 0;
                SetLength(ref bb, b_len + 1);
				bb[bb.Length - 1] = d;
			}

			result = WriteSequence(bb);
			return result;
		}

        /// <summary>
        /// Encodes Name as a SEQUENCE of one-element SETs, in index order. Each SET holds SEQUENCE
        /// { OID, PrintableString } for the pair at that index, and every value is written as a
        /// PrintableString whatever its characters. An empty Name gives an empty SEQUENCE.
        /// </summary>
        protected internal byte[] WriteName(TElRelativeDistinguishedName Name) {
			byte[] result;
			byte[][] bb = new byte[Name.Count][];
			byte[][] d = new byte[2][];
			byte[][] n = new byte[1][];

			int i;
			// i_prev is raised to Count, so the do-while covers indexes 0 to Count-1. The if skips
			// the loop entirely when Count is 0.
			int i_prev = Name.Count - 1;
			i = 0;
			if (i <= i_prev) {
				i_prev = i_prev + 1;
				do {
					d[0] = WriteOID(Name.get_OIDs(i));
					d[1] = WritePrintableString(Name.get_Values(i));
					n[0] = WriteSequence(d);
					bb[i] = WriteSet(n);
					i++;
				} while (i != i_prev);
			}

			result = WriteSequence(bb);
			return result;
		}

        /// <summary>
        /// Copies the certificate DER into P and reports its length in Size; on entry, Size is the
        /// caller's capacity. If that is too small, the method returns false and sets Size to the
        /// needed length, so a caller can resize and call again. Example: Size 100 with a 900-byte
        /// certificate returns false with Size 900.
        /// </summary>
        protected internal bool InternalSaveToBuffer(ref byte[] P, ref int Size) {
			bool result;
			
			byte[][] b = null;
			byte[] d;
			bool ok;
			ok = false;

			// Without FGenerate, the bytes loaded earlier into FPData are returned unchanged.
			if (!FGenerate) {
				if (Size < FAllSize) {
					Size = FAllSize;
					ok = false;
				} else {
					Size = FAllSize;
					Move(FPData, 0, P, 0, FAllSize);
					ok = true;
				}
			} else {
				// With FGenerate, the certificate is rebuilt. The TBS part is encoded first
				// because WriteSignatureValue takes those bytes; the three parts are then wrapped
				// in one SEQUENCE.
				SetLength(ref b, 3);

				b[0] = WriteTBSCertificate();
				b[1] = WriteSignatureAlgorithm();
				b[2] = WriteSignatureValue(b[0]);

				d = WriteSequence(b);
                int d_len = d != null ? d.Length : 0;
                if (d_len > Size)
				{
					ok = false;
                    Size = d_len;
				}
				else
				{
                    Move(d, 0, P, 0, d_len);
                    Size = d_len;
					ok = true;
				}
			}

			result = ok;
			return result;
		}

        /// <summary>
        /// Resets the object before a new load. It empties both simple name records and both RDN
        /// lists, sets FAllSize to 0 (which makes CloneChecked do nothing), and frees any key
        /// material, so a loaded private key is lost.
        /// </summary>
        protected internal void ClearData() {
			FIssuerName.Country = "";
			FIssuerName.StateOrProvince = "";
			FIssuerName.Locality = "";
			FIssuerName.Organization = "";
			FIssuerName.OrganizationUnit = "";
			FIssuerName.CommonName = "";
			FIssuerName.EMailAddress = "";

			FSubjectName.Country = "";
			FSubjectName.StateOrProvince = "";
			FSubjectName.Locality = "";
			FSubjectName.Organization = "";
			FSubjectName.OrganizationUnit = "";
			FSubjectName.CommonName = "";
			FSubjectName.EMailAddress = "";

			FAllSize = 0;

			FIssuerRDN.Count = 0;
			FSubjectRDN.Count = 0;

			FGeneratingFromRequest = false;
			
			if (FKeyMaterial != null)
			{
				object o = FKeyMaterial; FreeAndNil(ref o); FKeyMaterial = o as TElPublicKeyMaterial;
			}
		}

		
        protected internal void RaiseInvalidCertificateException() {
            throw new EElCertificateException("No X.509 certificate data found");
		}

        /// <summary>
        /// Splits a DER signature of the form SEQUENCE { INTEGER, INTEGER } into the content bytes
        /// of the two integers. Only the first Size bytes of P are parsed. It returns false,
        /// leaving R and S untouched, if the data does not parse or the top level is not exactly
        /// one SEQUENCE holding exactly two primitive INTEGERs.
        /// </summary>
        protected internal bool ParseDSSSignature(byte[] P, int Size, ref byte[] R, ref byte[] S) {
			bool result;
			
			TElASN1ConstrainedTag t = new TElASN1ConstrainedTag();
			
			TElASN1ConstrainedTag ct;
			
			byte[] b = null;
			SetLength(ref b, Size);

			Move(P, 0, b, 0, Size);
			bool ok = t.LoadFromBuffer(b);

			if (ok) {
				if (t.Count != 1 || !t.GetField(0).IsConstrained || t.GetField(0).TagId != 0x30 /*SB_ASN1_SEQUENCE*/)
					ok = false;
				else {
					ct = (TElASN1ConstrainedTag)(t.GetField(0));
					if ((ct.Count != 2 || ct.GetField(0).IsConstrained || ct.GetField(1).IsConstrained || ct.GetField(0).TagId != 0x02 /*SB_ASN1_INTEGER*/)
						|| ct.GetField(1).TagId != 0x02 /*SB_ASN1_INTEGER*/)
						ok = false;
					else
					{
						byte[] rContent = ((TElASN1SimpleTag) ct.GetField(0)).Content;
						byte[] sContent = ((TElASN1SimpleTag) ct.GetField(1)).Content;
						// A null Content counts as zero length and gives an empty R or S.
						int rLen = rContent != null ? rContent.Length : 0;
						int sLen = sContent != null ? sContent.Length : 0;
						SetLength(ref R, rLen);
						SetLength(ref S, sLen);
						Move(rContent, 0, R, 0, rLen);
						Move(sContent, 0, S, 0, sLen);
						ok = true;
					}
				}
			}

			result = ok;
			return result;
		}

        protected internal void SetupOriginalKeyMaterial() {
		}

		protected internal bool GetCanEncrypt()
		{
			bool result;
            int d = PublicKeyAlgorithm;
            result = (0 == d || 12 == d);
			return result;
		}
		
		protected internal bool GetCanSign()
		{
			bool result;
            int d = PublicKeyAlgorithm;
            result = (0 == d || 4 == d || 11 == d);
			return result;
		}

		protected internal byte GetVersion()
		{
			return FtbsCertificate.FVersion;
		}
		
		protected internal void SetVersion(byte Value)
		{
			FtbsCertificate.FVersion = Value;
		}
		
		/// <summary>
		/// The version and serial number accessors go straight to FtbsCertificate fields.
		/// GetSerialNumber returns the stored array itself, so writing into it changes the
		/// certificate.
		/// </summary>
		protected internal byte[] GetSerialNumber()
		{
			return FtbsCertificate.FSerialNumber;
		}
		
		protected internal void SetSerialNumber(byte[] Value)
		{
			FtbsCertificate.FSerialNumber = Value;
		}

		/// <summary>
		/// Issuer and Subject are the TBS certificate's own string lists, not copies, so edits made
		/// through them change the certificate.
		/// </summary>
		protected internal TElStringList GetIssuer()
		{
			return FtbsCertificate.FIssuer;
		}
		
		protected internal TElStringList GetSubject()
		{
			return FtbsCertificate.FSubject;
		}

		protected internal byte[] GetIssuerUniqueID()
		{
			return FtbsCertificate.FIssuerUniqueID;
		}
		
		protected internal byte[] GetSubjectUniqueID()
		{
			return FtbsCertificate.FSubjectUniqueID;
		}
		
		/// <summary>
		/// Both private key queries return false when there is no key material.
		/// </summary>
		protected internal bool GetPrivateKeyExtractable()
		{
			if (null != FKeyMaterial)
				return FKeyMaterial.Exportable;
			else
				return false;
		}
		
		protected internal bool GetPrivateKeyExists()
		{
			bool result;
			if (null != FKeyMaterial)
				result = FKeyMaterial.SecretKey;
			else
				result = false;
			return result;
		}

        /// <summary>
        /// Rebuilds FKeyMaterial from the subject public key info, with the parameter object's type
        /// choosing the key class. RSA keys are read from the raw key bytes, while DSA, DH and EC
        /// keys come from values stored in the parameters (for EC, the curve OID and point). Empty
        /// raw data returns at once and keeps the existing key material. A parameter type that
        /// matches no branch creates no new key material.
        /// </summary>
        protected internal void SetupKeyMaterial() {
            byte[] buf = null;
            byte[] p = null;
            SetLength(ref p, 0);
            byte[] g = null;
            byte[] q = null;
            SetLength(ref q, 0);
            SetLength(ref g, 0);
            byte[] y = null;
            SetLength(ref y, 0);

            byte[] FRawData = FtbsCertificate.FSubjectPublicKeyInfo.FRawData;
            int FRawData_len = FRawData != null ? FRawData.Length : 0;
            if (FRawData_len > 0)
            {
                // buf receives every byte of FRawData except the first, so a one-byte FRawData
                // gives an empty buf.
                SetLength(ref buf, (FRawData_len - 1));
                Move(FtbsCertificate.FSubjectPublicKeyInfo.FRawData, 1, buf, 0, buf != null ? buf.Length : 0);
            } else
            {
                return;
            }

            if (FKeyMaterial != null) {
                object o = FKeyMaterial;
                FreeAndNil(ref o);
                FKeyMaterial = (TElPublicKeyMaterial)(o);
            }

            // The PSS and OAEP tests come before the plain RSA test, and the first is-test that
            // matches wins. That order lets a PSS or OAEP key also receive its salt size, hash
            // algorithm or label.
            if (FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters is TElRSAPSSSignParameters) {
                FKeyMaterial = new TElRSAKeyMaterial(FCryptoProvider);
                ((TElRSAKeyMaterial)(FKeyMaterial)).RawPublicKey = true;
                ((TElRSAKeyMaterial)(FKeyMaterial)).LoadPublic(buf, 0, buf.Length);
                ((TElRSAKeyMaterial)(FKeyMaterial)).SaltSize = ((TElRSAPSSSignParameters)(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters)).SaltSize;
                ((TElRSAKeyMaterial)(FKeyMaterial)).HashAlgorithm = ((TElRSAPSSSignParameters)(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters)).FHashAlgorithm;
            } else if (FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters is TElRSAOAEPEncryptionParameters) {
                FKeyMaterial = new TElRSAKeyMaterial(FCryptoProvider);
                ((TElRSAKeyMaterial)(FKeyMaterial)).RawPublicKey = true;
                ((TElRSAKeyMaterial)(FKeyMaterial)).LoadPublic(buf, 0, buf.Length);
                ((TElRSAKeyMaterial)(FKeyMaterial)).HashAlgorithm = ((TElRSAOAEPEncryptionParameters)(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters)).FHashAlgorithm;
                ((TElRSAKeyMaterial)(FKeyMaterial)).StrLabel = ((TElRSAOAEPEncryptionParameters)(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters)).FStrLabel;
            } else if (FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters is TElRSAEncryptionParameters) {
                FKeyMaterial = new TElRSAKeyMaterial(FCryptoProvider);
                ((TElRSAKeyMaterial)(FKeyMaterial)).RawPublicKey = true;
                ((TElRSAKeyMaterial)(FKeyMaterial)).LoadPublic(buf, 0, buf.Length);
            } else if (FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters is TElDSAEncryptionParameters) {
                FKeyMaterial = new TElDSAKeyMaterial(FCryptoProvider);
                p = ((TElDSAEncryptionParameters)(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters)).FP;
                q = ((TElDSAEncryptionParameters)(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters)).FQ;
                g = ((TElDSAEncryptionParameters)(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters)).FG;
                y = ((TElDSAEncryptionParameters)(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters)).FY;
                ((TElDSAKeyMaterial)(FKeyMaterial)).ImportPublicKey(p, 0, p != null ? p.Length : 0, q, 0, q != null ? q.Length : 0, g, 0, g != null ? g.Length : 0, y, 0, y != null ? y.Length : 0);
            } else if (FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters is TElECEncryptionParameters) {
                // The curve comes from the key's named-curve OID and the point from the key bytes.
                TElECEncryptionParameters ecParams = (TElECEncryptionParameters)(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters);
                FKeyMaterial = new TElECKeyMaterial(FCryptoProvider);
                ((TElECKeyMaterial)(FKeyMaterial)).Curve = SBCryptoProvBuiltInPKI.TElBuiltInECCryptoKey.CurveByOID(ecParams.FCurveOID);
                ((TElECKeyMaterial)(FKeyMaterial)).LoadPublic(ecParams.FY, 0, ecParams.FY != null ? ecParams.FY.Length : 0);
            } else if (FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters is TElDHEncryptionParameters) {
                FKeyMaterial = new TElDHKeyMaterial(FCryptoProvider);
                p = ((TElDHEncryptionParameters)(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters)).P;
                g = ((TElDHEncryptionParameters)(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters)).G;
                y = ((TElDHEncryptionParameters)(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters)).Y;
                ((TElDHKeyMaterial)(FKeyMaterial)).LoadPublic(p, 0, p != null ? p.Length : 0, g, 0, g != null ? g.Length : 0, y, 0, y != null ? y.Length : 0);
            }
        }
        
        /// <summary>
        /// Sets the issuer of the certificate being generated from FCACert. Its subject name and
        /// RDN become FNewIssuer and FIssuerRDN. FCAKeyIdentifier becomes its subject key
        /// identifier when extension bit 2 is included, and an empty buffer otherwise.
        /// </summary>
        protected internal void AdjustCACertificateProperties() {
			FNewIssuer.Country = FCACert.SubjectName.Country;
			FNewIssuer.StateOrProvince = FCACert.SubjectName.StateOrProvince;
			FNewIssuer.Locality = FCACert.SubjectName.Locality;
			FNewIssuer.Organization = FCACert.SubjectName.Organization;
			FNewIssuer.OrganizationUnit = FCACert.SubjectName.OrganizationUnit;
			FNewIssuer.CommonName = FCACert.SubjectName.CommonName;
			FNewIssuer.EMailAddress = FCACert.SubjectName.EMailAddress;
			FIssuerRDN.Assign(FCACert.SubjectRDN);
			FCACertType = FCACert.PublicKeyAlgorithm;
			FCACertTypeSign = FCACert.SignatureAlgorithm;
			// When the CA's PublicKeyAlgorithm is 0, the type is taken from SignatureAlgorithm: 1,
			// 2, 7, 8, 9 and 10 are kept, and anything else becomes 3. A PublicKeyAlgorithm of 4
			// becomes 5. Example: 0 with SignatureAlgorithm 8 gives 8, and 0 with 5 gives 3.
			if (FCACertType == 0)
			{
				if (FCACertTypeSign == 2)
					FCACertType = 2;
				else if (FCACertTypeSign == 1)
					FCACertType = 1;
				else if (FCACertTypeSign == 7)
					FCACertType = 7;
				else if (FCACertTypeSign == 8)
					FCACertType = 8;
                else if (FCACertTypeSign == 9)
                    FCACertType = 9;
                else if (FCACertTypeSign == 10)
                    FCACertType = 10;
                else
					FCACertType = 3;
			}
			else if (FCACertType == 4)
				FCACertType = 5;

			if ((2 & FCACert.Extensions.Included) == 2)
				FCAKeyIdentifier = FCACert.Extensions.SubjectKeyIdentifier.KeyIdentifier;
			else
				FCAKeyIdentifier = EmptyBuffer;
		}

		/// <summary>
		/// The handle is the one held by FKeyMaterial, separate from the FCertHandle field that
		/// CloneChecked duplicates. Without key material, reads give IntPtr.Zero and writes have no
		/// effect.
		/// </summary>
		protected internal IntPtr GetCertHandle()
		{
            if (FKeyMaterial != null)
                return FKeyMaterial.CertHandle;
            else
                return IntPtr.Zero;
        }

        protected internal void SetCertHandle(IntPtr Value)
        {
            if (FKeyMaterial != null)
                FKeyMaterial.CertHandle = Value; ;
        }

        /// <summary>
        /// Frees the owned objects only on the first call made with Disposing true, and ClearData
        /// runs first to release the key material. base.Dispose runs from the finally block even if
        /// a release throws. A call with Disposing false leaves FDisposed unset, so a later call
        /// with true still frees everything.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            object o;

            if (!FDisposed)
            {
                try
                {
                    if (Disposing)
                    {
                        ClearData();

                        // FCACert is owned here and is freed along with the other helpers.
                        o = FCACert;
                        FreeAndNil(ref o);
                        FCACert = o as TElX509Certificate;
                        o = FtbsCertificate;
                        FreeAndNil(ref o);
                        FtbsCertificate = o as TElTBSCertificate;

                        o = FCertificateExtensions;
                        FreeAndNil(ref o);
                        FCertificateExtensions = o as TElCertificateExtensions;

                        o = FIssuerRDN;
                        FreeAndNil(ref o);
                        FIssuerRDN = o as TElRelativeDistinguishedName;

                        o = FSubjectRDN;
                        FreeAndNil(ref o);
                        FSubjectRDN = o as TElRelativeDistinguishedName;

                        if (FSignatureAlgorithm != null)
                        {
                            o = FSignatureAlgorithm;
                            FreeAndNil(ref o);
                            FSignatureAlgorithm = o as TElEncryptionParameters;
                        }

                        o = FPSSParams;
                        FreeAndNil(ref o);
                        FPSSParams = o as TElRSAPSSSignParameters;

                        o = FOAEPParams;
                        FreeAndNil(ref o);
                        FOAEPParams = o as TElRSAOAEPEncryptionParameters;

                        FDisposed = true;
                    }
                }
                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }

        /// <summary>
        /// Creates the helper objects that Dispose frees later. FPData starts as a 0x1000-byte
        /// buffer, which a load replaces with one of the certificate's exact size.
        /// </summary>
        public TElX509Certificate(Component Owner)
		{
			FtbsCertificate = new TElTBSCertificate();
			SetLength(ref FPData, 0x1000);

			FPSSParams = new TElRSAPSSSignParameters();

			FOAEPParams = new TElRSAOAEPEncryptionParameters();

			FCertificateExtensions = new TElCertificateExtensions();

			FIssuerRDN = new TElRelativeDistinguishedName();
			
			FSubjectRDN = new TElRelativeDistinguishedName();

			FGeneratingFromRequest = false;

			FBelongsTo = 0;

			FPreserveKeyMaterial = false;

			FStrictMode = false;

			FSignatureAlgorithm = null;

			FParent  = null;

			FUseUTF8 = false;

			FGenerationToken = null;

			FDisposed = false;
			FCertHandle = IntPtr.Zero;

			SetLength(ref FPublicKeyBlob, 0);
        }
		
		public TElX509Certificate() : this(null)
		{
		}

        /// <summary>
        /// Copies this certificate into Dest by having Dest reparse its bytes. With CopyPrivateKey
        /// false, the secret part of the copied key is removed.
        /// </summary>
        public void Clone(TElX509Certificate Dest, [DefaultParameterValue(true)] bool CopyPrivateKey) {
			CheckLicenseKey();
			CloneChecked(Dest, CopyPrivateKey);
		}

		/// <summary>What Clone does once the licence is checked (LoadFromBuffer's check).</summary>
		internal void CloneChecked(TElX509Certificate Dest, bool CopyPrivateKey) {
			// Dest is left unchanged when nothing is loaded here or when Dest is null.
			if (FAllSize == 0)
				return;

			byte[] b = null;

			if (Dest == null)
				return;

			// The whole of FPData is copied, which after a load is exactly FAllSize bytes. Dest
			// reparses it with the loader that skips the licence check.
			int dataLen = FPData != null ? FPData.Length : 0;
			SetLength(ref b, dataLen);
			Move(FPData, 0, b, 0, dataLen);
			Dest.LoadFromBufferChecked(b, 0, dataLen);
			Dest.StorageName = StorageName;
			// Any key material Dest built while parsing is released; it is replaced by a clone of
			// this object's key material when there is one.
			if (Dest.FKeyMaterial != null) {
				object o = Dest.FKeyMaterial;
				FreeAndNil(ref o);
				Dest.FKeyMaterial = (TElPublicKeyMaterial)(o);
			}
			if (FKeyMaterial != null) {
				Dest.FKeyMaterial = FKeyMaterial.Clone() as TElPublicKeyMaterial;
				// A copy without the private key also gets BelongsTo 0; a copy with it takes this
				// object's BelongsTo.
				if (!CopyPrivateKey) {
					Dest.FKeyMaterial.ClearSecret();
					Dest.BelongsTo = 0;
				} else
					Dest.BelongsTo = BelongsTo;
			}

			// CertDuplicateCertificateContext adds a reference to the same CryptoAPI context, so
			// each holder releases it separately (a certificate without one has none to share).
			if (FCertHandle != IntPtr.Zero)
				Dest.FCertHandle = CertDuplicateCertificateContext(FCertHandle);
		}

		public void LoadFromBuffer(byte[] Buffer)
		{
            // A null Buffer is passed on with Count 0.
            LoadFromBuffer(Buffer, 0, Buffer != null ? Buffer.Length : 0);
		}

        public void LoadFromBuffer(byte[] Buffer, int StartIndex, int Count) {
			CheckLicenseKey();
			LoadFromBufferChecked(Buffer, StartIndex, Count);
		}

		/// <summary>What LoadFromBuffer does once the licence is checked (ReadCertificate's check).</summary>
		internal void LoadFromBufferChecked(byte[] Buffer, int StartIndex, int Count) {
			byte[] b = null;
			byte[] a = null;

            // A sub-range is first copied into its own array. A call covering the whole buffer
            // from index 0 uses the buffer directly.
            if ((StartIndex != 0) || (Count < (Buffer != null ? Buffer.Length : 0)))
            {
                SetLength(ref a, Count);
                Move(Buffer, StartIndex, a, 0, Count);
            } else
            {
                a = Buffer;
            }

			// Unicode Base64 is tested first, and Count becomes the decoded length (no more than
			// the input's, which b is sized to).
			SetLength(ref b, Count);
			if (IsBase64UnicodeSequence(a))
				Base64UnicodeDecode(a, ref b, ref Count);
			else if (IsBase64Sequence(a))
				Base64Decode(a, ref b, ref Count);
			else
				b = a;

			// Clearing happens before the size check. So input over 32768 bytes after decoding
			// leaves an emptied certificate with FAllSize 0 and returns without an exception; for
			// example, a 40000-byte DER file loads nothing.
			ClearData();

			FCertificateExtensions.ClearExtensions();

            if (Count > 32768)
            {
                return;
            }

			FAllSize = Count;
			SetLength(ref FPData, FAllSize);

			Move(b, 0, FPData, 0, FAllSize);

			// If ReadCertificateChecked throws, FErrorCode stays 255. It becomes 0 only after a
			// parse that returns normally.
			FErrorCode = 255;
			ReadCertificateChecked();
			FErrorCode = 0;
		}
        
		/// <summary>
		/// Reads PEM text: the CERTIFICATE block is loaded, and a private-key block that follows
		/// it is loaded as the certificate's key (PassPhrase opens an encrypted one). Returns 0 or
		/// the PEM decoding error; text with no certificate gives PEM_DECODE_RESULT_INVALID_FORMAT.
		/// </summary>
		public int LoadFromBufferPEM(byte[] Buffer, int StartIndex, int Count, string PassPhrase)
		{
			string Text = System.Text.Encoding.ASCII.GetString(Buffer ?? new byte[0], StartIndex, Count);
			bool CertLoaded = false;
			int Pos = Text.IndexOf("-----BEGIN ", StringComparison.Ordinal);
			while (Pos >= 0)
			{
				// Each block runs from one "-----BEGIN " marker to the next, or to the end of the
				// text, and is decoded on its own. Searching from Pos + 11, the length of the
				// marker, finds the start of the following block.
				int Next = Text.IndexOf("-----BEGIN ", Pos + 11, StringComparison.Ordinal);
				byte[] Block = System.Text.Encoding.ASCII.GetBytes(Next < 0 ? Text.Substring(Pos) : Text.Substring(Pos, Next - Pos));
				byte[] Data = null;
				int Size = 0;
				string Header = "";
				int r = SBPEM.__Global.Decode(Block, ref Data, PassPhrase, ref Size, ref Header);
				// A block that fails to decode ends the call with its error, even if the
				// certificate has already been loaded.
				if (r != 0)
					return r;
				// Only the first block whose header ends in CERTIFICATE is loaded, and later ones
				// are skipped. A PRIVATE KEY block is used only after the certificate, because the
				// key goes into the certificate's key material. A key block placed before the
				// certificate is ignored, as are blocks of any other type.
				if (Header.EndsWith("CERTIFICATE", StringComparison.Ordinal) && !CertLoaded)
				{
					LoadFromBuffer(Data, 0, Size);
					CertLoaded = true;
				}
				else if (Header.EndsWith("PRIVATE KEY", StringComparison.Ordinal) && CertLoaded)
				{
					// The still-encoded block is passed on, so LoadKeyFromBufferPEM decodes it
					// again and applies its own header checks.
					r = LoadKeyFromBufferPEM(Block, PassPhrase);
					if (r != 0)
						return r;
				}
				Pos = Next;
			}
			return CertLoaded ? 0 : SBPEM.__Global.PEM_DECODE_RESULT_INVALID_FORMAT;
		}

		/// <summary>
		/// A Count of 0 or less reads from the current position to the end, which needs a stream
		/// that reports Length. A stream that ends early gives a shorter array rather than an
		/// error.
		/// </summary>
		static byte[] ReadStream(Stream Stream, int Count)
		{
			if (Count <= 0)
				Count = (int)(Stream.Length - Stream.Position);
			byte[] Result = new byte[Count];
			int Done = 0;
			while (Done < Count)
			{
				int r = Stream.Read(Result, Done, Count - Done);
				if (r <= 0)
					break;
				Done += r;
			}
			if (Done < Count)
				SetLength(ref Result, Done);
			return Result;
		}

		/// <summary>
		/// Loads a DER (or Base64) certificate of Count bytes, or the rest of the stream when Count
		/// is 0.
		/// </summary>
		public void LoadFromStream(Stream Stream, int Count = 0)
		{
			LoadFromBuffer(ReadStream(Stream, Count));
		}

		public int LoadFromStreamPEM(Stream Stream, string PassPhrase, int Count = 0)
		{
			byte[] Data = ReadStream(Stream, Count);
			return LoadFromBufferPEM(Data, 0, Data.Length, PassPhrase);
		}

		/// <summary>
		/// Loads the certificate of a PFX file: the one with a private key (its key too), else the
		/// first. Returns 0 or an SB_PKCS12_ERROR_ code.
		/// </summary>
		public int LoadFromBufferPFX(byte[] Buffer, string Password)
		{
			// The message is disposed in the finally block, so the chosen certificate is cloned
			// into this object before the method returns.
			SBPKCS12.TElPKCS12Message Msg = new SBPKCS12.TElPKCS12Message();
			try
			{
				Msg.Password = Password ?? "";
				int r = Msg.LoadFromBuffer(Buffer);
				if (r != 0)
					return r;
				// The first certificate that holds a private key is chosen; if none does, the
				// first certificate.
				TElX509Certificate Chosen = Msg.Certificates[0];
				for (int i = 0; i < Msg.Certificates.Count; i++)
					if (Msg.Certificates[i].PrivateKeyExists)
					{
						Chosen = Msg.Certificates[i];
						break;
					}
				// Clone with true copies the private key too, and Clone runs its own licence
				// check.
				Chosen.Clone(this, true);
				return 0;
			}
			finally
			{
				Msg.Dispose();
			}
		}

		public int LoadFromStreamPFX(Stream Stream, string Password, int Count = 0)
		{
			return LoadFromBufferPFX(ReadStream(Stream, Count), Password);
		}

		/// <summary>
		/// Loads the first certificate of a PKCS#7 certificate file (SPC); 0, or
		/// SB_X509_ERROR_NO_CERTIFICATE when the message holds none.
		/// </summary>
		public int LoadFromStreamSPC(Stream Stream, int Count = 0)
		{
			SBPKCS7.TElPKCS7Message Msg = new SBPKCS7.TElPKCS7Message();
			try
			{
				byte[] Data = ReadStream(Stream, Count);
				int r = Msg.LoadFromBuffer(Data);
				if (r != 0)
					return r;
				// Only signed-data content is accepted. Its first certificate is cloned without a
				// private key.
				if ((Msg.ContentType != SBPKCS7.TSBPKCS7ContentType.ctSignedData) || (Msg.SignedData.Certificates.Count == 0))
					return __Global.SB_X509_ERROR_NO_CERTIFICATE;
				Msg.SignedData.Certificates[0].Clone(this, false);
				return 0;
			}
			finally
			{
				Msg.Dispose();
			}
		}

		/// <summary>
		/// Loads the private key of this certificate's public key: the key material's own secret
		/// format (PKCS#1 for RSA, the DSA parameter SEQUENCE), a PKCS#8 key or a PEM key.
		/// </summary>
		public void LoadKeyFromBuffer(byte[] Buffer)
		{
			LoadKeyFromBuffer(Buffer, 0, Buffer != null ? Buffer.Length : 0);
		}

		/// <summary>
		/// The private key is parsed by the key material built from this certificate's public key,
		/// so a certificate must be loaded first. The accepted format is whatever that key
		/// material's LoadSecret reads.
		/// </summary>
		public void LoadKeyFromBuffer(byte[] Buffer, int StartIndex, int Count)
		{
			if (FKeyMaterial == null)
				throw new EElCertificateException("No certificate is loaded");
			FKeyMaterial.LoadSecret(Buffer, StartIndex, Count);
		}

		public void LoadKeyFromStream(Stream Stream, int Count = 0)
		{
			LoadKeyFromBuffer(ReadStream(Stream, Count));
		}

		/// <summary>
		/// Loads a PEM private key, opened with PassPhrase when encrypted; 0, or the PEM error
		/// (PEM_DECODE_RESULT_INVALID_PASSPHRASE for a wrong pass phrase).
		/// </summary>
		public int LoadKeyFromBufferPEM(byte[] Buffer, string PassPhrase)
		{
			byte[] Data = null;
			int Size = 0;
			string Header = "";
			int r = SBPEM.__Global.Decode(Buffer, ref Data, PassPhrase, ref Size, ref Header);
			if (r != 0)
				return r;
			try
			{
				// For an ENCRYPTED PRIVATE KEY block, the pass phrase is also given to RSA or DSA
				// key material before loading. Other key types do not receive it.
				if ((Header == "ENCRYPTED PRIVATE KEY") && (FKeyMaterial is TElRSAKeyMaterial))
					((TElRSAKeyMaterial)FKeyMaterial).Passphrase = PassPhrase ?? "";
				else if ((Header == "ENCRYPTED PRIVATE KEY") && (FKeyMaterial is TElDSAKeyMaterial))
					((TElDSAKeyMaterial)FKeyMaterial).Passphrase = PassPhrase ?? "";
				LoadKeyFromBuffer(Data, 0, Size);
			}
			catch (Exception)
			{
				// Any exception from loading becomes an error code. For an encrypted block every
				// failure is reported as a wrong pass phrase; otherwise it is reported as an
				// invalid private key.
				return Header == "ENCRYPTED PRIVATE KEY" ? SBPEM.__Global.PEM_DECODE_RESULT_INVALID_PASSPHRASE : __Global.SB_X509_ERROR_INVALID_PRIVATE_KEY;
			}
			return 0;
		}

		public int LoadKeyFromStreamPEM(Stream Stream, string PassPhrase, int Count = 0)
		{
			return LoadKeyFromBufferPEM(ReadStream(Stream, Count), PassPhrase);
		}

		/// <summary>
		/// Loads a PVK file (header, salt, Microsoft key blob; the blob after its first 8 bytes
		/// RC4-encrypted with a key from the password and salt, strong or weak). Returns 0 or an
		/// SB_X509_ERROR_ code.
		/// </summary>
		public int LoadKeyFromBufferPVK(byte[] Buffer, string Password)
		{
			// The header size is the marshalled size of TPVKHeader. The buffer must be at least
			// that long and must start with the expected magic value.
			int HdrSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(TPVKHeader));
			if ((Buffer == null) || (Buffer.Length < HdrSize) || (BitConverter.ToUInt32(Buffer, 0) != 2964713758))
				return __Global.SB_X509_ERROR_INVALID_PVK_FILE;
			// Encrypted, SaltLen and KeyLen are read from offsets 12, 16 and 20. KeyLen must be at
			// least 8 because the first 8 bytes of the blob are never encrypted, and the buffer
			// must hold the header, salt and blob. Example: SaltLen 16 and KeyLen 596 need HdrSize
			// + 612 bytes.
			uint Encrypted = BitConverter.ToUInt32(Buffer, 12), SaltLen = BitConverter.ToUInt32(Buffer, 16), KeyLen = BitConverter.ToUInt32(Buffer, 20);
			if ((KeyLen < 8) || (Buffer.Length < HdrSize + SaltLen + KeyLen))
				return __Global.SB_X509_ERROR_INVALID_PVK_FILE;
			byte[] Salt = CloneBuffer(Buffer, HdrSize, (int)SaltLen);
			byte[] Blob = CloneBuffer(Buffer, HdrSize + (int)SaltLen, (int)KeyLen);
			// An encrypted file gets two attempts: the third argument to PVK_DeriveKey is false on
			// the first and true on the second. A plain file gets one attempt. A failed blob parse
			// or key load moves on to the next attempt.
			for (int Attempt = 0; Attempt < (Encrypted != 0 ? 2 : 1); Attempt++)
			{
				byte[] Plain = CloneBuffer(Blob);
				if (Encrypted != 0)
				{
					byte[] Data = CloneBuffer(Blob, 8, Blob.Length - 8);
					EncryptRC4(__Global.PVK_DeriveKey(BytesOfString(Password ?? ""), Salt, Attempt == 1), ref Data);
					Move(Data, 0, Plain, 8, Data.Length);
				}
				// Key has room for twice the blob length plus 64 bytes. KeySize starts as that
				// capacity and afterwards serves as the length of the converted key.
				byte[] Key = new byte[Plain.Length * 2 + 64];
				int KeySize = Key.Length, BlobType;
				if (SBMSKeyBlob.__Global.ParseMSKeyBlob(Plain, ref Key, ref KeySize, out BlobType) != 0)
					continue;
				try
				{
					LoadKeyFromBuffer(Key, 0, KeySize);
					return 0;
				}
				catch (Exception)
				{
				}
			}
			// Once every attempt has failed, an encrypted file reports a wrong password and a
			// plain one reports an invalid private key.
			return Encrypted != 0 ? __Global.SB_X509_ERROR_INVALID_PASSWORD : __Global.SB_X509_ERROR_INVALID_PRIVATE_KEY;
		}

		public int LoadKeyFromStreamPVK(Stream Stream, string Password, int Count = 0)
		{
			return LoadKeyFromBufferPVK(ReadStream(Stream, Count), Password);
		}

		/// <summary>
		/// .NET key blobs are not read, as SaveKeyToBufferNET writes none.
		/// </summary>
		public int LoadKeyFromStreamNET(Stream Stream, string Password, int Count = 0)
		{
			return -1;
		}

		public int LoadFromBufferPEM(byte[] Buffer, string PassPhrase)
		{
			int result;
			// A null Buffer becomes Count 0 and empty text. No block is found, so the result is
			// PEM_DECODE_RESULT_INVALID_FORMAT.
			result = LoadFromBufferPEM(Buffer, 0, Buffer != null ? Buffer.Length : 0, PassPhrase);
			return result;
		}

	} // class TElX509Certificate
}
