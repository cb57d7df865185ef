/*
 * Builds, parses, signs and verifies PKCS#10 certificate requests, and loads and saves the key
 * pair that goes with them. Loading decodes PEM, base64 or DER input, parses the ASN.1 tree in
 * ParseRequest, and keeps the exact signed bytes in FTBS for later checks by CheckSignature.
 * Generate either makes a new key or reuses a loaded one. It encodes and signs the request body,
 * then reloads its own output so that every field reflects the encoded form. The private key can
 * be exported as a raw blob, as PEM, or as a PVK file with an optional RC4-encrypted body. Most
 * buffer methods use a two-call sizing pattern: a first call reports the size needed, and a second
 * call fills a buffer of that size.
 */
using System;
using System.IO;

using SBUtils;
using SBConstants;

using SBPEM;
using SBRDN;
using SBASN1;
using SBMSKeyBlob;
using SBASN1Tree;
using SBCryptoProv;
using SBX509;
using SBX509Ext;
using SBPKCS7Utils;
using SBPKCS7;
using SBPublicKeyCrypto;
using SBHashFunction;

using System.Runtime.InteropServices;

namespace SBPKCS10
{
	/// <summary>
	///	PKCS10 certificate request
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[System.ComponentModel.ToolboxItem(true)]
	public class TElCertificateRequest : TSBControlBase
	{
		/// <summary>
		/// Source material
		/// </summary>
		private byte[] FSource;

		/// <summary>
		/// Subject name
		/// </summary>
		private SBRDN.TElRelativeDistinguishedName FName;

		/// <summary>
		/// Attributes
		/// </summary>
		private SBPKCS7Utils.TElPKCS7Attributes FAttributes;

		/// <summary>
		/// Version
		/// </summary>
		private int FVersion;

		/// <summary>
		/// Public key material
		/// </summary>
		private byte[] FPublicKey;

		/// <summary>
		/// Signature algorithm material
		/// </summary>
		private byte[] FSignatureAlgorithm;

		/// <summary>
		/// Signature algorithm params material
		/// </summary>
		private byte[] FSignatureAlgorithmParams;

		/// <summary>
		/// Signature material
		/// </summary>
		private byte[] FSignature;

		/// <summary>
		/// Key algorithm
		/// </summary>
		private int FAlgorithm;

		/// <summary>
		/// Signature algorithm
		/// </summary>
		private int FSignAlgorithm;

		/// <summary>
		/// Extensions.
		/// </summary>
		private SBX509Ext.TElCertificateExtensions FExtensions;

		/// <summary>
		/// Guards Dispose so that the owned objects are freed only once.
		/// </summary>
		private bool FDisposed;

		/// <summary>
		/// The key behind the request. After a load it holds only the public key decoded from the
		/// request. After Generate or a key load it also holds the private part.
		/// </summary>
		private SBCustomCrypto.TElKeyMaterial FKeyMaterial;

		/// <summary>
		/// The signature algorithm identifier read by ParseRequest. The SignatureAlgorithm property
		/// reads from it, not from FSignAlgorithm.
		/// </summary>
		private object FSigParams;

		/// <summary>
		/// The exact DER bytes of the request-info element as they appeared in the loaded buffer.
		/// These are the bytes the signature covers, so CheckSignature hashes them rather than
		/// re-encoding the fields.
		/// </summary>
		private byte[] FTBS;

		/// <summary>
		/// A bit set. Bit 4 forces string types in the subject, bit 1 adds a subject key
		/// identifier, and bit 2 selects the alternate extensions OID.
		/// </summary>
		private short FOptions;

		/// <summary>
		/// When true, Generate signs with the key already in FKeyMaterial instead of creating a new
		/// one.
		/// </summary>
		private bool FPreserveKeyMaterial;

		/// <summary>
		/// Sentinel for "no algorithm known", used for both FAlgorithm and FSignAlgorithm.
		/// </summary>
		private const int SB_ALGORITHM_UNKNOWN = 65535;
		private const int SB_CERT_ALGORITHM_ID_RSA_SIGN = 0;
		private const int SB_CERT_ALGORITHM_ID_DSA = 4;
		private const int SB_ALGORITHM_DGST_SHA1 = 28929;
		private const short SB_CERT_REQUEST_OPTION_SET_EMAIL = 4;
		private const int SB_CERT_OPTION_NETSCAPE_COMPATIBILITY = 2;
		private const int TBE_EKU_NONE = 0;
		private const int TBE_EKU_KEY_IDENTIFIER = 2;
		private const int SB_ERROR_NO_PRIVATE_KEY = 20483;
		private const int SB_ERROR_PVK_PEM_UNSUPPORTED_PUBLIC_KEY_ALGORITHM = 20484;
		private const int SB_ERROR_PVK_PEM_CANNOT_CONVERT_PRIVATE_KEY = 20485;
		private const int SB_ERROR_PEM_INVALID_FORMAT = 20485;
		private const int SB_ERROR_PVK_PEM_INVALID_MS_KEYBLOB = 20486;
		private const int SB_ERROR_OUTPUT_BUFFER_UNDERRUN = 20487;
		private const byte SB_MSKEYBLOB_TYPE_RSA = 1;
		private const byte SB_MSKEYBLOB_TYPE_DSA = 2;
		private const uint SB_PVK_MAGIC = 2964713758u;
		private const uint SB_PVK_KEYTYPE_RSA = 1u;
		private const uint SB_PVK_KEYTYPE_DSA = 2u;

		/// <summary>
		/// Resets the parsed state before a new load. FTBS and FSigParams are not reset here;
		/// ParseRequest overwrites them. Freeing FKeyMaterial means any private key is dropped,
		/// which is why Generate clones the key before reloading.
		/// </summary>
		protected void ClearInfo()
		{
			FName.Count = 0;
			FAttributes.Count = 0;
			FVersion = 0;
			SBUtils.__Global.SetLength(ref FPublicKey, 0);
			SBUtils.__Global.SetLength(ref FSignatureAlgorithm, 0);
			SBUtils.__Global.SetLength(ref FSignatureAlgorithmParams, 0);
			SBUtils.__Global.SetLength(ref FSignature, 0);
			FAlgorithm = SB_ALGORITHM_UNKNOWN;
            FSignAlgorithm = SB_ALGORITHM_UNKNOWN;
			SBUtils.__Global.SetLength(ref FSource, 0);
			FExtensions.ClearExtensions();
			if (FKeyMaterial != null)
				FreeObject(ref FKeyMaterial);
		}

		/// <summary>
		/// The order matters here. The request info must be encoded first, because the signature is
		/// computed over those bytes. Sign's result is also stored in FSignature before
		/// WriteSignature reads it.
		/// </summary>
		protected byte[] WriteCertificateRequest()
		{
			byte[][] src = new byte[3][];
			src[0] = WriteCertificationRequestInfo();
			FSignature = Sign(src[0]);
			src[1] = WriteSignatureAlgorithm();
			src[2] = WriteSignature();
			byte[] retVal = SBASN1.__Global.WriteSequence(src);
			return retVal;
		}

		/// <summary>
		/// Encodes SEQUENCE { version INTEGER, subject Name, SubjectPublicKeyInfo, [0] attributes }
		/// from the current fields and key material.
		/// </summary>
		protected byte[] WriteCertificationRequestInfo()
		{
			byte[][] src = new byte[4][];
			src[0] = SBASN1.__Global.WriteInteger(FVersion, 2);
			src[1] = WriteName(FName);
			src[2] = WriteSubjectPublicKeyInfo();
			src[3] = WriteAttributes();
			return SBASN1.__Global.WriteSequence(src);
		}

		/// <summary>
		/// The parameters field is always written as NULL, whatever the signature algorithm is.
		/// </summary>
		protected byte[] WriteSignatureAlgorithm()
		{
			byte[][] src = new byte[2][];
			byte[] oid = SBConstants.__Global.GetOIDByAlgorithm(FSignAlgorithm);
			src[0] = SBASN1.__Global.WriteOID(oid);
			src[1] = SBASN1.__Global.WriteNULL();
			return SBASN1.__Global.WriteSequence(src);
		}

		protected byte[] WriteSignature()
		{
			return SBASN1.__Global.WriteBitString(FSignature);
		}

