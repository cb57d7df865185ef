/*
 * Holds a CMS signer identifier made of a certificate hash, an optional issuer given as general
 * names, and a serial number, and converts it to and from DER. The identifier type selects the
 * encoding. The ESSCertID type uses a bare 20-byte SHA-1 octet string, while the other types use a
 * hash structure written by the hash object. Load and Import both branch on the type, so it must
 * be set before either is called. Clear, which the constructor runs, resets the type to ESSCertID.
 * The issuer/serial pair is written only when the issuer list is non-empty, and it is read only
 * when the sequence has a second element.
 */
using System;
using System.Runtime.InteropServices;

namespace SBCMS
{
	/// <summary>
	/// Encapuslates signer identifier.
	/// </summary>
	[StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElCMSSignerIdentifier : SBUtils.TSBDisposableBase
	{
		// Private declarations
		protected internal TElCMSHash FHash;

		protected internal SBX509Ext.TElGeneralNames FIssuer;

		protected internal byte[] FSerialNumber;

		protected internal TSBCMSSignerIdentifierType FSignerIdentifierType;

		/// <summary>
		/// Value must decode to exactly one top-level SEQUENCE with one or two elements. Any other
		/// shape throws EElCMSError, and the temporary tag is freed in every case.
		/// </summary>
		protected internal void Load(byte[] Value)
		{
			SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (!Tag.LoadFromBuffer(Value))
				{
					throw new EElCMSError("Invalid signer identifier");
				}
				if (Tag.Count != 1 || !Tag.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
				{
					throw new EElCMSError("Invalid signer identifier");
				}
				SBASN1Tree.TElASN1ConstrainedTag mainSeq = Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
				if (mainSeq.Count < 1 || mainSeq.Count > 2)
				{
					throw new EElCMSError("Invalid signer identifier");
				}
				// In ESSCertID mode the first element must be an octet string, and the algorithm
				// is set to SHA-1 without checking the value's length.
				if (FSignerIdentifierType == TSBCMSSignerIdentifierType.sitESSCertID)
				{
					if (mainSeq.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false))
					{
                        FHash.FHashValue = (mainSeq.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
					}
					else
					{
						throw new EElCMSError("Invalid signer identifier");
					}
					FHash.FHashAlgorithm = (int)SBConstants.__Global.SB_ALGORITHM_HSH_SHA1;
				}
				else
				{
					// In other modes the first element may be a full hash structure, loaded with
					// its own algorithm, or a bare octet string, which is taken as SHA-1.
					if (mainSeq.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					{
						FHash.LoadFromTag(mainSeq.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
					}
					else
					{
						if (mainSeq.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_OCTETSTRING, false))
						{
							FHash.FHashValue = (mainSeq.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
							FHash.FHashAlgorithm = (int)SBConstants.__Global.SB_ALGORITHM_HSH_SHA1;
						}
						else
						{
							throw new EElCMSError("Invalid signer identifier");
						}
					}
				}
				if (mainSeq.Count == 2)
				{
					if (!mainSeq.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true))
					{
						throw new EElCMSError("Invalid signer identifier");
					}
					SBASN1Tree.TElASN1ConstrainedTag issuerSerial = (SBASN1Tree.TElASN1ConstrainedTag)mainSeq.GetField(1);
					// The issuer and serial are loaded only when the inner sequence is exactly a
					// SEQUENCE followed by an INTEGER. Otherwise, as when there is no second
					// element, Issuer and SerialNumber keep the values they had before Load.
					if ((issuerSerial.Count == 2) && (issuerSerial.GetField(0).CheckType(SBASN1.__Global.SB_ASN1_SEQUENCE, true)) && (issuerSerial.GetField(1).CheckType(SBASN1.__Global.SB_ASN1_INTEGER, false)))
                    {
                        SBASN1Tree.TElASN1ConstrainedTag issuerTag = issuerSerial.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
                        SBASN1Tree.TElASN1SimpleTag seriaNumberTag = issuerSerial.GetField(1) as SBASN1Tree.TElASN1SimpleTag;
                        FIssuer.LoadFromTag(issuerTag, false);
                        FSerialNumber = seriaNumberTag.Content;
                    }
                }
			}
			finally
			{
				object TagObj = Tag;
				SBUtils.__Global.FreeAndNil(ref TagObj);
				Tag = TagObj as SBASN1Tree.TElASN1ConstrainedTag;
			}
		}

		protected internal byte[] Save()
		{
			SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			byte[] Result = null;
			try
			{
				Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
				if (FSignerIdentifierType == TSBCMSSignerIdentifierType.sitESSCertID)
				{
					// ESSCertID output only allows a SHA-1 hash of exactly 20 bytes, so a missing
					// value or any other algorithm throws before anything is written.
					if (FHash.FHashAlgorithm != (int)SBConstants.__Global.SB_ALGORITHM_HSH_SHA1 || FHash.FHashValue == null || FHash.FHashValue.Length != 20)
					{
						throw new EElCMSError("Invalid hash value");
					}
					SBASN1Tree.TElASN1SimpleTag HashTag = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
					HashTag.TagId = SBASN1.__Global.SB_ASN1_OCTETSTRING;
					HashTag.Content = FHash.FHashValue;
				}
				else
				{
					SBASN1Tree.TElASN1ConstrainedTag HashTag = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
					HashTag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
					FHash.SaveToTag(HashTag);
				}
				// An empty issuer list leaves out the issuer/serial sequence, which gives the
				// one-element form that Load accepts.
				if (FIssuer.Count > 0)
				{
					SBASN1Tree.TElASN1ConstrainedTag IssuerSerial;
					SBASN1Tree.TElASN1ConstrainedTag IssuerTag;
					SBASN1Tree.TElASN1SimpleTag SerialTag;

					IssuerSerial = Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
					IssuerSerial.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
					IssuerTag = IssuerSerial.GetField(IssuerSerial.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
					SerialTag = IssuerSerial.GetField(IssuerSerial.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
					FIssuer.SaveToTag(IssuerTag);
					SerialTag.TagId = SBASN1.__Global.SB_ASN1_INTEGER;
					SerialTag.Content = FSerialNumber;
                }
                // The first SaveToBuffer call, made with a null buffer, is used to learn the
                // needed length in n. The buffer is then sized, filled by the second call, and
                // trimmed to the length written.
                int n = 0;
				Tag.SaveToBuffer(ref Result, ref n);
                SBUtils.__Global.SetLength(ref Result, n);
                Tag.SaveToBuffer(ref Result, ref n);
                SBUtils.__Global.SetLength(ref Result, n);
            }
			finally
			{
				object TagObj = Tag;
				SBUtils.__Global.FreeAndNil(ref TagObj);
				Tag = TagObj as SBASN1Tree.TElASN1ConstrainedTag;
			}
			return Result;
		}

		/// <summary>
		/// The issuer and hash objects are released through object-typed locals, because FreeAndNil
		/// takes a ref object.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (FDisposed)
				return;
			try
			{
				if (Disposing)
				{
					object Obj = this.FIssuer;
					SBUtils.__Global.FreeAndNil(ref Obj);
					this.FIssuer = Obj as SBX509Ext.TElGeneralNames;
					Obj = this.FHash;
					SBUtils.__Global.FreeAndNil(ref Obj);
					this.FHash = Obj as TElCMSHash;
				}
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}
		// Constructors and destructors
		public TElCMSSignerIdentifier()
		{
			this.FIssuer = new SBX509Ext.TElGeneralNames();
			this.FHash = new TElCMSHash();
			Clear();
		}
		// Public methods

		/// <summary>
		/// Imports certificate signer identifier.
		/// </summary>

		public void Import(SBX509.TElX509Certificate Cert, [DefaultParameterValue((short)SBConstants.__Global.SB_ALGORITHM_HSH_SHA1)] int HashAlgorithm)
		{
			// This check reads the current type, so the type must be set before Import to use a
			// hash other than SHA-1.
			if (FSignerIdentifierType == TSBCMSSignerIdentifierType.sitESSCertID && HashAlgorithm != (int)SBConstants.__Global.SB_ALGORITHM_HSH_SHA1)
			{
				throw new EElCMSError("ESSCertID type supports only SHA1 hash algorithm");
			}
			FSerialNumber = SBUtils.__Global.CloneBuffer(Cert.SerialNumber);
			FIssuer.Clear();
			// Issuer is replaced by exactly one directory-name entry copied from the certificate's
			// issuer RDN.
			FIssuer.Add();
			FIssuer[0].NameType = SBX509Ext.TSBGeneralName.gnDirectoryName;
			FIssuer[0].DirectoryName.Assign(Cert.IssuerRDN);
			FHash.HashAlgorithm = HashAlgorithm;
			byte[] temp = null;
			int tempLen = default;
			// The certificate is serialized with the same pattern: one call to size the buffer,
			// then one call to fill it. The hash is taken over the encoded bytes.
			Cert.SaveToBuffer(ref temp, ref tempLen);
			SBUtils.__Global.SetLength(ref temp, tempLen);
			Cert.SaveToBuffer(ref temp, ref tempLen);
			SBUtils.__Global.SetLength(ref temp, tempLen);
			// The hash is computed with no explicit crypto provider, and the hash object is freed
			// even if Update or Finish throws.
			SBHashFunction.TElHashFunction HashFunc = new SBHashFunction.TElHashFunction(FHash.HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
            byte[] HashValue;
            try
			{
				HashFunc.Update(temp, 0, tempLen);
				HashValue = HashFunc.Finish();
			}
			finally
			{
				object HashFuncObj = HashFunc;
				SBUtils.__Global.FreeAndNil(ref HashFuncObj);
				HashFunc = HashFuncObj as SBHashFunction.TElHashFunction;
			}
			FHash.FHashValue = HashValue;
		}

		public void Clear()
		{
			FHash.Clear();
			FSerialNumber = SBUtils.__Global.EmptyBuffer;
			FIssuer.Clear();
			FSignerIdentifierType = TSBCMSSignerIdentifierType.sitESSCertID;
		}

		protected internal TSBCMSSignerIdentifierType SignerIdentifierType
		{
			get
			{
				return FSignerIdentifierType;
			}
			set
			{
				FSignerIdentifierType = value;
			}
		}

		/// <summary>
		/// Sets signer identifier hash value and algorithm.
		/// </summary>
		public TElCMSHash Hash
		{
			get
			{
				return FHash;
			}
		}

		/// <summary>
		/// Sets signer identifier issuer.
		/// </summary>
		public SBX509Ext.TElGeneralNames Issuer
		{
			get
			{
				return FIssuer;
			}
		}

		/// <summary>
		/// Represents signer identifier serial number.
		/// </summary>
		public byte[] SerialNumber
		{
			get
			{
				return FSerialNumber;
			}
		}
	}
}
