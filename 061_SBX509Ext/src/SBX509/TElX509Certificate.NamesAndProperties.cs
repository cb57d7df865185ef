/*
 * Builds and parses the name, serial-number and public-key parts of an X.509 certificate's DER
 * encoding, and exposes the certificate's state as properties. WriteIssuer and WriteSubject
 * produce a Name SEQUENCE either from the parsed RDN lists or, when those are empty, from the
 * simple FNewIssuer/FNewSubject fields. ReadRDN, ReadDateTime and ReadSubjectPublicKeyInfo are the
 * parsing counterparts: they check tag types and throw EElCertificateException("Invalid
 * certificate data") on any mismatch. ReadSubjectPublicKeyInfo fills
 * FtbsCertificate.FSubjectPublicKeyInfo, FPublicKeyBlob and the PSS or OAEP parameter objects that
 * the PSSParams and OAEPParams properties return.
 */
using System;
using System.ComponentModel;
using System.IO;
using SBASN1Tree;
using SBUtils;
using SBRDN;
using SBX509Ext;
using SBCryptoProv;
using SBPublicKeyCrypto;

#pragma warning disable 1591
namespace SBX509
{
	public partial class
		TElX509Certificate : Component
	{
		/// <summary>
		/// Returns the shared MetaClass singleton; the static DetectKeyFileFormat and
		/// DetectCertFileFormat methods below call through the same instance.
		/// </summary>
		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		#region Methods
		/// <summary>
		/// Returns the issuer as a DER SEQUENCE of SETs, each holding one SEQUENCE {OID, value}.
		/// FIssuerRDN takes priority; FNewIssuer is used only when FIssuerRDN has no entries. For
		/// example, with Country "US", CommonName "Test" and UseUTF8 false, the result holds two
		/// SETs: Country first, then CommonName, each value as a PrintableString.
		/// </summary>
		public byte[] WriteIssuer()
		{
			// b is the scratch pair [OID, value] and n is the one-element SET body. Both are
			// refilled for every attribute, while d collects the finished SETs in output order.
			byte[][] b = default(byte[][]); SBUtils.__Global.SetLength(ref b, 2);
			// d starts at length 0. In the field-based branch it grows by one per non-empty field,
			// so its final length counts the fields actually written.
			byte[][] d = default(byte[][]), n = default(byte[][]); SBUtils.__Global.SetLength(ref n, 1); SBUtils.__Global.SetLength(ref d, 0);
			int r, i;
			// Field-based branch. Attributes are emitted in a fixed order (Country,
			// StateOrProvince, Locality, Organization, OrganizationUnit, CommonName,
			// EMailAddress), and null or empty strings are skipped.
			if (FIssuerRDN.Count == 0)
			{
				if ((FNewIssuer.Country != null ? FNewIssuer.Country.Length : 0) > 0)
				{
					// The attribute type comes from a constant OID byte literal, which is
					// DER-wrapped by WriteOID.
					b[0] = SBASN1.__Global.WriteOID(((SBUtils.TBufferTypeConst)"U\u0004\u0006").Data);
					// UseUTF8 selects UTF8String over PrintableString for every text attribute
					// except the e-mail one.
					if (this.UseUTF8)
						b[1] = SBASN1.__Global.WriteUTF8String(FNewIssuer.Country);
					else
						b[1] = SBASN1.__Global.WritePrintableString(FNewIssuer.Country);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						// Appends one element to d by reading its current length, growing it by
						// one and writing the new SET at the old end.
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}
				if ((FNewIssuer.StateOrProvince != null ? FNewIssuer.StateOrProvince.Length : 0) > 0)
				{
					b[0] = SBASN1.__Global.WriteOID(((SBUtils.TBufferTypeConst)"U\u0004\u0008").Data);
					if (this.UseUTF8)
						b[1] = SBASN1.__Global.WriteUTF8String(FNewIssuer.StateOrProvince);
					else
						b[1] = SBASN1.__Global.WritePrintableString(FNewIssuer.StateOrProvince);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}
				if ((FNewIssuer.Locality != null ? FNewIssuer.Locality.Length : 0) > 0)
				{
					b[0] = SBASN1.__Global.WriteOID(((SBUtils.TBufferTypeConst)"U\u0004\u0007").Data);
					if (this.UseUTF8)
						b[1] = SBASN1.__Global.WriteUTF8String(FNewIssuer.Locality);
					else
						b[1] = SBASN1.__Global.WritePrintableString(FNewIssuer.Locality);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}
				if ((FNewIssuer.Organization != null ? FNewIssuer.Organization.Length : 0) > 0)
				{
					b[0] = SBASN1.__Global.WriteOID(((SBUtils.TBufferTypeConst)"U\u0004\n").Data);
					if (this.UseUTF8)
						b[1] = SBASN1.__Global.WriteUTF8String(FNewIssuer.Organization);
					else
						b[1] = SBASN1.__Global.WritePrintableString(FNewIssuer.Organization);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}
				if ((FNewIssuer.OrganizationUnit != null ? FNewIssuer.OrganizationUnit.Length : 0) > 0)
				{
					b[0] = SBASN1.__Global.WriteOID(((SBUtils.TBufferTypeConst)"U\u0004\u000B").Data);
					if (this.UseUTF8)
						b[1] = SBASN1.__Global.WriteUTF8String(FNewIssuer.OrganizationUnit);
					else
						b[1] = SBASN1.__Global.WritePrintableString(FNewIssuer.OrganizationUnit);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}
				if ((FNewIssuer.CommonName != null ? FNewIssuer.CommonName.Length : 0) > 0)
				{
					b[0] = SBASN1.__Global.WriteOID(((SBUtils.TBufferTypeConst)"U\u0004\u0003").Data);
					if (this.UseUTF8)
						b[1] = SBASN1.__Global.WriteUTF8String(FNewIssuer.CommonName);
					else
						b[1] = SBASN1.__Global.WritePrintableString(FNewIssuer.CommonName);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}
				if ((FNewIssuer.EMailAddress != null ? FNewIssuer.EMailAddress.Length : 0) > 0)
				{
					// The e-mail attribute always uses IA5String, whatever UseUTF8 is set to.
					b[0] = SBASN1.__Global.WriteOID(SBConstants.__Global.SB_CERT_OID_EMAIL.Data);
					b[1] = SBASN1.__Global.WriteIA5String(FNewIssuer.EMailAddress);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}
				// If every field was empty, nothing was appended; an empty Name is refused with an
				// exception instead of being encoded.
				if (((d != null) ? d.Length : 0) == 0)
					throw new EElCertificateException("Issuer fields are empty");
			}
			else
			{
				// RDN branch. d is sized once, and entry i becomes SET i, so each entry ends up in
				// its own single-element SET in list order.
				SBUtils.__Global.SetLength(ref d, FIssuerRDN.Count);
				for (i = 0; i <= FIssuerRDN.Count - 1; i++)
				{
					b[0] = SBASN1.__Global.WriteOID(FIssuerRDN.get_OIDs(i));
					// Tag 0 means no stored tag, so the string type is chosen here: IA5 for the
					// e-mail OID, otherwise UTF8 or Printable per UseUTF8. A nonzero tag writes
					// the raw value under that exact tag.
					if (FIssuerRDN.get_Tags(i) == 0)
						if (SBUtils.__Global.CompareContent(SBConstants.__Global.SB_CERT_OID_EMAIL, FIssuerRDN.get_OIDs(i)))
							b[1] = SBASN1.__Global.WriteIA5String(FIssuerRDN.get_Values(i));
						else
							if (this.UseUTF8)
								b[1] = SBASN1.__Global.WriteUTF8String(FIssuerRDN.get_Values(i));
							else
								b[1] = SBASN1.__Global.WritePrintableString(FIssuerRDN.get_Values(i));
					else
						b[1] = SBASN1.__Global.WritePrimitive(FIssuerRDN.get_Tags(i), FIssuerRDN.get_Values(i));
					n[0] = SBASN1.__Global.WriteSequence(b);
					d[i] = SBASN1.__Global.WriteSet(n);
				}
			}
			// Wraps the collected SETs in the outer SEQUENCE for both branches.
			return SBASN1.__Global.WriteSequence(d);
		}

		/// <summary>
		/// Encodes the stored serial as a DER INTEGER; a null or empty serial is written as the
		/// integer 0 rather than failing.
		/// </summary>
		public byte[] WriteSerialNumber()
		{
			byte[] content = FtbsCertificate.FSerialNumber;
			if ((content != null ? content.Length : 0) > 0)
				return SBASN1.__Global.WriteInteger(FtbsCertificate.FSerialNumber, 2);
			else
				return SBASN1.__Global.WriteInteger(0, 2);
		}

		/// <summary>
		/// Same algorithm as WriteIssuer, applied to FSubjectRDN and FNewSubject, with the error
		/// message naming the subject instead.
		/// </summary>
		public byte[] WriteSubject()
		{
			byte[][] b = default(byte[][]); SBUtils.__Global.SetLength(ref b, 2);
			byte[][] d = default(byte[][]), n = default(byte[][]); SBUtils.__Global.SetLength(ref n, 1); SBUtils.__Global.SetLength(ref d, 0);
			int r, i;
			// FNewSubject is consulted only when FSubjectRDN has no entries.
			if (FSubjectRDN.Count == 0)
			{
				if ((FNewSubject.Country != null ? FNewSubject.Country.Length : 0) > 0)
				{
					b[0] = SBASN1.__Global.WriteOID(((SBUtils.TBufferTypeConst)"U\u0004\u0006").Data);
					if (this.UseUTF8)
						b[1] = SBASN1.__Global.WriteUTF8String(FNewSubject.Country);
					else
						b[1] = SBASN1.__Global.WritePrintableString(FNewSubject.Country);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}
				if ((FNewSubject.StateOrProvince != null ? FNewSubject.StateOrProvince.Length : 0) > 0)
				{
					b[0] = SBASN1.__Global.WriteOID(((SBUtils.TBufferTypeConst)"U\u0004\u0008").Data);
					if (this.UseUTF8)
						b[1] = SBASN1.__Global.WriteUTF8String(FNewSubject.StateOrProvince);
					else
						b[1] = SBASN1.__Global.WritePrintableString(FNewSubject.StateOrProvince);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}
				if ((FNewSubject.Locality != null ? FNewSubject.Locality.Length : 0) > 0)
				{
					b[0] = SBASN1.__Global.WriteOID(((SBUtils.TBufferTypeConst)"U\u0004\u0007").Data);
					if (this.UseUTF8)
						b[1] = SBASN1.__Global.WriteUTF8String(FNewSubject.Locality);
					else
						b[1] = SBASN1.__Global.WritePrintableString(FNewSubject.Locality);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}
				if ((FNewSubject.Organization != null ? FNewSubject.Organization.Length : 0) > 0)
				{
					b[0] = SBASN1.__Global.WriteOID(((SBUtils.TBufferTypeConst)"U\u0004\n").Data);
					if (this.UseUTF8)
						b[1] = SBASN1.__Global.WriteUTF8String(FNewSubject.Organization);
					else
						b[1] = SBASN1.__Global.WritePrintableString(FNewSubject.Organization);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}
				if ((FNewSubject.OrganizationUnit != null ? FNewSubject.OrganizationUnit.Length : 0) > 0)
				{
					b[0] = SBASN1.__Global.WriteOID(((SBUtils.TBufferTypeConst)"U\u0004\u000B").Data);
					if (this.UseUTF8)
						b[1] = SBASN1.__Global.WriteUTF8String(FNewSubject.OrganizationUnit);
					else
						b[1] = SBASN1.__Global.WritePrintableString(FNewSubject.OrganizationUnit);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}
				if ((FNewSubject.CommonName != null ? FNewSubject.CommonName.Length : 0) > 0)
				{
					b[0] = SBASN1.__Global.WriteOID(((SBUtils.TBufferTypeConst)"U\u0004\u0003").Data);
					if (this.UseUTF8)
						b[1] = SBASN1.__Global.WriteUTF8String(FNewSubject.CommonName);
					else
						b[1] = SBASN1.__Global.WritePrintableString(FNewSubject.CommonName);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}
				if ((FNewSubject.EMailAddress != null ? FNewSubject.EMailAddress.Length : 0) > 0)
				{
					b[0] = SBASN1.__Global.WriteOID(SBConstants.__Global.SB_CERT_OID_EMAIL.Data);
					b[1] = SBASN1.__Global.WriteIA5String(FNewSubject.EMailAddress);
					n[0] = SBASN1.__Global.WriteSequence(b);
					{
						r = ((d != null) ? d.Length : 0);
						SBUtils.__Global.SetLength(ref d, r + 1);
						d[r] = SBASN1.__Global.WriteSet(n);
					}
				}

				// A subject with no non-empty fields throws rather than producing an empty
				// SEQUENCE.
				if (((d != null) ? d.Length : 0) == 0)
					throw new EElCertificateException("Subject fields are empty");
			}
			else
			{
				SBUtils.__Global.SetLength(ref d, FSubjectRDN.Count);
				for (i = 0; i <= FSubjectRDN.Count - 1; i++)
				{
					b[0] = SBASN1.__Global.WriteOID(FSubjectRDN.get_OIDs(i));
					// The e-mail comparison passes its arguments in the opposite order from
					// WriteIssuer; the choice of string type per tag and flag is otherwise
					// identical.
					if (FSubjectRDN.get_Tags(i) == 0)
						if (SBUtils.__Global.CompareContent(FSubjectRDN.get_OIDs(i), SBConstants.__Global.SB_CERT_OID_EMAIL))
							b[1] = SBASN1.__Global.WriteIA5String(FSubjectRDN.get_Values(i));
						else
							if (this.UseUTF8)
								b[1] = SBASN1.__Global.WriteUTF8String(FSubjectRDN.get_Values(i));
							else
								b[1] = SBASN1.__Global.WritePrintableString(FSubjectRDN.get_Values(i));
					else
						b[1] = SBASN1.__Global.WritePrimitive(FSubjectRDN.get_Tags(i), FSubjectRDN.get_Values(i));
					n[0] = SBASN1.__Global.WriteSequence(b);
					d[i] = SBASN1.__Global.WriteSet(n);
				}
			}
			return SBASN1.__Global.WriteSequence(d);
		}

		/// <summary>
		/// Reports false whenever no private key is present; otherwise the result is whatever
		/// FKeyMaterial.Valid reports.
		/// </summary>
		public bool IsKeyValid()
		{
			bool result = false;
			if (!PrivateKeyExists)
				return result;

			return FKeyMaterial.Valid;
		}

		/// <summary>
		/// Static convenience wrappers that forward format detection to MetaClass.instance, so
		/// callers need no certificate object.
		/// </summary>
		public static int DetectKeyFileFormat(Stream Stream, string Password)
		{
			return TElX509Certificate.MetaClass.instance.DetectKeyFileFormat(Stream, Password);
		}

		public static int DetectKeyFileFormat(string FileName, string Password)
		{
			return TElX509Certificate.MetaClass.instance.DetectKeyFileFormat(FileName, Password);
		}

		public static int DetectCertFileFormat(Stream Stream)
		{
			return TElX509Certificate.MetaClass.instance.DetectCertFileFormat(Stream);
		}

		public static int DetectCertFileFormat(string FileName)
		{
			return TElX509Certificate.MetaClass.instance.DetectCertFileFormat(FileName);
		}
		#endregion

		#region Properties

		public byte[] CertificateBinary
		{
			get { return FPData; }
		}

		public int CertificateSize
		{
			get { return FAllSize; }
		}

		public int SignatureAlgorithm
		{
			get { return FSignatureAlgorithmInt; }
		}

		public byte[] Signature
		{
			get { return FSignatureValue; }
		}

		/// <summary>
		/// Version, SerialNumber, ValidFrom, ValidTo and CertHandle route through Get/Set methods
		/// rather than exposing a field directly.
		/// </summary>
		public byte Version
		{
			get { return GetVersion(); }
			set { SetVersion(value); }
		}

		public byte[] SerialNumber
		{
			get { return GetSerialNumber(); }
			set { SetSerialNumber(value); }
		}

		/// <summary>
		/// Filled by ReadSubjectPublicKeyInfo through Assign when the key's algorithm parameters
		/// are RSA-PSS; OAEPParams is filled the same way for OAEP.
		/// </summary>
		public TElRSAPSSSignParameters PSSParams
		{
			get { return FPSSParams; }
		}

		public TElRSAOAEPEncryptionParameters OAEPParams
		{
			get { return FOAEPParams; }
		}

		public DateTime ValidFrom
		{
			get { return GetValidFrom(); }
			set { SetValidFrom(value); }
		}

		public DateTime ValidTo
		{
			get { return GetValidTo(); }
			set { SetValidTo(value); }
		}

		public int BelongsTo
		{
			get { return FBelongsTo; }
			set { FBelongsTo = value; }
		}

		public IntPtr CertHandle
		{
			get { return GetCertHandle(); }
			set { SetCertHandle(value); }
		}

		public byte[] IssuerUniqueID
		{
			get { return GetIssuerUniqueID(); }
		}

		public byte[] SubjectUniqueID
		{
			get { return GetSubjectUniqueID(); }
		}

		public int PublicKeyAlgorithm
		{
			get { return GetPublicKeyAlgorithm(); }
		}

		/// <summary>
		/// IsKeyValid depends on this to decide whether to consult KeyMaterial at all.
		/// </summary>
		public bool PrivateKeyExists
		{
			get { return GetPrivateKeyExists(); }
		}

		public bool PrivateKeyExtractable
		{
			get { return GetPrivateKeyExtractable(); }
		}

		public bool CAAvailable
		{
			get { return FCAAvailable; }
			set { FCAAvailable = value; }
		}

		public bool SelfSigned
		{
			get { return GetCertificateSelfSigned(); }
		}

		public TName IssuerName
		{
			get { return FIssuerName; }
		}

		public TName SubjectName
		{
			get { return FSubjectName; }
		}

		public TElRelativeDistinguishedName IssuerRDN
		{
			get { return FIssuerRDN; }
		}

		public TElRelativeDistinguishedName SubjectRDN
		{
			get { return FSubjectRDN; }
		}

		public TElCertificateExtensions Extensions
		{
			get { return FCertificateExtensions; }
		}

		public TElBaseCertStorage CertStorage
		{
			get { return FCertStorage; }
			set { FCertStorage = value; }
		}

		public string StorageName
		{
			get { return FStorageName; }
			set { FStorageName = value; }
		}

		public bool PreserveKeyMaterial
		{
			get { return FPreserveKeyMaterial; }
			set { FPreserveKeyMaterial = value; }
		}

		public bool CanEncrypt
		{
			get { return GetCanEncrypt(); }
		}

		public bool CanSign
		{
			get { return GetCanSign(); }
		}

		public bool StrictMode
		{
			get { return FStrictMode; }
			set { FStrictMode = value; }
		}

		/// <summary>
		/// Read by WriteIssuer and WriteSubject at encoding time; changing it afterwards does not
		/// alter names that were already written.
		/// </summary>
		public bool UseUTF8
		{
			get { return FUseUTF8; }
			set { FUseUTF8 = value; }
		}

		public TElX509CertificateChain Chain
		{
			get { return FChain; }
			set { FChain = value; }
		}

		/// <summary>The label of the certificate's object on a PKCS#11 token, when it came from one.</summary>
		public string PKCS11Label { get; set; }

		public TElPublicKeyMaterial KeyMaterial
		{
			get { return FKeyMaterial; }
		}

		/// <summary>
		/// Exposes FNegativeSerial directly; this property has no setter.
		/// </summary>
		public bool NegativeSerial
		{
			get { return FNegativeSerial; }
		}

		public TElCustomCryptoProvider CryptoProvider
		{
			get { return FCryptoProvider; }
			set { FCryptoProvider = value; }
		}
		#endregion

		/// <summary>
		/// Rebuilds Name from a DER Name SEQUENCE. Every attribute gets its outer SET index as its
		/// group, so two attributes in the same SET (i = 1) both get group 1.
		/// </summary>
		void ReadRDN(TElASN1ConstrainedTag Seq, TElRelativeDistinguishedName Name)
		{
			// Name is cleared first, so a parse that fails midway leaves only the entries read so
			// far.
			Name.Clear();
			TElASN1ConstrainedTag fld, fld1;
			byte[] s, tmp = null;
			int i, j, toFree, r;
			for (i = 0; i <= Seq.Count - 1; i++)
			{
				// Each element of the Name must be a constructed SET (tag 49).
				if (!Seq.GetField(i).CheckType((byte)(49), true))
					throw new EElCertificateException("Invalid certificate data");

				fld = Seq.GetField(i) as TElASN1ConstrainedTag;
				for (j = 0; j <= fld.Count - 1; j++)
				{
					if (!fld.GetField(j).CheckType((byte)(48), true))
						throw new EElCertificateException("Invalid certificate data");

					fld1 = fld.GetField(j) as TElASN1ConstrainedTag;
					// Each attribute must be a SEQUENCE with exactly two fields, the first being a
					// primitive OID (tag 6).
					if (fld1.Count != 2 || !fld1.GetField(0).CheckType((byte)(6), false))
						throw new EElCertificateException("Invalid certificate data");

					s = (fld1.GetField(0) as TElASN1SimpleTag).Content;
					// A primitive value is stored as its content bytes together with its own tag
					// id, which WriteIssuer/WriteSubject later reuse through WritePrimitive.
					if (!fld1.GetField(1).IsConstrained)
					{
						r = Name.Add(s, (fld1.GetField(1) as TElASN1SimpleTag).Content, (byte) ((fld1.GetField(1) as TElASN1SimpleTag).TagId));
						Name.set_Groups(r, i);
					}
					else
					{
						// A constructed value is stored as its whole encoding with tag 0.
						// SaveToBuffer is called first with toFree at 0, the buffer is then sized
						// to the toFree it reports, and the real write follows.
						toFree = 0;
						fld1.GetField(1).SaveToBuffer(ref tmp, ref toFree);
						SBUtils.__Global.SetLength(ref tmp, toFree);
						fld1.GetField(1).SaveToBuffer(ref tmp, ref toFree);
						SBUtils.__Global.SetLength(ref tmp, toFree);
						r = Name.Add(s, tmp, 0);
						Name.set_Groups(r, i);
					}
				}
			}
		}

		/// <summary>
		/// Accepts only UTCTime (tag 23) or GeneralizedTime (tag 24); the content bytes are turned
		/// into a string and then parsed. Any other tag throws.
		/// </summary>
		DateTime ReadDateTime(TElASN1CustomTag Tag)
		{
			if (Tag.CheckType((byte)(23), false))
				return SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes((Tag as TElASN1SimpleTag).Content));
			else if (Tag.CheckType((byte)(24), false))
				return SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes((Tag as TElASN1SimpleTag).Content));
			else
				throw new EElCertificateException("Invalid certificate data");
		}

		/// <summary>
		/// Parses SubjectPublicKeyInfo. It sets the algorithm code and parameters, keeps the raw
		/// BIT STRING content, and stores the key bytes in FPublicKeyBlob.
		/// </summary>
		void ReadSubjectPublicKeyInfo(TElASN1ConstrainedTag Tag)
		{
			// Requires exactly two fields: a constructed SEQUENCE (algorithm identifier) followed
			// by a primitive BIT STRING (tag 3).
			if (!(Tag.Count == 2 && Tag.GetField(0).CheckType((byte)(48), true)) || !Tag.GetField(1).CheckType((byte)(3), false))
				throw new EElCertificateException("Invalid certificate data");

			// Every failure inside, including one from parameter or key loading, is rethrown as
			// the same generic EElCertificateException.
			try
			{
				// ReadAlgorithmIdentifier replaces FEncryptionParameters, and the runtime type of
				// the result picks the numeric algorithm code in the chain below. If that type is
				// none of the listed ones, including null, the code is 65535.
				__Global.ReadAlgorithmIdentifier(Tag.GetField(0) as TElASN1ConstrainedTag, ref this.FtbsCertificate.FSubjectPublicKeyInfo.FEncryptionParameters);
				if (FtbsCertificate.FSubjectPublicKeyInfo.FEncryptionParameters is TElRSAPSSSignParameters)
				{
					// The PSS test comes before the general RSA test, so PSS parameters get their
					// own code rather than the plain RSA one; the same holds for OAEP.
					FtbsCertificate.FSubjectPublicKeyInfo.FPublicKeyAlgorithm = 11;
					FPSSParams.Assign(FtbsCertificate.FSubjectPublicKeyInfo.FEncryptionParameters);
				}
				else
					if (FtbsCertificate.FSubjectPublicKeyInfo.FEncryptionParameters is TElRSAOAEPEncryptionParameters)
					{
						FtbsCertificate.FSubjectPublicKeyInfo.FPublicKeyAlgorithm = 12;
						FOAEPParams.Assign(FtbsCertificate.FSubjectPublicKeyInfo.FEncryptionParameters);
					}
					else
						if (FtbsCertificate.FSubjectPublicKeyInfo.FEncryptionParameters is TElRSAEncryptionParameters)
							FtbsCertificate.FSubjectPublicKeyInfo.FPublicKeyAlgorithm = 0;
						else
							if (FtbsCertificate.FSubjectPublicKeyInfo.FEncryptionParameters is TElDSAEncryptionParameters)
								FtbsCertificate.FSubjectPublicKeyInfo.FPublicKeyAlgorithm = 4;
							else
								if (FtbsCertificate.FSubjectPublicKeyInfo.FEncryptionParameters is TElDHEncryptionParameters)
									FtbsCertificate.FSubjectPublicKeyInfo.FPublicKeyAlgorithm = 6;
								else
								if (FtbsCertificate.FSubjectPublicKeyInfo.FEncryptionParameters is TElECEncryptionParameters)
									FtbsCertificate.FSubjectPublicKeyInfo.FPublicKeyAlgorithm = 21;
								else
									FtbsCertificate.FSubjectPublicKeyInfo.FPublicKeyAlgorithm = 65535;

				// The first BIT STRING content byte is the unused-bits count, and it must be 0 for
				// a byte-aligned key.
				byte[] content = (Tag.GetField(1) as TElASN1SimpleTag).Content;
				if ((content != null ? content.Length : 0) < 1 || content[0] != 0)
					throw new EElCertificateException("Invalid certificate data");

				// FRawData keeps the content including the leading 0 byte. Content [00, A, B, C]
				// is stored whole here, and the next line reduces it to the three key bytes [A, B,
				// C].
				FtbsCertificate.FSubjectPublicKeyInfo.FRawData = content;
				content = SBUtils.__Global.CloneBuffer(content, 1, (content != null ? content.Length : 0) - 1);
				// An EC public key is the encoded point itself, not an ASN.1 structure.
				if (FtbsCertificate.FSubjectPublicKeyInfo.FEncryptionParameters is TElECEncryptionParameters)
				{
					((TElECEncryptionParameters)FtbsCertificate.FSubjectPublicKeyInfo.FEncryptionParameters).FY = content;
					// EC keys stop here, so the ASN.1 parse below is never attempted for them.
					FPublicKeyBlob = SBUtils.__Global.CloneBuffer(content);
					return;
				}
				TElASN1ConstrainedTag subjectPublicKey = new TElASN1ConstrainedTag();
				try
				{
					// A key that does not parse as ASN.1 is tolerated only for algorithm code
					// 65535; for known algorithms it throws.
					if (!subjectPublicKey.LoadFromBuffer(content) && FtbsCertificate.FSubjectPublicKeyInfo.FPublicKeyAlgorithm != 65535)
						throw new EElCertificateException("Invalid certificate data");

					SBUtils.__Global.SetLength(ref FPublicKeyBlob, (content != null ? content.Length : 0));
					SBUtils.__Global.Move(content, 0, FPublicKeyBlob, 0, FPublicKeyBlob != null ? FPublicKeyBlob.Length : 0);
					// LoadPublicKey receives the parsed key structure only when parameters exist,
					// while FPublicKeyBlob above is filled either way.
					if (FtbsCertificate.FSubjectPublicKeyInfo.FEncryptionParameters != null)
						FtbsCertificate.FSubjectPublicKeyInfo.FEncryptionParameters.LoadPublicKey(subjectPublicKey);
				}
				finally
				{
					// The temporary ASN.1 tree is released in finally, so it is freed whether
					// LoadPublicKey succeeds or throws.
					object temp = subjectPublicKey;
					SBUtils.__Global.FreeAndNil(ref temp);
					subjectPublicKey = temp as TElASN1ConstrainedTag;
				}
			}
			catch
			{
				// Inner exceptions are replaced by this single generic message, and their original
				// detail is not carried on.
				throw new EElCertificateException("Invalid certificate data");
			}
		}
	}
}