		/// <summary>
		/// When the set-email option bit is on, every subject entry's string tag is rewritten
		/// before saving. Email entries get ASN.1 universal tag 22 (IA5String) and all others get
		/// tag 19 (PrintableString). This changes the caller's Name object, not just the output.
		/// </summary>
		protected byte[] WriteName(SBRDN.TElRelativeDistinguishedName Name)
		{
			int i;
			int cnt;
			SBASN1Tree.TElASN1ConstrainedTag tag;
			byte[] retVal;
			if ((FOptions & 4) != 0)
			{
				cnt = Name.Count - 1;
				for (i = 0; i <= cnt; i++)
				{
					if (SBUtils.__Global.CompareContent(Name.get_OIDs(i), SBConstants.__Global.SB_CERT_OID_EMAIL))
						Name.set_Tags(i, 22);
					else
						Name.set_Tags(i, 19);
				}
			}
			retVal = SBUtils.__Global.EmptyBuffer;
			tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				// An empty result is returned if the name cannot be saved to a tag.
				if (Name.SaveToTag(tag))
				{
					i = 0;
					// The first save into the empty buffer only reports the needed size in i. The
					// buffer is resized to that, saved again, and trimmed to the final length.
					tag.SaveToBuffer(ref retVal, ref i);
					SBUtils.__Global.SetLength(ref retVal, i);
					tag.SaveToBuffer(ref retVal, ref i);
					SBUtils.__Global.SetLength(ref retVal, i);
				}
			}
			finally
			{
				FreeObject(ref tag);
			}
			return retVal;
		}

		/// <summary>
		/// RSA and DSA keys take different routes. For RSA, the bytes SavePublic yields with
		/// RawPublicKey off are used directly as this field. For DSA, the SubjectPublicKeyInfo is
		/// assembled here. Any other key type, or no key, yields an empty buffer.
		/// </summary>
		protected byte[] WriteSubjectPublicKeyInfo()
		{
			byte[][] src;
			int sz;
			byte[] rsaKey = null;
			byte[][] dsaAlgId = {null};
			byte[][] dsaPK = null;
			byte[] P = null, Q = null, G = null, Y = null;

			if (FKeyMaterial is TElRSAKeyMaterial)
			{
				(FKeyMaterial as TElRSAKeyMaterial).RawPublicKey = false;
				sz = 0;
				(FKeyMaterial as TElRSAKeyMaterial).SavePublic(ref rsaKey, 0, ref sz);
                SBUtils.__Global.SetLength(ref rsaKey, sz);
				(FKeyMaterial as TElRSAKeyMaterial).SavePublic(ref rsaKey, 0, ref sz);
                SBUtils.__Global.SetLength(ref rsaKey, sz);
				return rsaKey;
			}
			else if (FKeyMaterial is TElDSAKeyMaterial)
			{
				src = new byte[ 0][];

				int PSize = 0, QSize = 0, GSize = 0, YSize = 0;

				(FKeyMaterial as TElDSAKeyMaterial).ExportPublicKey(ref P, 0, ref PSize, ref Q, 0, ref QSize, ref G, 0, ref GSize, ref Y, 0, ref YSize);
				SBUtils.__Global.SetLength(ref P, PSize);
				SBUtils.__Global.SetLength(ref Q, QSize);
				SBUtils.__Global.SetLength(ref G, GSize);
				SBUtils.__Global.SetLength(ref Y, YSize);

				(FKeyMaterial as TElDSAKeyMaterial).ExportPublicKey(ref P, 0, ref PSize, ref Q, 0, ref QSize, ref G, 0, ref GSize, ref Y, 0, ref YSize);

				SBUtils.__Global.SetLength(ref dsaAlgId, 2);
				SBUtils.__Global.SetLength(ref src, 2);
				SBUtils.__Global.SetLength(ref dsaPK, 3);
				// The DSA layout is SEQUENCE { SEQUENCE { DSA OID, SEQUENCE { P, Q, G } }, BIT
				// STRING wrapping INTEGER Y }.
				dsaPK[0] = SBASN1.__Global.WriteInteger(P, 2);
				dsaPK[1] = SBASN1.__Global.WriteInteger(Q, 2);
				dsaPK[2] = SBASN1.__Global.WriteInteger(G, 2);
				dsaAlgId[0] = SBASN1.__Global.WriteOID(SBConstants.__Global.SB_OID_DSA);
				dsaAlgId[1] = SBASN1.__Global.WriteSequence(dsaPK);
				src[0] = SBASN1.__Global.WriteSequence(dsaAlgId);
				src[1] = SBASN1.__Global.WriteBitString(SBASN1.__Global.WriteInteger(Y, 2));
				return SBASN1.__Global.WriteSequence(src);
			}
			else
				return SBUtils.__Global.EmptyBuffer;
		}

		/// <summary>
		/// Each stored attribute becomes SEQUENCE { OID, SET { values } }, and the whole list is
		/// wrapped in a context [0] tag. Values are stored already encoded and are copied in as
		/// they are.
		/// </summary>
		protected byte[] WriteAttributes()
		{
			byte[][] res = null;
			SBUtils.__Global.SetLength(ref res, FAttributes.Count);
			byte[][] setLst = null, curAttr = null;
			SBUtils.__Global.SetLength(ref setLst, 1);
			SBUtils.__Global.SetLength(ref curAttr, 2);
			int i;
			int cnt = FAttributes.Count - 1;
			for (i = 0; i <= cnt; i++)
			{
				curAttr[0] = SBASN1.__Global.WriteOID(FAttributes[i]);
				// setLst is resized for each attribute to that attribute's value count. A value
				// count of zero therefore yields an empty SET.
				SBUtils.__Global.SetLength(ref setLst, FAttributes.get_Values(i).Count);
				int j, cnt_ar2;
				cnt_ar2 = FAttributes.get_Values(i).Count - 1;
				for (j = 0; j <= cnt_ar2; j++)
					setLst[j] = FAttributes.get_Values(i)[j] as byte[];
				curAttr[1] = SBASN1.__Global.WriteSet(setLst);
				res[i] = SBASN1.__Global.WriteSequence(curAttr);
			}
			byte[][] tmp = res;
			int len;
			if (tmp != null) 
				len = tmp.Length; 
			else
				len = 0;

			// When any extension is flagged as included, one extra slot is appended and filled
			// with the extensions attribute. For example, two stored attributes plus extensions
			// give three entries in res.
			if (FExtensions.Included != TBE_EKU_NONE)
			{
				SBUtils.__Global.SetLength(ref res, len + 1);
				SBUtils.__Global.SetLength(ref setLst, 1);
				WriteExtensionsAttribute(curAttr, setLst, res);
			}
			return SBASN1.__Global.WriteA0(res);
		}

		/// <summary>
		/// Only the RSA algorithm id takes the RSA path. Every other FAlgorithm value goes to
		/// SignDSA.
		/// </summary>
		protected byte[] Sign(byte[] S)
		{
			if (FAlgorithm == SB_CERT_ALGORITHM_ID_RSA_SIGN)
			    return SignRSA(S);
			else
			    return SignDSA(S);
		}

		/// <summary>
		/// The data is hashed here with the hash implied by FSignAlgorithm. The digest is then
		/// signed with UseAlgorithmPrefix on, so the hash algorithm identifier is wrapped around it
		/// before signing. If the hash is unsupported, an exception is thrown before any signing is
		/// attempted.
		/// </summary>
		protected byte[] SignRSA(byte[] S)
		{
			int hashAlg;
            byte[] res = null;
			hashAlg = SBConstants.__Global.GetHashAlgorithmBySigAlgorithm(FSignAlgorithm);

#pragma warning disable 168,219
			if (!TElHashFunction.IsAlgorithmSupported(hashAlg, (TElCustomCryptoProvider)null))
				throw new EElCertificateRequestException("Invalid public key algorithm");
#pragma warning restore 168,219

			TElHashFunction hash = new TElHashFunction(hashAlg, (TElCustomCryptoProvider)null);
			byte[] hashValue;
			try
			{
				hash.Update(S, 0, (S != null) ? S.Length : 0);
				hashValue = hash.Finish();
			}
			finally
			{
				FreeObject(ref hash);
			}

			TElRSAPublicKeyCrypto crypto = new TElRSAPublicKeyCrypto();
			try
			{
				crypto.KeyMaterial = FKeyMaterial as TElPublicKeyMaterial;
				crypto.InputIsHash = true;
				crypto.UseAlgorithmPrefix = true;
				crypto.HashAlgorithm = hashAlg;

				int sLen = 0;
				// The first call with sLen 0 reports the signature size. The second call produces
				// the signature into the resized buffer.
				crypto.SignDetached(hashValue, 0, (hashValue != null) ? hashValue.Length : 0, ref res, 0, ref sLen);
				SBUtils.__Global.SetLength(ref res, sLen);
				crypto.SignDetached(hashValue, 0, (hashValue != null) ? hashValue.Length : 0, ref res, 0, ref sLen);
				SBUtils.__Global.SetLength(ref res, sLen);
			}
			finally
			{
				FreeObject(ref crypto);
			}

			return res;
		}

		/// <summary>
		/// Unlike SignRSA, the raw request-info bytes are passed with InputIsHash false, so hashing
		/// is left to the DSA crypto object. FSignAlgorithm is not consulted here.
		/// </summary>
		protected byte[] SignDSA(byte[] S)
		{
			TElDSAPublicKeyCrypto crypto = new TElDSAPublicKeyCrypto();
			byte[] res = null;
			try
			{
				int sLen;
				crypto.KeyMaterial = FKeyMaterial as TElPublicKeyMaterial;
				crypto.InputIsHash = false;
				sLen = 0;
				crypto.SignDetached(S, 0, (S != null) ? S.Length : 0, ref res, 0, ref sLen);
				SBUtils.__Global.SetLength(ref res, sLen);
				crypto.SignDetached(S, 0, (S != null) ? S.Length : 0, ref res, 0, ref sLen);
				SBUtils.__Global.SetLength(ref res, sLen);
			}
			finally
			{
				FreeObject(ref crypto);
			}
			return res;
		}

		/// <summary>
		/// Finds attributes carrying either extensions OID and feeds their contents to a reader
		/// that writes into FExtensions. Only the first value of each such attribute is read. An
		/// attribute with no values throws.
		/// </summary>
		protected void ProcessAttributes()
		{
			int i, k;
			SBASN1Tree.TElASN1ConstrainedTag AttrValue, Tmp, Tmp2;
			byte[] BinaryData;
			int j;
			byte[] Oid, Value;
			bool Critical;
			SBX509Ext.TElExtensionReader Extensions = null;
			int cnt;
			cnt = FAttributes.Count - 1;
			for (i = 0; i <= cnt; i++)
			{
				if (SBUtils.__Global.CompareContent(FAttributes[i], SBConstants.__Global.SB_OID_CERT_EXTENSIONS) ||
					SBUtils.__Global.CompareContent(FAttributes[i], SBConstants.__Global.SB_OID_CERT_EXTENSIONS_MS))
				{
					AttrValue = new SBASN1Tree.TElASN1ConstrainedTag();
					Extensions = new SBX509Ext.TElExtensionReader(FExtensions, false);
					try
					{
						if (FAttributes.get_Values(i).Count == 0)
							throw new EElCertificateRequestException("Invalid PKCS10 data");
						BinaryData = FAttributes.get_Values(i)[0] as byte[];
						// The value is expected to be a single SEQUENCE of extension SEQUENCEs.
						// Anything else is silently ignored.
						if (AttrValue.LoadFromBuffer(BinaryData))
							if (AttrValue.Count == 1 &&
								AttrValue.GetField(0).CheckType(16 + 32, true))
							{
								Tmp = AttrValue.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
								int tmpCnt = Tmp.Count - 1;
								for (j = 0; j <= tmpCnt; j++)
								{
									if (Tmp.GetField(j).CheckType(16 + 32, true))
									{
										Tmp2 = Tmp.GetField(j) as SBASN1Tree.TElASN1ConstrainedTag;
										k = 0;
										// Each extension is { OID, optional BOOLEAN critical,
										// OCTET STRING value }. Entries without a leading OID, or
										// without the OCTET STRING, are skipped.
										if ((k < Tmp2.Count) && Tmp2.GetField(k).CheckType(6, false))
										{
											Oid = (Tmp2.GetField(k) as SBASN1Tree.TElASN1SimpleTag).Content;
											k++;
											if ((k < Tmp2.Count) && Tmp2.GetField(k).CheckType(1, false))
											{
												SBASN1Tree.TElASN1SimpleTag BtmpTEMP = Tmp2.GetField(k) as SBASN1Tree.TElASN1SimpleTag;
												byte[] BtmpTEMP_1 = BtmpTEMP.Content;
												int BtmpTEMP_2;
												if (BtmpTEMP_1 != null) 
													BtmpTEMP_2 = BtmpTEMP_1.Length; 
												else
													BtmpTEMP_2 = 0;
												// The extension counts as critical only if the
												// BOOLEAN is exactly one byte equal to 0xFF. Any
												// other content, or a missing BOOLEAN, means
												// non-critical.
												Critical = ((BtmpTEMP_2 == 1) && 
													(BtmpTEMP.Content[0] == 0xFF));
												k++;
											}
											else
												Critical = false;
											if ((k < Tmp2.Count) && Tmp2.GetField(k).CheckType(4, false))
											{
												Value = (Tmp2.GetField(k) as SBASN1Tree.TElASN1SimpleTag).Content;
												Extensions.ParseExtension(Oid, Critical, Value);
											}
										}
									}
								}
							}
					}
					finally
					{
						FreeObject(ref AttrValue);
						FreeObject(ref Extensions);
					}
				}
			}
		}

		/// <summary>
		/// Reports the bit size of whatever key is held, or 0 when no key is loaded.
		/// </summary>
		protected int GetPublicKeySize()
		{
			if (FKeyMaterial != null)
				return FKeyMaterial.Bits;
			else
				return 0;
		}

		/// <summary>
		/// The value comes from the parsed signature algorithm identifier. Before any request is
		/// loaded, the result is the unknown sentinel.
		/// </summary>
		protected int GetSignatureAlgorithm()
		{
			if (FSigParams != null)
				return (FSigParams as SBX509.TElEncryptionParameters).Algorithm;
			else
				return SB_ALGORITHM_UNKNOWN;
		}

		/// <summary>
		/// Rebuilds key material from the public-key BIT STRING contents and the algorithm
		/// parameters read by ParseRequest. Null is returned for parameter types other than RSA and
		/// DSA.
		/// </summary>
		protected SBCustomCrypto.TElKeyMaterial EncParamsToKeyMaterial(byte[] KeyBlob, object EncParams)
		{
			SBCustomCrypto.TElKeyMaterial retVal;
			SBX509.TElDSAEncryptionParameters Params;
			SBASN1Tree.TElASN1ConstrainedTag offsetTag;
			byte[] tmpbuf;
			if (EncParams is SBX509.TElRSAEncryptionParameters)
			{
				// With RawPublicKey set, the RSA key blob is loaded from the BIT STRING contents
				// as given.
				retVal = new TElRSAKeyMaterial();
				(retVal as TElRSAKeyMaterial).RawPublicKey = true;
				(retVal as TElRSAKeyMaterial).LoadPublic(KeyBlob, 0, (KeyBlob != null) ? KeyBlob.Length : 0);
			}
			else if (EncParams is SBX509.TElDSAEncryptionParameters)
			{
				retVal = new TElDSAKeyMaterial();
				Params = EncParams as SBX509.TElDSAEncryptionParameters;
				offsetTag = new SBASN1Tree.TElASN1ConstrainedTag();
				try
				{
					// A DSA public key is normally an INTEGER Y inside the bit string. If the blob
					// parses as exactly one INTEGER, its content is used. Otherwise the blob
					// itself is treated as Y. P, Q and G come from the algorithm parameters.
					if (offsetTag.LoadFromBuffer(KeyBlob, 0, (KeyBlob != null) ? KeyBlob.Length : 0))
						if (offsetTag.Count == 1 && offsetTag.GetField(0).CheckType(2, false))
							tmpbuf = (offsetTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
						else
							tmpbuf = KeyBlob;
					else
						tmpbuf = KeyBlob;
				}
				finally
				{
					FreeObject(ref offsetTag);
				}

				(retVal as TElDSAKeyMaterial).ImportPublicKey(Params.P, 0, (Params.P != null) ? Params.P.Length : 0, Params.Q, 0, (Params.Q != null) ? Params.Q.Length : 0, Params.G, 0, (Params.G != null) ? Params.G.Length : 0, tmpbuf, 0, (tmpbuf != null) ? tmpbuf.Length : 0);
			}
			else
                retVal = null;

            return retVal;
		}

		/// <summary>
		/// When Options bit 1 is set and a public key exists, the subject key identifier is turned
		/// on. Its value is the SHA-1 hash of the key bytes that SavePublic produces. The Included
		/// flag is OR-ed in and stays set for later calls.
		/// </summary>
		protected void SetupExtensions()
		{
			int sLen;
			byte[] pKey = null;
			if ((1 & FOptions) == 1 && FKeyMaterial is TElPublicKeyMaterial)
			{
				FExtensions.Included = FExtensions.Included | TBE_EKU_KEY_IDENTIFIER;
				sLen = 0;
				(FKeyMaterial as TElPublicKeyMaterial).SavePublic(ref pKey, 0, ref sLen);
				SBUtils.__Global.SetLength(ref pKey, sLen);
				(FKeyMaterial as TElPublicKeyMaterial).SavePublic(ref pKey, 0, ref sLen);

                TElHashFunction f = new TElHashFunction(SB_ALGORITHM_DGST_SHA1, (TElCustomCryptoProvider)null);
				byte[] hashValue;
				try
				{
					f.Update(pKey, 0, sLen);
					hashValue = f.Finish();
				}
				finally
				{
					FreeObject(ref f);
				}

				FExtensions.SubjectKeyIdentifier.KeyIdentifier = hashValue;
			}
		}

		/// <summary>
		/// Called after a key is loaded on its own. It derives FAlgorithm from the key's class.
		/// FSignAlgorithm is reset because no signature algorithm is known yet.
		/// </summary>
		protected void AdjustAlgorithmValues()
		{
			if (FKeyMaterial == null)
				return;
			if (FKeyMaterial is TElRSAKeyMaterial)
				FAlgorithm = SB_CERT_ALGORITHM_ID_RSA_SIGN;
			else if (FKeyMaterial is TElDSAKeyMaterial)
                FAlgorithm = SB_CERT_ALGORITHM_ID_DSA;
			else
                FAlgorithm = SB_ALGORITHM_UNKNOWN;
            FSignAlgorithm = SB_ALGORITHM_UNKNOWN;
		}

        /// <summary>
        /// Owned objects are freed only on an explicit dispose. The base class is always disposed,
        /// even if freeing throws.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!FDisposed)
            {
                try
                {
                    if (Disposing)
                    {
                        FreeObject(ref FExtensions);
                        FreeObject(ref FName);
                        FreeObject(ref FAttributes);
                        if (FKeyMaterial != null)
                            FreeObject(ref FKeyMaterial);
                        if (FSigParams != null)
                            SBUtils.__Global.FreeAndNil(ref FSigParams);
                        System.GC.SuppressFinalize(this);
                    }
                    FDisposed = true;
                }
                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }

		/// <summary>
		/// Starts with empty subject, attributes and extensions and no key. By default only the
		/// set-email option is on, so subject strings are retagged on output.
		/// </summary>
		public TElCertificateRequest(SBUtils.TSBComponentBase Owner)
		{
			FName = new SBRDN.TElRelativeDistinguishedName();
			FAttributes = new SBPKCS7Utils.TElPKCS7Attributes();
			FExtensions = new SBX509Ext.TElCertificateExtensions();

			FDisposed = false;
			FKeyMaterial = null;
			FSigParams = null;
			FOptions = SB_CERT_REQUEST_OPTION_SET_EMAIL;
			FPreserveKeyMaterial = false;
		}

		public TElCertificateRequest() : this(null)
        {
		}

		/// <summary>
		///	Checks if the specified file is a certificate request.
		/// </summary>
		/// <returns>If succeeded, the file format; 0 otherwise.</returns>
		public static int DetectCertReqFileFormat(string FileName)
		{
			System.IO.FileStream Stream;
			int retVal = 0;
			try
			{
				Stream = new System.IO.FileStream(FileName, System.IO.FileMode.Open, 
					System.IO.FileAccess.Read, System.IO.FileShare.Read);
				try
				{
					retVal = TElCertificateRequest.DetectCertReqFileFormat(Stream);
				}
				finally
				{
					Stream.Close();
				}
			}
			catch {}
			return retVal;
		}

        /// <summary>
        ///	Checks if the provided stream contains a certificate request.
        /// </summary>
        /// <returns>If the data contains a request - the format, 0 otherwise</returns>
        public static int DetectCertReqFileFormat(System.IO.Stream Stream)
        {
            System.IO.MemoryStream ms;
		    int retVal = 0;
		    ms = new System.IO.MemoryStream();
		    try
		    {
			    int startPos = (int)Stream.Position;
			    SBStreams.__Global.CopyStream(Stream, ms, Stream.Length - Stream.Position);
			    ms.Position = 0;
			    Stream.Position = startPos;
			    using (TElCertificateRequest req = new TElCertificateRequest(null))
			    {
				    try
				    {
					    req.LoadFromStream(ms, 0);
					    retVal = 1;
					    return retVal;
				    }
				    catch {}
				    // The memory copy is rewound because the failed first attempt has already read
				    // it.
				    ms.Position = 0;
				    try
				    {
					    req.LoadFromStreamPEM(ms, 0);
					    retVal = 2;
					    return retVal;
				    }
				    catch {}
			    }
		    }
		    finally
		    {
			    ms.Close();
		    }
		    return retVal;
        }

		public void LoadFromBuffer(byte[] Buffer)
		{
			SBUtils.__Global.CheckLicenseKey();
			LoadRequest(Buffer);
		}

		/// <summary>
		/// LoadFromBuffer's work after its licence check.
		/// </summary>
		internal void LoadRequest(byte[] Buffer)
		{
            byte[] BinaryBuffer = null;
		    int BufferSize;
			if (SBPEM.__Global.IsBase64UnicodeSequence(Buffer))
			{
				BufferSize = (Buffer != null) ? Buffer.Length : 0;
				SBUtils.__Global.SetLength(ref BinaryBuffer, BufferSize);
				SBEncoding.__Global.Base64UnicodeDecode(Buffer, ref BinaryBuffer, ref BufferSize);
			}
			else if (SBPEM.__Global.IsBase64Sequence(Buffer))
			{
				BufferSize = (Buffer != null) ? Buffer.Length : 0;
				SBUtils.__Global.SetLength(ref BinaryBuffer, BufferSize);
				SBEncoding.__Global.Base64Decode(Buffer, ref BinaryBuffer, ref BufferSize);
			}
			else
			{
				BinaryBuffer = Buffer;
                BufferSize = (Buffer != null) ? Buffer.Length : 0;
			}

			// State is cleared only after decoding, so an undecodable input that throws here still
			// leaves the previous state cleared.
			ClearInfo();
			SBASN1Tree.TElASN1ConstrainedTag Root = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (Root.LoadFromBuffer(BinaryBuffer, 0, BufferSize))
				{
					if (!(Root.Count == 1 && Root.GetField(0).CheckType(16 + 32, true)))
						throw new EElCertificateRequestException("Invalid PKCS10 data");
					ParseRequest(Root.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag, BinaryBuffer);
				}
				else
					throw new EElCertificateRequestException("Invalid PKCS10 data");
			}
			finally
			{
				FreeObject(ref Root);
			}
			// FSource is set only when parsing succeeds, because any exception skips this line.
			FSource = SBUtils.__Global.CloneBuffer(BinaryBuffer);
		}

		/// <summary>
		/// Two-call decode with no passphrase: the first call fills sz, and the second decodes into
		/// the sized buffer. A non-zero result is reported as invalid PEM. The decoded DER is then
		/// loaded like any other buffer.
		/// </summary>
		public void LoadFromBufferPEM(byte[] Buffer)
		{
			string hdr = null;
			int sz = 0;
			byte[] data = null;
			SBPEM.__Global.Decode(Buffer, ref data, "", ref sz, ref hdr);
			SBUtils.__Global.SetLength(ref data, sz);

			int res = SBPEM.__Global.Decode(Buffer, ref data, "", ref sz, ref hdr);
			if (res != 0)
				throw new EElCertificateRequestException("Invalid PEM data");

			LoadFromBuffer(data);
		}

		/// <summary>
		/// A Count of 0 means the rest of the stream from its current position. The data is taken
		/// with a single Read call.
		/// </summary>
		public void LoadFromStream(System.IO.Stream Stream, [DefaultParameterValue(0)] int Count)
		{
			if (Count == 0)
				Count = (int)(Stream.Length - Stream.Position);
			byte[] Buffer = null;
			SBUtils.__Global.SetLength(ref Buffer, Count);
			Stream.Read(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
			LoadFromBuffer(Buffer);
		}

		public void LoadFromStreamPEM(System.IO.Stream Stream, [DefaultParameterValue(0)] int Count)
		{
			if (Count == 0)
				Count = (int)(Stream.Length - Stream.Position);
			byte[] Buffer = null;
			SBUtils.__Global.SetLength(ref Buffer, Count);
			Stream.Read(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
			LoadFromBufferPEM(Buffer);
		}

		/// <summary>
		/// Sets up the key, applies option-driven extensions, and encodes and signs the request.
		/// When PreserveKeyMaterial is on, the loaded key must have a private part and must match
		/// PublicKeyAlgorithm. Otherwise a fresh key of Bits bits is generated.
		/// </summary>
		public void Generate(int PublicKeyAlgorithm, int Bits, int SignatureAlgorithm)
		{
			SBUtils.__Global.CheckLicenseKey();
			byte[] reqBody;
			if (!FPreserveKeyMaterial)
			{
				if (FKeyMaterial != null)
					FreeObject(ref FKeyMaterial);

				if (PublicKeyAlgorithm == SB_CERT_ALGORITHM_ID_RSA_SIGN)
					FKeyMaterial = new TElRSAKeyMaterial();
				else if (PublicKeyAlgorithm == SB_CERT_ALGORITHM_ID_DSA)
					FKeyMaterial = new TElDSAKeyMaterial();
				else
					throw new EElCertificateRequestException("Invalid public key algorithm");

				FKeyMaterial.Generate(Bits);
			}
			else
			{
				if (FKeyMaterial == null)
					throw new EElCertificateRequestException("Private key is not available");
				if (FKeyMaterial is TElPublicKeyMaterial)
					if (!(FKeyMaterial as TElPublicKeyMaterial).SecretKey)
						throw new EElCertificateRequestException("Private key is not available");
				if (PublicKeyAlgorithm == SB_CERT_ALGORITHM_ID_RSA_SIGN)
					if (!(FKeyMaterial is TElRSAKeyMaterial))
						throw new EElCertificateRequestException("Invalid public key algorithm");
				if (PublicKeyAlgorithm == SB_CERT_ALGORITHM_ID_DSA)
					if (!(FKeyMaterial is TElDSAKeyMaterial))
						throw new EElCertificateRequestException("Invalid public key algorithm");
			}

			// This must run before encoding so that the subject key identifier is part of the
			// signed attributes.
			SetupExtensions();

			FSignAlgorithm = SignatureAlgorithm;
			// FAlgorithm is set only now, because Sign reads it to choose between RSA and DSA.
			FAlgorithm = PublicKeyAlgorithm;

			reqBody = WriteCertificateRequest();

			SBUtils.__Global.SetLength(ref FSource, (reqBody != null) ? reqBody.Length : 0);
			SBUtils.__Global.Move(reqBody, 0, FSource, 0, (FSource != null) ? FSource.Length : 0);

			// LoadFromBuffer frees FKeyMaterial and replaces it with public-only material decoded
			// from the request. The clone keeps the private key so it can be put back afterwards.
			SBCustomCrypto.TElKeyMaterial kmCopy = FKeyMaterial.Clone();

			// Reloading the request refreshes FTBS, FSigParams, the version and the subject from
			// the encoded output.
			LoadFromBuffer(reqBody);

			if (FKeyMaterial != null)
				FreeObject(ref FKeyMaterial);
			FKeyMaterial = kmCopy;
		}

		public void SaveToStream(System.IO.Stream Stream)
		{
			byte[] Buffer;
			SaveToBuffer(out Buffer);
			Stream.Write(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
		}

		/// <summary>
		/// Writes the raw private key blob. Nothing is written if there is no private key.
		/// </summary>
		public void SaveKeyToStream(System.IO.Stream Stream)
		{
			byte[] Buffer;
			GetPrivateKey(out Buffer);
			Stream.Write(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
		}

		/// <summary>
		/// Fills the Buffer with output data.
		/// </summary>
		public bool SaveToBuffer(out byte[] Buffer)
		{
			int Size = -1;
			Buffer = null;
			return SaveToBuffer(ref Buffer, ref Size);
		}

		/// <summary>
		/// Fills the Buffer with output data.
		/// </summary>
		public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			SBUtils.__Global.CheckLicenseKey();
			if (Size < ((FSource != null) ? FSource.Length : 0) && Size != -1)
			{
				Size = (FSource != null) ? FSource.Length : 0;
				return false;
			}
			else if (Size == -1)
			{
				Size = (FSource != null) ? FSource.Length : 0;
				SBUtils.__Global.SetLength(ref Buffer, Size);
			}
			else
				Size = (FSource != null) ? FSource.Length : 0;
			SBUtils.__Global.Move(FSource, 0, Buffer, 0, Size);

			return true;
		}

		/// <summary>
		/// Fills the Buffer with output data.
		/// </summary>
		public bool SaveToBufferPEM(out byte[] Buffer)
		{
			int sz = -1;
			Buffer = null;
			bool res = SaveToBufferPEM(ref Buffer, ref sz);
			if (!res)
				return res;
			SBUtils.__Global.SetLength(ref Buffer, sz);
			res = SaveToBufferPEM(ref Buffer, ref sz);
			SBUtils.__Global.SetLength(ref Buffer, sz);
			return res;
		}

		/// <summary>
		/// Fills the Buffer with output data.
		/// </summary>
		public bool SaveToBufferPEM(ref byte[] Buffer, ref int Size)
		{
			// Wraps the stored DER under the "NEW CERTIFICATE REQUEST" header, without encryption.
			byte[] tmpBuf;
			SaveToBuffer(out tmpBuf);
			return SBPEM.__Global.Encode(tmpBuf, ref Buffer, ref Size, "NEW CERTIFICATE REQUEST", false, "");
		}

		/// <summary>
		/// The first call with size 0 learns the PEM length, and the second call fills the resized
		/// buffer.
		/// </summary>
		public void SaveToStreamPEM(System.IO.Stream Stream)
		{
			byte[] Buffer = null;
			int sz = 0;
			SaveToBufferPEM(ref Buffer, ref sz);
			SBUtils.__Global.SetLength(ref Buffer, sz);
			SaveToBufferPEM(ref Buffer, ref sz);
			Stream.Write(Buffer, 0, sz);
		}

        public void SaveKeyToStreamPEM(System.IO.Stream Stream, string Passphrase)
        {
			byte[] Buffer = null;
			int sz = 0;
			SaveKeyToBufferPEM(ref Buffer, ref sz, Passphrase);
			SBUtils.__Global.SetLength(ref Buffer, sz);
			SaveKeyToBufferPEM(ref Buffer, ref sz, Passphrase);
			Stream.Write(Buffer, 0, sz);
        }

		public bool SaveKeyToBufferPEM(out byte[] Buffer, string Passphrase)
		{
			Buffer = null;
			SBUtils.__Global.SetLength(ref Buffer, 0);
		    int sz = 0;
		    SaveKeyToBufferPEM(ref Buffer, ref sz, Passphrase);
		    SBUtils.__Global.SetLength(ref Buffer, sz);
		    bool retVal = SaveKeyToBufferPEM(ref Buffer, ref sz, Passphrase);
		    SBUtils.__Global.SetLength(ref Buffer, sz);
		    return retVal;
		}

		/// <summary>
		/// Returns false without encoding if there is no private key to export. The PEM header
		/// follows FAlgorithm, and a non-empty passphrase turns on PEM encryption.
		/// </summary>
		public bool SaveKeyToBufferPEM(ref byte[] Buffer, ref int Size, string Passphrase)
		{
			byte[] keyBlob = null;
			int sz;
			bool pemsec;
		    string header;
            bool retVal = false;
			sz = 0;
			SaveKeyToBuffer(ref keyBlob, ref sz);
            if (sz == 0)
				return retVal;
			SBUtils.__Global.SetLength(ref keyBlob, sz);
			SaveKeyToBuffer(ref keyBlob, ref sz);
			SBUtils.__Global.SetLength(ref keyBlob, sz);

			if (FAlgorithm == SB_CERT_ALGORITHM_ID_RSA_SIGN)
				header = "RSA PRIVATE KEY";
			else if (FAlgorithm == SB_CERT_ALGORITHM_ID_DSA)
				header = "DSA PRIVATE KEY";
			else
				header = "PRIVATE KEY";

			pemsec = ((Passphrase != null) ? Passphrase.Length : 0) > 0;

			return SBPEM.__Global.Encode(keyBlob, ref Buffer, ref Size, header, pemsec, Passphrase);
		}

		/// <summary>
		/// Fills the Buffer with output data.
		/// </summary>
		public int SaveKeyToBufferPVK(out byte[] Buffer, string Password, [DefaultParameterValue(true)] bool UseStrongEncryption)
		{
			int sz = 0;
			Buffer = null;
			SaveKeyToBufferPVK(ref Buffer, ref sz, Password, UseStrongEncryption);
			SBUtils.__Global.SetLength(ref Buffer, sz);
			int retVal = SaveKeyToBufferPVK(ref Buffer, ref sz, Password, UseStrongEncryption);
			SBUtils.__Global.SetLength(ref Buffer, sz);
			return retVal;
		}

		/// <summary>
		/// Fills the Buffer with output data.
		/// </summary>
		public unsafe int SaveKeyToBufferPVK(ref byte[] Buffer, ref int Size, string Password, [DefaultParameterValue(true)] bool UseStrongEncryption)
		{
			byte[] Key = null;
		    int i;
		    byte pvkKeyType = 0;

			i = 0;
	   		SaveKeyToBuffer(ref Key, ref i);
			if (i == 0)
				return SB_ERROR_NO_PRIVATE_KEY;
			SBUtils.__Global.SetLength(ref Key, i);
			if (!SaveKeyToBuffer(ref Key, ref i))
				return SB_ERROR_NO_PRIVATE_KEY;
			SBUtils.__Global.SetLength(ref Key, i);

			if (PublicKeyAlgorithm == SB_CERT_ALGORITHM_ID_RSA_SIGN)
				pvkKeyType = SB_MSKEYBLOB_TYPE_RSA;
			else if (PublicKeyAlgorithm == SB_CERT_ALGORITHM_ID_DSA)
				pvkKeyType = SB_MSKEYBLOB_TYPE_DSA;
			else
				return SB_ERROR_PVK_PEM_UNSUPPORTED_PUBLIC_KEY_ALGORITHM;

			byte[] ConvBuffer = null;
			int ConvSize = 0;
			SBMSKeyBlob.__Global.WriteMSKeyBlob(Key, ref ConvBuffer, ref ConvSize, pvkKeyType);
			if (ConvSize <= 0)
				return SB_ERROR_PVK_PEM_CANNOT_CONVERT_PRIVATE_KEY;
			SBUtils.__Global.SetLength(ref ConvBuffer, ConvSize);
			if (!SBMSKeyBlob.__Global.WriteMSKeyBlob(Key, ref ConvBuffer, ref ConvSize, pvkKeyType))
				return SB_ERROR_PVK_PEM_CANNOT_CONVERT_PRIVATE_KEY;
			// At least 8 bytes are needed because the first 8 bytes of the blob stay in plain
			// text.
			if (ConvSize < 8)
				return SB_ERROR_PVK_PEM_INVALID_MS_KEYBLOB;

			byte[] salt = null;
			byte[] okey = null;
			byte[] vkFile = null;
			unsafe
			{
				SBX509.TPVKHeader hdr = new SBX509.TPVKHeader();
				if (((Password != null) ? Password.Length : 0) > 0)
				{
					// For example, a 600-byte key blob with a password needs 600 + 16 + the header
					// size. Without a password it needs 600 + the header size.
					if (Size < ConvSize + 16 + sizeof(SBX509.TPVKHeader))
					{
						Size = ConvSize + 16 + sizeof(SBX509.TPVKHeader);
						return SB_ERROR_OUTPUT_BUFFER_UNDERRUN;
					}
					salt = GenerateSalt();
					// The key is derived from the password bytes and the salt. The last argument
					// passes the inverse of UseStrongEncryption.
					okey = SBX509.__Global.PVK_DeriveKey(SBUtils.__Global.BytesOfString(Password), salt, !UseStrongEncryption);
					SBUtils.__Global.SetLength(ref vkFile, ConvSize - 8);
					SBUtils.__Global.Move(ConvBuffer, 8, vkFile, 0, (vkFile != null) ? vkFile.Length : 0);
					EncryptRC4(okey, ref vkFile);
					SBUtils.__Global.Move(vkFile, 0, ConvBuffer, 8, ConvSize - 8);
					hdr.encrypted = 1;
					hdr.saltlen = 16;
				}
				else
				{
					if (Size < ConvSize + sizeof(SBX509.TPVKHeader))
					{
						Size = ConvSize + sizeof(SBX509.TPVKHeader);
						return SB_ERROR_OUTPUT_BUFFER_UNDERRUN;
					}
					hdr.encrypted = 0;
					hdr.saltlen = 0;
				}
				hdr.magic = SB_PVK_MAGIC;
				hdr.reserved = 0;
				if (pvkKeyType == SB_MSKEYBLOB_TYPE_RSA)
					hdr.keytype = SB_PVK_KEYTYPE_RSA;
				else
					hdr.keytype = SB_PVK_KEYTYPE_DSA;
				hdr.keylen = (uint)ConvSize;
				SBUtils.__Global.Move(SBUtils.__Global.StructureToByteArray(hdr), 0, Buffer, 0, sizeof(SBX509.TPVKHeader));
				// Without a password, saltlen is 0 and the null salt contributes no bytes.
				SBUtils.__Global.Move(salt, 0, Buffer, sizeof(SBX509.TPVKHeader), (int)hdr.saltlen);
				SBUtils.__Global.Move(ConvBuffer, 0, Buffer, sizeof(SBX509.TPVKHeader) + (int)hdr.saltlen, ConvSize);
				Size = sizeof(SBX509.TPVKHeader) + (int)hdr.saltlen + ConvSize;
			}
            return 0;
		}

		/// <summary>
		/// Sizes through a first call, then writes to the stream only when the second call returns
		/// 0.
		/// </summary>
		public int SaveKeyToStreamPVK(System.IO.Stream Stream, string Password, [DefaultParameterValue(true)] bool UseStrongEncryption)
		{
			byte[] Buffer = null;
			int sz = 0;
			SaveKeyToBufferPVK(ref Buffer, ref sz, Password, UseStrongEncryption);
			SBUtils.__Global.SetLength(ref Buffer, sz);
			int retVal = SaveKeyToBufferPVK(ref Buffer, ref sz, Password, UseStrongEncryption);
			if (retVal == 0)
				Stream.Write(Buffer, 0, sz);
			return retVal;
		}

		/// <summary>
		/// The factory picks the key format from the data, with an empty passphrase. Any exception
		/// or a null result gives the invalid-format code. On success the key replaces any existing
		/// one and the algorithm fields are rederived.
		/// </summary>
		public int LoadKeyFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			TElPublicKeyMaterial keyMat;
			try
			{
				TElPublicKeyCryptoFactory f = new TElPublicKeyCryptoFactory(null);
				try
				{
				    keyMat = f.CreateKeyInstance(Buffer, StartIndex, Size, "");
				}
				finally
				{
					FreeObject(ref f);
				}
			}
			catch
			{
				return SB_ERROR_PEM_INVALID_FORMAT;
			}
			// the factory answers null for data no key material reads
			if (keyMat == null)
				return SB_ERROR_PEM_INVALID_FORMAT;
			if (FKeyMaterial != null)
				FreeObject(ref FKeyMaterial);
			FKeyMaterial = keyMat;
			AdjustAlgorithmValues();
            return 0;
		}

        /// <summary>
        /// Same as LoadKeyFromBuffer, except that the passphrase is passed to the factory for
        /// encrypted input.
        /// </summary>
        public int LoadKeyFromBufferPEM(byte[] Buffer, int StartIndex, int Size, string Passphrase)
		{
			TElPublicKeyMaterial keyMat;
			try
			{
				TElPublicKeyCryptoFactory f = new TElPublicKeyCryptoFactory(null);
				try
				{
				    keyMat = f.CreateKeyInstance(Buffer, StartIndex, Size,Passphrase);
				}
				finally
				{
					FreeObject(ref f);
				}
			}
			catch
			{
				return SB_ERROR_PEM_INVALID_FORMAT;
			}
			// the factory answers null for data no key material reads
			if (keyMat == null)
				return SB_ERROR_PEM_INVALID_FORMAT;
			if (FKeyMaterial != null)
				FreeObject(ref FKeyMaterial);
			FKeyMaterial = keyMat;
			AdjustAlgorithmValues();
            return 0;
		}

		/// <summary>
		/// A Count of 0 reads the rest of the stream. A non-zero Count is limited to the bytes
		/// remaining.
		/// </summary>
		public int LoadKeyFromStream(System.IO.Stream Stream, [DefaultParameterValue(0)] int Count)
		{
			if (Count == 0)
				Count = (int)(Stream.Length - Stream.Position);
			else
				Count = (int)SBUtils.__Global.Min(Count, Stream.Length - Stream.Position);
			byte[] Buffer = null;
			SBUtils.__Global.SetLength(ref Buffer, Count);
			Stream.Read(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
			return LoadKeyFromBuffer(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
		}

		public int LoadKeyFromStreamPEM(System.IO.Stream Stream, string Passphrase, [DefaultParameterValue(0)] int Count)
		{
			if (Count == 0)
				Count = (int)(Stream.Length - Stream.Position);
			else
				Count = (int)SBUtils.__Global.Min(Count, Stream.Length - Stream.Position);
			byte[] Buffer = null;
			SBUtils.__Global.SetLength(ref Buffer, Count);
			Stream.Read(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
			return LoadKeyFromBufferPEM(Buffer, 0, (Buffer != null) ? Buffer.Length : 0, Passphrase);
		}

		/// <summary>
		/// Checks the stored signature against FTBS and the key decoded from the request.
		/// </summary>
		public bool ValidateSignature()
		{
			SBUtils.__Global.CheckLicenseKey();
			return CheckSignature();
		}

		/// <summary>
		/// ValidateSignature's work after its licence check.
		/// </summary>
		internal bool CheckSignature()
		{
			int sigAlg = SBConstants.__Global.GetHashAlgorithmBySigAlgorithm(SignatureAlgorithm);
#pragma warning disable 168,219
			if (!TElHashFunction.IsAlgorithmSupported(sigAlg, (TElCustomCryptoProvider)null))
				return false;
#pragma warning restore 168,219

			TElHashFunction hash = new TElHashFunction(sigAlg, (TElCustomCryptoProvider)null);
			byte[] hashValue;
			try
			{
				hash.Update(FTBS, 0, (FTBS != null) ? FTBS.Length : 0);
				hashValue = hash.Finish();
			}
			finally
			{
				FreeObject(ref hash);
			}

			TElPublicKeyCrypto pkCrypto;
			TElPublicKeyCryptoFactory f = new TElPublicKeyCryptoFactory(null);
			try
			{
				pkCrypto = f.CreateInstance(FAlgorithm);
			}
			finally
			{
				FreeObject(ref f);
			}

			try
			{
				// Both schemes receive the precomputed digest. RSA also expects the
				// algorithm-prefixed digest that SignRSA produced.
				if (pkCrypto is TElRSAPublicKeyCrypto)
				{
					(pkCrypto as TElRSAPublicKeyCrypto).InputIsHash = true;
					(pkCrypto as TElRSAPublicKeyCrypto).UseAlgorithmPrefix = true;
				}
				else if (pkCrypto is TElDSAPublicKeyCrypto)
					(pkCrypto as TElDSAPublicKeyCrypto).InputIsHash = true;
				else
					return false;

				if (pkCrypto != null && FKeyMaterial is TElPublicKeyMaterial)
				{
					pkCrypto.KeyMaterial = FKeyMaterial as TElPublicKeyMaterial;
					// the DigestInfo names the request's own hash (not the default, SHA-1)
					pkCrypto.HashAlgorithm = sigAlg;
					return pkCrypto.VerifyDetached(hashValue, 0, (hashValue != null) ? hashValue.Length : 0, 
						FSignature, 0, (FSignature != null) ? FSignature.Length : 0) == SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess;
				}
				else
					return false;
			}
			finally
			{
				FreeObject(ref pkCrypto);
			}
		}

		/// <summary>
		/// Copies the RSA modulus and exponent into caller buffers. If either buffer is too small,
		/// false is returned with both sizes set to what is needed. For example, a 256-byte modulus
		/// with PublicModulusSize 128 returns false and sets it to 256. Non-RSA keys give false.
		/// </summary>
		public bool GetRSAParams(ref byte[] PublicModulus, ref int PublicModulusSize, ref byte[] PublicExponent, ref int PublicExponentSize)
		{
			TElRSAKeyMaterial RSAKey;
            if (FKeyMaterial is TElRSAKeyMaterial)
			{
				RSAKey = FKeyMaterial as TElRSAKeyMaterial;
				if (((RSAKey.PublicModulus != null) ? RSAKey.PublicModulus.Length : 0) > PublicModulusSize ||
					((RSAKey.PublicExponent != null) ? RSAKey.PublicExponent.Length : 0) > PublicExponentSize)
				{
					PublicModulusSize = (RSAKey.PublicModulus != null) ? RSAKey.PublicModulus.Length : 0;
					PublicExponentSize = (RSAKey.PublicExponent != null) ? RSAKey.PublicExponent.Length : 0;
					return false;
				}
				else
				{
					PublicModulusSize = (RSAKey.PublicModulus != null) ? RSAKey.PublicModulus.Length : 0;
					PublicExponentSize = (RSAKey.PublicExponent != null) ? RSAKey.PublicExponent.Length : 0;
					SBUtils.__Global.Move(RSAKey.PublicModulus, 0, PublicModulus, 0, PublicModulusSize);
					SBUtils.__Global.Move(RSAKey.PublicExponent, 0, PublicExponent, 0, PublicExponentSize);
					return true;
				}
			}
			else
				return false;
		}

		/// <summary>
		/// A PSize of 0 is treated as a size query: the export still fills in all four sizes, but
		/// the result is false. Any exception during export also gives false, as do non-DSA keys.
		/// </summary>
		public bool GetDSAParams(ref byte[] P, ref int PSize, ref byte[] Q, ref int QSize, ref byte[] G, ref int GSize, ref byte[] Y, ref int YSize)
		{
			TElDSAKeyMaterial DSAKey;
			bool retVal;
			if (FKeyMaterial is TElDSAKeyMaterial)
			{
				DSAKey = FKeyMaterial as TElDSAKeyMaterial;
				try
				{
					if (PSize == 0)
						retVal = false;
					else
						retVal = true;
					DSAKey.ExportPublicKey(ref P, 0, ref PSize, ref Q, 0, ref QSize, ref G, 0, ref GSize, ref Y, 0, ref YSize);
				}
				catch
				{
					retVal = false;
				}
			}
			else
				retVal = false;
			return retVal;
		}

		public bool SaveKeyToBuffer(out byte[] Buffer)
		{
			return GetPrivateKey(out Buffer);
		}

		public bool SaveKeyToBuffer(ref byte[] Buffer, ref int Size)
		{
			return GetPrivateKey(ref Buffer, ref Size);
		}

		public bool GetPrivateKey(out byte[] Buffer)
		{
			int Size = -1;
			Buffer = null;
			return GetPrivateKey(ref Buffer, ref Size);
		}

		/// <summary>
		/// Exports the private part only when the key reports SecretKey. A Size of -1 allocates and
		/// sizes the buffer here. Otherwise the caller's Size is used, and the result reflects
		/// whether Size was positive before the call. Exceptions give false.
		/// </summary>
		public bool GetPrivateKey(ref byte[] Buffer, ref int Size)
		{
			bool retVal = false;
			if (FKeyMaterial != null && (FKeyMaterial as TElPublicKeyMaterial).SecretKey)
			{
				try
				{
					if (Size != -1)
					{
						retVal = (Size > 0);
						(FKeyMaterial as TElPublicKeyMaterial).SaveSecret(ref Buffer, 0, ref Size);
					}
					else
					{
						Size = 0;
						(FKeyMaterial as TElPublicKeyMaterial).SaveSecret(ref Buffer, 0, ref Size);
						SBUtils.__Global.SetLength(ref Buffer, Size);
						(FKeyMaterial as TElPublicKeyMaterial).SaveSecret(ref Buffer, 0, ref Size);
						SBUtils.__Global.SetLength(ref Buffer, Size);
						retVal = true;
					}
				}
				catch
				{
					retVal = false;
				}
			}
			else
				retVal = false;
			return retVal;
		}

		/// <summary>
		/// Returns the live subject object, so edits to it apply to the next Generate.
		/// </summary>
		public SBRDN.TElRelativeDistinguishedName Subject { get { return FName; } }

		/// <summary>
		///	The attributes of the certificate request. 
		/// </summary>
		public SBPKCS7Utils.TElPKCS7Attributes Attributes { get { return FAttributes; } }

		/// <summary>
		///	The version of the certificate request. 
		/// </summary>
		public int Version { get { return FVersion; } set { FVersion = value; } }

		/// <summary>
		///	The algorithm of the public key. 
		/// </summary>
		public int PublicKeyAlgorithm { get { return FAlgorithm; } }

		/// <summary>
		///	The algorithm of the signature. 
		/// </summary>
		public int SignatureAlgorithm { get { return GetSignatureAlgorithm(); } }

		/// <summary>
		///	The extensions of the certificate request.
		/// </summary>
		public SBX509Ext.TElCertificateExtensions Extensions { get { return FExtensions; } }

		/// <summary>
		///	The size of the public key in bits. 
		/// </summary>
		public int PublicKeySize { get { return GetPublicKeySize(); } }

		/// <summary>
		///	Specifies the set of predefined options used while making the request. 
		/// </summary>
		public short Options { get { return FOptions; } set { FOptions = value; } }

		/// <summary>
		/// Read by Generate to decide whether to reuse the loaded key or make a new one.
		/// </summary>
		public bool PreserveKeyMaterial { get { return FPreserveKeyMaterial; } set { FPreserveKeyMaterial = value; } }
        #region Auxiliary methods
        /// <summary>
        /// Frees through FreeAndNil via an object-typed temporary, then writes the result back, so
        /// the caller's field ends up null.
        /// </summary>
        private static void FreeObject<T>(ref T Obj) where T : class
        {
        	object tmp = Obj;
        	SBUtils.__Global.FreeAndNil(ref tmp);
        	Obj = tmp as T;
        }

        private void RaiseInvalidData()
        {
        	throw new EElCertificateRequestException("Invalid PKCS10 data");
        }

        /// <summary>
        /// Expects SEQUENCE { info, algorithm, BIT STRING }. The info part must be SEQUENCE {
        /// INTEGER, SEQUENCE, SEQUENCE, [0] constructed }, where 16+32 is a constructed SEQUENCE
        /// and 128+32 is context tag [0]. Any mismatch throws "Invalid PKCS10 data".
        /// </summary>
        private void ParseRequest(SBASN1Tree.TElASN1ConstrainedTag Root, byte[] BinaryBuf)
        {
        	SBASN1Tree.TElASN1ConstrainedTag Child;
        	byte[] Buffer;
        	SBX509.TElEncryptionParameters Ident = null;
        	if (!Root.CheckType(16 + 32, true) || Root.Count != 3)
        		RaiseInvalidData();
        	if (!Root.GetField(0).CheckType(16 + 32, true))
        		RaiseInvalidData();
        	Child = Root.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
        	if (Child.Count != 4 || !Child.GetField(0).CheckType(2, false) || !Child.GetField(1).CheckType(16 + 32, true) 
                || !Child.GetField(2).CheckType(16 + 32, true) || !Child.GetField(3).CheckType(128 + 32, true))
        		RaiseInvalidData();

        	Buffer = (Child.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
        	// Only the first content byte is taken as the version. An encoded INTEGER 0 gives 0,
        	// and empty content also gives 0.
        	if (Buffer != null && Buffer.Length > 0)
        		FVersion = Buffer[0];
        	else
        		FVersion = 0;
        	FName.LoadFromTag(Child.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag, false);

        	SBASN1Tree.TElASN1ConstrainedTag KeyInfo = Child.GetField(2) as SBASN1Tree.TElASN1ConstrainedTag;
        	if (KeyInfo.Count != 2)
        		RaiseInvalidData();
        	if (!KeyInfo.GetField(0).CheckType(16 + 32, true))
        		RaiseInvalidData();

        	SBX509.__Global.ReadAlgorithmIdentifier(KeyInfo.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag, ref Ident);

        	if (!KeyInfo.GetField(1).CheckType(3, false))
        		RaiseInvalidData();
        	Buffer = (KeyInfo.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
        	// A leading zero byte, the BIT STRING unused-bits count, is removed. A non-zero first
        	// byte is left in place.
        	if (((Buffer != null) ? Buffer.Length : 0) > 0 && Buffer[0] == 0)
        		Buffer = SBUtils.__Global.CloneBuffer(Buffer, 1, ((Buffer != null) ? Buffer.Length : 0) - 1);

        	// An unrecognised key algorithm leaves FKeyMaterial as ClearInfo left it, which is
        	// null after a load.
        	if (Ident != null)
        	{
        		if (FKeyMaterial != null)
        			FreeObject(ref FKeyMaterial);
        		FKeyMaterial = EncParamsToKeyMaterial(Buffer, Ident);
        		FAlgorithm = Ident.Algorithm;
        		FreeObject(ref Ident);
        	}
        	else
        		FAlgorithm = SB_ALGORITHM_UNKNOWN;

        	FPublicKey = Buffer;

        	SBPKCS7.__Global.ProcessAttributes(Child.GetField(3), FAttributes);

        	ProcessAttributes();

        	// The signed bytes are copied straight from the input buffer using the info element's
        	// offset and size. This keeps verification independent of how the fields would be
        	// re-encoded.
        	SBUtils.__Global.SetLength(ref FTBS, (int)Root.GetField(0).TagSize);
        	SBUtils.__Global.Move(BinaryBuf, (int)Root.GetField(0).TagOffset, FTBS, 0, (FTBS != null) ? FTBS.Length : 0);

        	if (!Root.GetField(1).CheckType(16 + 32, true))
        		RaiseInvalidData();

        	SBX509.TElEncryptionParameters SigAlg = null;

        	if (FSigParams != null)
        		SBUtils.__Global.FreeAndNil(ref FSigParams);
        	SBX509.__Global.ReadAlgorithmIdentifier(Root.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag, ref SigAlg);
        	FSigParams = SigAlg;

        	if (!Root.GetField(2).CheckType(3, false))
        		RaiseInvalidData();

        	Buffer = (Root.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content;
        	if (((Buffer != null) ? Buffer.Length : 0) > 0 && Buffer[0] == 0)
        		Buffer = SBUtils.__Global.CloneBuffer(Buffer, 1, ((Buffer != null) ? Buffer.Length : 0) - 1);

        	FSignature = Buffer;
        }

        /// <summary>
        /// Fills the caller's scratch arrays and writes the finished extensions attribute into the
        /// last slot of Lst. The slot count must already have been increased by one. Options bit 2
        /// selects the alternate extensions OID.
        /// </summary>
        private void WriteExtensionsAttribute(byte[][] TmpLst, byte[][] SetLst, byte[][] Lst)
        {
        	SBX509Ext.TElExtensionWriter Writer = new SBX509Ext.TElExtensionWriter(FExtensions, false);
        	try
        	{
        		if ((2 & Options) == SB_CERT_OPTION_NETSCAPE_COMPATIBILITY)
        			TmpLst[0] = SBASN1.__Global.WriteOID(SBConstants.__Global.SB_OID_CERT_EXTENSIONS_MS);
        		else
        			TmpLst[0] = SBASN1.__Global.WriteOID(SBConstants.__Global.SB_OID_CERT_EXTENSIONS);
        		SetLst[0] = Writer.WriteExtensions();
        		TmpLst[1] = SBASN1.__Global.WriteSet(SetLst);
        		Lst[(((Lst != null) ? Lst.Length : 0) - 1)] = SBASN1.__Global.WriteSequence(TmpLst);
        	}
        	finally
        	{
        		FreeObject(ref Writer);
        	}
        }

        /// <summary>
        /// Returns 16 random bytes, matching the saltlen of 16 written in the PVK header.
        /// </summary>
        private byte[] GenerateSalt()
        {
        	byte[] retVal = null;
        	SBUtils.__Global.SetLength(ref retVal, 16);
        	SBRandom.__Global.SBRndGenerate(ref retVal, (retVal != null) ? retVal.Length : 0);
        	return retVal;
        }

        /// <summary>
        /// RC4 is a stream cipher, so the output length equals the input length. The result is
        /// copied back over Buffer in place.
        /// </summary>
        private void EncryptRC4(byte[] Key, ref byte[] Buffer)
        {
        	byte[] enc = null;
        	SBRC4.TRC4Context ctx = new SBRC4.TRC4Context();
        	SBRC4.__Global.Initialize(ref ctx, Key);
        	SBRC4.__Global.Encrypt(ref ctx, Buffer, ref enc, (uint)((Buffer != null) ? Buffer.Length : 0));
        	SBUtils.__Global.Move(enc, 0, Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
        }
        #endregion
    }
}
