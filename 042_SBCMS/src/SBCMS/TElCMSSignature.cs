/*
 * Models one CMS signer (a SignerInfo) that can be created fresh, copied from a parsed signer, or
 * decoded from DER, and then either signed or validated. Its subject, held in FSubject, is a
 * signed message, a parent signature (for countersignatures) or a timestamp, and the code walks
 * this FSubject chain upward to find content, certificates and the enclosing message. When a
 * signer is loaded, AdjustSignerInfo splits the raw PKCS#7 attribute lists into typed fields. Sign
 * rebuilds the signed attributes with AdjustAttributes and then hashes and signs in SignSubject;
 * BeforeSave turns the typed fields back into unsigned attributes before Save encodes them.
 * Validation checks digest and signature first, then optionally the chain, revocation data,
 * countersignatures and timestamps, sharing temporary storages through FInternalCertStorage and
 * FInternalTrustedCertStorage.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using SBUtils;
using SBHashFunction;
using SBCustomCertStorage;
using SBX509;
using SBASN1;
using SBASN1Tree;
using SBConstants;
using SBPublicKeyCrypto;
using SBTSPClient;
using SBPKCS7;
using SBPKCS7Utils;
using SBCMSUtils;
using SBStringList;
using SBX509Ext;
using SBRandom;
using SBCRL;
using SBCRLStorage;
using SBMessages;
using SBOCSPClient;
using SBPKCS10;
using SBCryptoProv;
using SBRSA;
using SBDSA;
using SBPKICommon;
using SBMD;
using TII = SBPKCS7.TSBPKCS7IssuerType;
namespace SBCMS
{

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElCMSSignature : TSBDisposableBase
	{
		/// <summary>
		/// Holds the attribute lists, digest algorithm and signature value; the typed fields below
		/// are views that AdjustSignerInfo fills from it and that AdjustAttributes and BeforeSave
		/// write back into it.
		/// </summary>
		protected internal TElPKCS7Signer FPKCS7Signer;
		/// <summary>
		/// Tells Dispose whether to free FPKCS7Signer; all three constructors set it to true
		/// because each creates its own signer object.
		/// </summary>
		protected internal bool FDestroyPKCS7Signer;
		/// <summary>
		/// Countersignatures, timestamps and validation timestamps are kept in untyped ArrayLists;
		/// the getters cast with as, so an element of another type reads back as null.
		/// </summary>
		protected internal ArrayList FCountersignatures;
		protected internal ArrayList FTimestamps;
		protected internal ArrayList FValidationTimestamps;
		/// <summary>
		/// Signed and unsigned attributes that AdjustSignerInfo did not recognise or could not
		/// parse; they are written back after the typed ones, so unknown attributes survive a
		/// load-and-save round trip.
		/// </summary>
		protected internal TElPKCS7Attributes FCustomSignedAttributes;
		protected internal TElPKCS7Attributes FCustomUnsignedAttributes;
		/// <summary>
		/// The object this signer signs: a TElSignedCMSMessage, a parent TElCMSSignature for a
		/// countersignature, or a TElCMSTimestamp; methods branch on its runtime type and walk
		/// upward through it.
		/// </summary>
		protected internal Object FSubject;
		/// <summary>
		/// Stays cssUnsigned until Sign completes or a signer is loaded; InternalValidate,
		/// AddTimestamp and AddValidationTimestamp refuse to work on an unsigned signature.
		/// </summary>
		protected internal TSBCMSSignatureState FState;
		/// <summary>
		/// The value 32767 makes SignSubject take the algorithm from the signing certificate; the
		/// constructors that load an existing signer derive it from the signature algorithm OID
		/// instead.
		/// </summary>
		protected internal int FPublicKeyAlgorithm;
		/// <summary>
		/// Bit flags read during signing. The default 55 is 1+2+4+16+32, so it forces signed
		/// attributes, adds signing time and content type, adds the signing certificate to the
		/// message and adds the signing-certificate attribute. Bits 8 and 64 are clear.
		/// </summary>
		protected internal int FSigningOptions;
		protected internal byte[] FContentType;
		/// <summary>
		/// DateTime.FromOADate(0) marks the absence of a signing time; the advanced validation
		/// skips the check of the signing time against the certificate period when it holds that
		/// value.
		/// </summary>
		protected internal DateTime FSigningTime;
		protected internal TElCMSSignaturePolicy FSignaturePolicy;
		protected internal TElCMSSigningCertificate FSigningCertificate;
		protected internal TElCMSContentHints FContentHints;
		protected internal byte[] FContentIdentifier;
		protected internal TElCMSContentReference FContentReference;
		protected internal TElCMSCommitmentTypeIndication FCommitmentTypeIndication;
		protected internal TElCMSSignerLocation FSignerLocation;
		protected internal TElCMSCertificateRefs FCertificateRefs;
		protected internal TElMemoryCertStorage FCertificateValues;
		protected internal TElCMSRevocationRefs FRevocationRefs;
		protected internal TElCMSRevocationValues FRevocationValues;
		/// <summary>
		/// Filled from the message-digest signed attribute when a signer is loaded; signing does
		/// not update it.
		/// </summary>
		protected internal byte[] FMessageDigest;
		protected internal TSBCMSBeforeSignEvent FOnBeforeSign;
		protected internal TSBCMSBeforeVerifyEvent FOnBeforeVerify;
		protected internal TSBCMSCertificateNeededEvent FOnCertificateNeeded;
		protected internal TSBCMSCertificateTrustedEvent FOnIsCertificateTrusted;
		protected internal TSBProgressEvent FOnProgress;
		protected internal TSBCMSCRLNeededEvent FOnCRLNeeded;
		protected internal TSBCMSOCSPResponseNeededEvent FOnOCSPResponseNeeded;
		protected internal TSBCMSItemValidatedEvent FOnItemValidated;
		protected internal bool FUsePSS;
		/// <summary>
		/// When set, the content hash is read from the message's FContentHash, keyed by algorithm,
		/// so several signers using the same digest algorithm hash the content only once.
		/// </summary>
		protected internal bool FUseCachedDigests;
		/// <summary>
		/// Hash algorithm for the signing-certificate attribute. The default 28929 selects the ESS
		/// identifier and attribute types in AddSigningCertificateAttribute; any other value
		/// selects the "other" types.
		/// </summary>
		protected internal int FFingerprintAlgorithm;
		/// <summary>
		/// Outcome of the most recent advanced validation, casvUnknown until one runs.
		/// InternalValidate assigns it each time it changes Result, so at the end it equals the
		/// returned value.
		/// </summary>
		protected internal TSBCMSAdvancedSignatureValidity FLastValidationResult;
		/// <summary>
		/// Storages borrowed for one validation run. Validate(short) or InternalValidate sets them
		/// and restores them afterwards, and Dispose does not free them.
		/// </summary>
		protected internal TElMemoryCertStorage FInternalCertStorage;
		protected internal TElMemoryCertStorage FInternalTrustedCertStorage;
		/// <summary>
		/// Changes how hashing and verification work for Authenticode. The leading ASN.1 header of
		/// the content is skipped when hashing, and the RSA algorithm prefix is set per signer type
		/// during verification.
		/// </summary>
		protected internal bool FAuthenticodeMode;

		protected internal int GetCountersignatureCount()
		{
			return FCountersignatures.Count;
		}

		protected internal int GetTimestampCount()
		{
			return FTimestamps.Count;
		}

		protected internal int GetValidationTimestampCount()
		{
			return FValidationTimestamps.Count;
		}

		/// <summary>
		/// Returns the issuer identifier stored in the wrapped signer, not a certificate.
		/// </summary>
		protected internal TElPKCS7Issuer GetSigner()
		{
			return FPKCS7Signer.Issuer;
		}

		/// <summary>
		/// Returns the content held by the wrapped signer; the content hashed for signing and
		/// validation comes from the subject instead.
		/// </summary>
		protected internal byte[] GetContent()
		{
			return FPKCS7Signer.Content;
		}

		/// <summary>
		/// The signer stores the digest algorithm as an OID, so this getter and the setter convert
		/// between the OID and the integer constant.
		/// </summary>
		protected internal int GetDigestAlgorithm()
		{
			return SBConstants.__Global.GetHashAlgorithmByOID(FPKCS7Signer.DigestAlgorithm);
		}

		protected internal byte[] GetEncryptedDigest()
		{
			return FPKCS7Signer.EncryptedDigest;
		}

		protected internal void SetDigestAlgorithm(int Value)
		{
			FPKCS7Signer.DigestAlgorithm = SBConstants.__Global.GetOIDByHashAlgorithm(Value);
		}

		protected internal int GetSignatureAlgorithm()
		{
			return SBConstants.__Global.GetAlgorithmByOID(FPKCS7Signer.DigestEncryptionAlgorithm, false);
		}

		/// <summary>
		/// Rebuilds every typed field from FPKCS7Signer's attribute lists, unsigned attributes
		/// first and then signed ones. Each recognised OID is parsed inside its own try block. When
		/// parsing sets caught, the attribute is consumed; otherwise it is kept as a custom
		/// attribute with all its values. All three constructors call it once the signer is in
		/// place.
		/// </summary>
		protected internal void AdjustSignerInfo()
		{
			int i = 0, j = 0;
			byte[] AttrVal = null;
			int idx = 0, OldCount = 0;
			TElCMSSignature ms = null;
			TElCMSTimestamp ts = null;
			bool caught = false;
			TElASN1ConstrainedTag atag = null, rtag = null;
			int len;
			TElX509Certificate cert;
			// The typed collections are emptied so that a repeated call does not duplicate
			// entries; the custom attribute lists are only appended to.
			ClearCountersignatures();
			ClearTimestamps();
			FCertificateRefs.Clear();
			FCertificateValues.Clear();
			ClearValidationTimestamps();
			int max_i = FPKCS7Signer.UnauthenticatedAttributes.Count - 1;
			for (i = 0; i <= max_i; i++) {
				caught = false;
				// Countersignatures form a multi-valued attribute, and each value becomes its own
				// countersignature. A value that fails to decode is dropped, and if at least one
				// value succeeds the attribute is not kept as custom. For example, two values
				// where the first is malformed yield one countersignature, and the first value is
				// lost.
				if (SBUtils.__Global.CompareContent(FPKCS7Signer.UnauthenticatedAttributes[i], SBConstants.__Global.SB_OID_COUNTER_SIGNATURE)) {
					int max_j = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i).Count - 1;
					for (j = 0; j <= max_j; j++) {
						AttrVal = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i)[j] as byte[];
						try {
							// The (Subject, Data) constructor throws on anything other than a
							// single DER SignerInfo, and the empty catch swallows that exception.
							ms = new TElCMSSignature(this, AttrVal);
							FCountersignatures.Add(ms);
							caught = true;
						} catch {}
					}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.UnauthenticatedAttributes[i], SBConstants.__Global.SB_OID_TIMESTAMP_TOKEN)) {
					int max_j = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i).Count - 1;
					for (j = 0; j <= max_j; j++) {
						AttrVal = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i)[j] as byte[];
						try {
							ts = new TElCMSTimestamp(this, AttrVal);
							FTimestamps.Add(ts);
							caught = true;
						} catch {}
					}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.UnauthenticatedAttributes[i], SBConstants.__Global.SB_OID_CERTIFICATE_REFS)) {
					// Single-valued attributes such as certificate references read only their
					// first value; any further values are ignored.
					try {
						AttrVal = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i)[0] as byte[];
						FCertificateRefs.SetValue(AttrVal);
						FCertificateRefs.Included = true;
						caught = true;
					} catch {}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.UnauthenticatedAttributes[i], SBConstants.__Global.SB_OID_CERTIFICATE_VALUES)) {
					try {
						AttrVal = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i)[0] as byte[];
						atag = new TElASN1ConstrainedTag();
						try {
							// The value must be one SEQUENCE (tag 48) whose children are DER
							// certificates. Each child is loaded separately, so a bad certificate
							// is skipped without losing the others.
							if (atag.LoadFromBuffer(AttrVal)) {
								if (((atag.Count == 1) && atag.GetField(0).CheckType(48, true))) {
									rtag = atag.GetField(0) as TElASN1ConstrainedTag;
									int max_j = rtag.Count - 1;
									for (j = 0; j <= max_j; j++) {
										len = 0;
										// SaveToBuffer is called twice around SetLength. The first
										// pass yields the length in len, the buffer is resized to
										// that length, and the second pass writes into it. Save
										// and the certificate encoders use the same pattern.
										rtag.GetField(j).SaveToBuffer(ref AttrVal, ref len);
										SBUtils.__Global.SetLength(ref AttrVal, len);
										rtag.GetField(j).SaveToBuffer(ref AttrVal, ref len);
										SBUtils.__Global.SetLength(ref AttrVal, len);
										cert = new TElX509Certificate((TSBComponentBase) null);
										try {
											cert.LoadFromBuffer(AttrVal);
											FCertificateValues.Add(cert, true);
										} catch {}
										finally {
											object __temp0 = cert;
											SBUtils.__Global.FreeAndNil(ref __temp0);
											cert = __temp0 as TElX509Certificate;
										}
									}
								}
							}
						} finally {
							object __temp1 = atag;
							SBUtils.__Global.FreeAndNil(ref __temp1);
							atag = __temp1 as TElASN1ConstrainedTag;
						}
						// caught is set even when the buffer is not a single SEQUENCE, so a
						// malformed certificate-values attribute is consumed and contributes no
						// certificates.
						caught = true;
					} catch {}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.UnauthenticatedAttributes[i], SBConstants.__Global.SB_OID_REVOCATION_REFS)) {
					try {
						AttrVal = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i)[0] as byte[];
						FRevocationRefs.SetValue(AttrVal);
						FRevocationRefs.Included = true;
						caught = true;
					} catch {}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.UnauthenticatedAttributes[i], SBConstants.__Global.SB_OID_REVOCATION_VALUES)) {
					try {
						AttrVal = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i)[0] as byte[];
						FRevocationValues.SetValue(AttrVal);
						FRevocationValues.Included = true;
						caught = true;
					} catch {}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.UnauthenticatedAttributes[i], SBConstants.__Global.SB_OID_ESCTIMESTAMP)) {
					int max_j = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i).Count - 1;
					for (j = 0; j <= max_j; j++) {
						AttrVal = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i)[j] as byte[];
						try {
							ts = new TElCMSTimestamp(this, AttrVal);
							ts.FTimestampType = TSBCMSTimestampType.cvtESC;
							FValidationTimestamps.Add(ts);
							caught = true;
						} catch {}
					}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.UnauthenticatedAttributes[i], SBConstants.__Global.SB_OID_CERTCRLTIMESTAMP)) {
					int max_j = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i).Count - 1;
					for (j = 0; j <= max_j; j++) {
						AttrVal = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i)[j] as byte[];
						try {
							ts = new TElCMSTimestamp(this, AttrVal);
							ts.FTimestampType = TSBCMSTimestampType.cvtCertsAndCRLs;
							FValidationTimestamps.Add(ts);
							caught = true;
						} catch {}
					}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.UnauthenticatedAttributes[i], SBConstants.__Global.SB_OID_ARCHIVETIMESTAMP)) {
					int max_j = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i).Count - 1;
					for (j = 0; j <= max_j; j++) {
						AttrVal = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i)[j] as byte[];
						try {
							ts = new TElCMSTimestamp(this, AttrVal);
							ts.FTimestampType = TSBCMSTimestampType.cvtArchive;
							FValidationTimestamps.Add(ts);
							caught = true;
						} catch {}
					}
				}
				// For an unrecognised or unparseable attribute, a slot is appended and the OID and
				// every value are copied, so BeforeSave writes the attribute back unchanged.
				if (!caught) {
					FCustomUnsignedAttributes.Count = FCustomUnsignedAttributes.Count + 1;
					idx = FCustomUnsignedAttributes.Count - 1;
					FCustomUnsignedAttributes[idx] = FPKCS7Signer.UnauthenticatedAttributes[i];
					FCustomUnsignedAttributes.get_Values(idx).Clear();
					int max_j = FPKCS7Signer.UnauthenticatedAttributes.get_Values(i).Count - 1;
					for (j = 0; j <= max_j; j++) {
						FCustomUnsignedAttributes.get_Values(idx).Add(FPKCS7Signer.UnauthenticatedAttributes.get_Values(i)[j]);
					}
				}
			}
			// The signed-attribute fields are reset to their absent values before parsing, so a
			// field whose attribute is missing does not keep an old value.
			FSigningCertificate.Clear();
			FSigningTime = DateTime.FromOADate(0);
			FContentType = SBUtils.__Global.EmptyBuffer;
			FContentHints.Included = false;
			FContentReference.Included = false;
			FContentIdentifier = SBUtils.__Global.EmptyBuffer;
			FCommitmentTypeIndication.Clear();
			FSignerLocation.Clear();
			FMessageDigest = SBUtils.__Global.EmptyBuffer;
			int max_i__ = FPKCS7Signer.AuthenticatedAttributes.Count - 1;
			for (i = 0; i <= max_i__; i++) {
				caught = false;
				// The content type must be an OBJECT IDENTIFIER (tag 6); any other tag leaves
				// caught false, and the attribute is kept as custom.
				if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[i], SBConstants.__Global.SB_OID_CONTENT_TYPE)) {
					try {
						AttrVal = FPKCS7Signer.AuthenticatedAttributes.get_Values(i)[0] as byte[];
						int __tempVar1 = 0;
						AttrVal = SBASN1Tree.__Global.ASN1ReadSimpleValue(AttrVal, ref __tempVar1);
						if (__tempVar1 == 6) {
							FContentType = AttrVal;
							caught = true;
						}
					} catch {}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[i], SBConstants.__Global.SB_OID_SIGNING_TIME)) {
					try {
						AttrVal = FPKCS7Signer.AuthenticatedAttributes.get_Values(i)[0] as byte[];
						int __tempVar2 = 0;
						AttrVal = SBASN1Tree.__Global.ASN1ReadSimpleValue(AttrVal, ref __tempVar2);
						// Tag 23 is UTCTime and tag 24 is GeneralizedTime. Any other tag leaves
						// FSigningTime at zero but still marks the attribute as consumed.
						if (__tempVar2 == 23) {
							FSigningTime = SBUtils.__Global.UTCTimeToDateTime (SBUtils.__Global.StringOfBytes(AttrVal), false);
						} else if (__tempVar2 == 24) {
							FSigningTime = SBUtils.__Global.GeneralizedTimeToDateTime (SBUtils.__Global.StringOfBytes(AttrVal));
						}
						caught = true;
					} catch {}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[i], SBConstants.__Global.SB_OID_SIGNING_CERTIFICATE)) {
					try {
						AttrVal = FPKCS7Signer.AuthenticatedAttributes.get_Values(i)[0] as byte[];
						FSigningCertificate.SetValue(AttrVal);
						FSigningCertificate.Included = true;
						caught = true;
					} catch {
						FSigningCertificate.Clear();
					}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[i], SBConstants.__Global.SB_OID_CONTENT_HINTS)) {
					try {
						AttrVal = FPKCS7Signer.AuthenticatedAttributes.get_Values(i)[0] as byte[];
						FContentHints.SetValue(AttrVal);
						FContentHints.Included = true;
						FContentHints.Signed = true;
						caught = true;
					} catch {}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[i], SBConstants.__Global.SB_OID_CONTENT_IDENTIFIER)) {
					AttrVal = FPKCS7Signer.AuthenticatedAttributes.get_Values(i)[0] as byte[];
					int __tempVar3 = 0;
					AttrVal = SBASN1Tree.__Global.ASN1ReadSimpleValue(AttrVal, ref __tempVar3);
					// The content identifier must be an OCTET STRING (tag 4); with any other tag
					// the attribute stays custom.
					if (__tempVar3 == 4) {
						FContentIdentifier = AttrVal;
						caught = true;
					}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[i], SBConstants.__Global.SB_OID_CONTENT_REFERENCE)) {
					try {
						AttrVal = FPKCS7Signer.AuthenticatedAttributes.get_Values(i)[0] as byte[];
						FContentReference.SetValue(AttrVal);
						FContentReference.Included = true;
						FContentReference.Signed = true;
						caught = true;
					} catch {}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[i], SBConstants.__Global.SB_OID_SIGNATURE_POLICY)) {
					try {
						AttrVal = FPKCS7Signer.AuthenticatedAttributes.get_Values(i)[0] as byte[];
						FSignaturePolicy.SetValue(AttrVal);
						FSignaturePolicy.Included = true;
						FSignaturePolicy.Signed = true;
						caught = true;
					} catch {}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[i], SBConstants.__Global.SB_OID_COMMITMENT_TYPE)) {
					try {
						// The commitment type takes the whole value list, because the attribute
						// can carry several indications.
						FCommitmentTypeIndication.SetValues(FPKCS7Signer.AuthenticatedAttributes.get_Values(i));
						FCommitmentTypeIndication.Included = true;
						FCommitmentTypeIndication.Signed = true;
						caught = true;
					} catch {}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[i], SBConstants.__Global.SB_OID_SIGNER_LOCATION)) {
					try {
						AttrVal = FPKCS7Signer.AuthenticatedAttributes.get_Values(i)[0] as byte[];
						FSignerLocation.SetValue(AttrVal);
						FSignerLocation.Included = true;
						FSignerLocation.Signed = true;
						caught = true;
					} catch {}
				} else if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[i], SBConstants.__Global.SB_OID_MESSAGE_DIGEST)) {
					// The digest is unwrapped from its attribute encoding and exposed through
					// MessageDigest so callers can compare it.
					try {
						int __tempVar4 = 0;
						FMessageDigest = SBMessages.__Global.UnformatAttributeValue(FPKCS7Signer.AuthenticatedAttributes.get_Values(i)[0] as byte[], out __tempVar4);
					} catch {}
				}
				if (!caught) {
					FCustomSignedAttributes.Count = FCustomSignedAttributes.Count + 1;
					idx = FCustomSignedAttributes.Count - 1;
					FCustomSignedAttributes[idx] = FPKCS7Signer.AuthenticatedAttributes[i];
					FCustomSignedAttributes.get_Values(idx).Clear();
					int max_j = FPKCS7Signer.AuthenticatedAttributes.get_Values(i).Count - 1;
					for (j = 0; j <= max_j; j++) {
						FCustomSignedAttributes.get_Values(idx).Add(FPKCS7Signer.AuthenticatedAttributes.get_Values(i)[j]);
					}
				}
			}
		}

		/// <summary>
		/// The digest the signature value is made over: of the subject, or of the signed attributes
		/// once the subject's digest is put in their message-digest attribute.
		/// </summary>
		protected internal byte[] CalculateSignatureHash()
		{
			byte[] Hash = null;
			int MessageDigestIndex = 0, SigningCertIndex = 0, i = 0, j = 0;
			// A countersignature signs the parent's signature value, which is hashed with this
			// signer's digest algorithm rather than the parent's.
			if (FSubject is TElCMSSignature) {
				Hash = CalculateDigest (FPKCS7Signer.DigestAlgorithm, (FSubject as TElCMSSignature).FPKCS7Signer.EncryptedDigest);
			} else if (FSubject is TElSignedCMSMessage) {
				// Cached hashes are keyed by algorithm constant. An empty result counts as a cache
				// miss and falls through to hashing the content.
				if (FUseCachedDigests) {
					Hash = (FSubject as TElSignedCMSMessage).FContentHash.GetHash (SBConstants.__Global.GetAlgorithmByOID (FPKCS7Signer.DigestAlgorithm, false));
				} else {
					SBUtils.__Global.SetLength (ref Hash, 0);
				}
				if ((Hash == null ? 0 : ((System.Array) Hash).Length) == 0) {
					Hash = CalculateDigest ((FSubject as TElSignedCMSMessage).FContent);
					// A freshly computed non-empty hash is stored in the message's cache even when
					// UseCachedDigests is off, so a later signer that enables caching can reuse
					// it.
					if ((Hash == null ? 0 : ((System.Array) Hash).Length) > 0)
						(FSubject as TElSignedCMSMessage).FContentHash.SetHash (SBConstants.__Global.GetAlgorithmByOID (FPKCS7Signer.DigestAlgorithm, false), Hash);
				}
			}
			// Signed attributes are used when any exist or when SigningOptions bit 1 forces them;
			// otherwise the content hash itself is the value that gets signed.
			if ((FPKCS7Signer.AuthenticatedAttributes.Count > 0) || (1 & SigningOptions) == 1) {
				MessageDigestIndex = -1;
				int max_i = FPKCS7Signer.AuthenticatedAttributes.Count - 1;
				for (i = 0; i <= max_i; i++) {
					if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[i], SBConstants.__Global.SB_OID_MESSAGE_DIGEST)) {
						MessageDigestIndex = i;
						break;
					}
				}
				// When there is no message-digest attribute yet, an empty slot is appended at the
				// end to receive it.
				if (MessageDigestIndex == -1) {
					MessageDigestIndex = FPKCS7Signer.AuthenticatedAttributes.Count;
					FPKCS7Signer.AuthenticatedAttributes.Count = MessageDigestIndex + 1;
				}
				SigningCertIndex = -1;
				// With bit 64 set, the message digest must come before the signing-certificate
				// attribute. Example: for [content type, signing time, signing cert, hints] with
				// no digest, MessageDigestIndex is 4 and SigningCertIndex is 2. Entries 3 and 2
				// shift up to 4 and 3, and the digest lands at 2, giving [content type, signing
				// time, digest, signing cert, hints].
				if ((64 & SigningOptions) == 64) {
					int max_j = FPKCS7Signer.AuthenticatedAttributes.Count - 1;
					for (j = 0; j <= max_j; j++) {
						if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[j], SBConstants.__Global.SB_OID_SIGNING_CERTIFICATE)) {
							SigningCertIndex = j;
							break;
						}
					}
				}
				if (SigningCertIndex < 0) {
					FPKCS7Signer.AuthenticatedAttributes[MessageDigestIndex] = (byte[]) SBConstants.__Global.SB_OID_MESSAGE_DIGEST;
					FPKCS7Signer.AuthenticatedAttributes.get_Values(MessageDigestIndex).Clear();
					// WrapValue encodes the raw hash as an OCTET STRING; InternalValidate strips
					// it again with UnWrapValue before comparing.
					FPKCS7Signer.AuthenticatedAttributes.get_Values(MessageDigestIndex).Add(WrapValue(Hash));
				} else {
					for (i = MessageDigestIndex - 1; i >= SigningCertIndex; i--) {
						FPKCS7Signer.AuthenticatedAttributes[i + 1] = FPKCS7Signer.AuthenticatedAttributes[i];
						FPKCS7Signer.AuthenticatedAttributes.get_Values(i + 1).Clear();
						FPKCS7Signer.AuthenticatedAttributes.get_Values(i + 1).AddRange(FPKCS7Signer.AuthenticatedAttributes.get_Values(i));
					}
					FPKCS7Signer.AuthenticatedAttributes[SigningCertIndex] = (byte[]) SBConstants.__Global.SB_OID_MESSAGE_DIGEST;
					FPKCS7Signer.AuthenticatedAttributes.get_Values(SigningCertIndex).Clear();
					FPKCS7Signer.AuthenticatedAttributes.get_Values(SigningCertIndex).Add(WrapValue(Hash));
				}
				// The attribute list is re-encoded before AuthenticatedAttributesPlain is hashed,
				// so these two calls must stay in this order for the signature to cover the edited
				// attributes, including the new digest.
				FPKCS7Signer.RecalculateAuthenticatedAttributes();
				Hash = CalculateDigest(FPKCS7Signer.DigestAlgorithm, FPKCS7Signer.AuthenticatedAttributesPlain);
			}
			return Hash;
		}

		/// <summary>
		/// Computes the value to sign with CalculateSignatureHash, signs it with the certificate's
		/// key or the remote callback, records the algorithm and signature through Complete, and
		/// then writes the issuer and serial number. The hash step also changes the signed
		/// attributes, so it runs before everything else.
		/// </summary>
		protected internal void SignSubject(TElX509Certificate Cert)
		{
			byte[] Hash = null;
			byte[] Digest = null;
			int Result = 0;
			int RSAKeyFormat = 0;
			TElPublicKeyCrypto SignFunc = null;
			int KeyAlgorithm = 0, PKAlgorithm = 0;
			TElPublicKeyCryptoFactory Factory = null;
			int MessageDigestIndex = 0, SigningCertIndex = 0, OldCount = 0, i = 0, j = 0;
			bool UsingDefaultFormat = false;
			byte[] AttrVal = null;
			Hash = CalculateSignatureHash();
			Factory = new TElPublicKeyCryptoFactory(null);
			try {
				// 32767 is the "take from certificate" marker that the unsigned constructor sets.
				if (FPublicKeyAlgorithm == 32767)
					PKAlgorithm = Cert.PublicKeyAlgorithm; else
					PKAlgorithm = FPublicKeyAlgorithm;

				// For algorithm 29698 the key material is read as DSA key material. Its hash
				// algorithm must equal the signer's digest algorithm; otherwise signing is
				// refused.
				if ((SBConstants.__Global.NormalizeAlgorithmConstant(PKAlgorithm) == 29698) && (SBConstants.__Global.GetHashAlgorithmByOID(FPKCS7Signer.DigestAlgorithm) != (Cert.KeyMaterial as TElDSAKeyMaterial).HashAlgorithm))
					throw new EElCMSError("Invalid hash algorithm");
				SignFunc = Factory.CreateInstance(PKAlgorithm);
				if (SignFunc == null)
					throw new EElCMSError(String.Format("Unsupported algorithm: {0}", new object[] {SBStrUtils.__Global.IntToStr(PKAlgorithm)}));
				try {
					// UsingDefaultFormat is true only for RSA with UsePSS set; later it makes
					// Complete write the PSS OID and its parameters.
					UsingDefaultFormat = (SignFunc is TElRSAPublicKeyCrypto) && FUsePSS;
					SignFunc.KeyMaterial = Cert.KeyMaterial;
					// Hash is already a digest, so the crypto object is told that its input is a
					// hash of the signer's digest algorithm.
					SignFunc.InputIsHash = true;
					SignFunc.HashAlgorithm = SBConstants.__Global.GetAlgorithmByOID(FPKCS7Signer.DigestAlgorithm, false);
					if (UsingDefaultFormat) {
						(SignFunc as TElRSAPublicKeyCrypto).CryptoType = TSBRSAPublicKeyCryptoType.rsapktPSS;
						// A PSS-format RSA key supplies the salt size, mask generation and
						// trailer. Any other RSA key supplies only the salt size, and mask
						// generation 513 and trailer 1 are set here.
						if ((SignFunc.KeyMaterial is TElRSAKeyMaterial) && (SignFunc.KeyMaterial as TElRSAKeyMaterial).KeyFormat == TSBRSAKeyFormat.rsaPSS) {
							(SignFunc as TElRSAPublicKeyCrypto).SaltSize = (SignFunc.KeyMaterial as TElRSAKeyMaterial).SaltSize;
							(SignFunc as TElRSAPublicKeyCrypto).MGFAlgorithm = (SignFunc.KeyMaterial as TElRSAKeyMaterial).MGFAlgorithm;
							(SignFunc as TElRSAPublicKeyCrypto).TrailerField = (SignFunc.KeyMaterial as TElRSAKeyMaterial).TrailerField;
						}
						else
						{
							(SignFunc as TElRSAPublicKeyCrypto).SaltSize = (SignFunc.KeyMaterial as TElRSAKeyMaterial).SaltSize;
							(SignFunc as TElRSAPublicKeyCrypto).MGFAlgorithm = 513;
							(SignFunc as TElRSAPublicKeyCrypto).TrailerField = 1;
						}
					}
					// OnBeforeSign runs after the crypto object is configured, so a handler can
					// still change its settings before signing.
					if (FOnBeforeSign != null)
						FOnBeforeSign(this, SignFunc);
					Result = 0;
					// When FRemoteSignCallback is set it replaces local signing: the hash goes to
					// SignHashRemotely, and its result becomes the signature value.
					if (FRemoteSignCallback != null)
						Digest = SignHashRemotely(Hash);
					else {
						// This uses the same two-pass sizing as SaveToBuffer. The first
						// SignDetached reports the signature length in Result, the buffer is sized
						// to it, and the second call produces the signature.
						SignFunc.SignDetached(Hash, 0, (Hash == null ? 0 : ((System.Array) Hash).Length), ref Digest, 0, ref Result);
						SBUtils.__Global.SetLength(ref Digest, Result);
						SignFunc.SignDetached(Hash, 0, (Hash == null ? 0 : ((System.Array) Hash).Length), ref Digest, 0, ref Result);
						SBUtils.__Global.SetLength(ref Digest, Result);
					}
					// Complete must run before the crypto object is freed, because it reads the
					// RSA salt, mask and trailer settings from that object.
					Complete(SignFunc, UsingDefaultFormat, Digest);
				} finally {
					object __temp2 = SignFunc;
					SBUtils.__Global.FreeAndNil(ref __temp2);
					SignFunc = __temp2 as TElPublicKeyCrypto;
				}
				// The issuer fields are written after signing; the hashed data is only the content
				// or AuthenticatedAttributesPlain, so this order does not affect the signature.
				AdjustIssuerFields(Cert);
			} finally {
				object __temp3 = Factory;
				SBUtils.__Global.FreeAndNil(ref __temp3);
				Factory = __temp3 as TElPublicKeyCryptoFactory;
			}
		}

		/// <summary>
		/// Rebuilds the signed-attribute list from the typed fields in a fixed order. First come
		/// content type and signing time, whose order bit 64 swaps. Then come signing certificate,
		/// content hints, content identifier, content reference, signature policy, commitment type
		/// and signer location, and finally the custom signed attributes. The message digest is
		/// added later by CalculateSignatureHash.
		/// </summary>
		protected internal void AdjustAttributes()
		{
			int i = 0, j = 0, OldCount = 0;
			byte[] Value = null;
			// Starting from an empty list means that attributes from an earlier load are kept only
			// if they live in the typed fields or in FCustomSignedAttributes.
			FPKCS7Signer.AuthenticatedAttributes.Count = 0;
			if ((64 & SigningOptions) == 64)
				AddCT(ref Value, ref OldCount);
			if ((2 & SigningOptions) == 2) {
				// GeneralizedTime (tag 24) is written when bit 8 forces it or when the time falls
				// outside OADate [18264, 54789); inside that window UTCTime is used. A zero
				// signing time falls below the window and so is written as GeneralizedTime.
				if (((8 & SigningOptions) == 8) || (FSigningTime < DateTime.FromOADate(18264)) || (FSigningTime >= DateTime.FromOADate(54789)))
				{
					Value = SBASN1.__Global.WritePrimitive(24, SBUtils.__Global.BytesOfString(SBUtils.__Global.DateTimeToGeneralizedTime(FSigningTime)));
				}
				else
				{
					Value = SBASN1.__Global.WriteUTCTime(SBUtils.__Global.DateTimeToUTCTime(FSigningTime, false));
				}
				AddAttr((byte[]) SBConstants.__Global.SB_OID_SIGNING_TIME, Value, ref OldCount);
			}
			if ((64 & SigningOptions) != 64)
				AddCT(ref Value, ref OldCount);
			if (FSigningCertificate.Included) {
				Value = FSigningCertificate.GetValue();
				AddAttr((byte[]) SBConstants.__Global.SB_OID_SIGNING_CERTIFICATE, Value, ref OldCount);
			}
			if (FContentHints.Included) {
				Value = FContentHints.GetValue();
				AddAttr((byte[]) SBConstants.__Global.SB_OID_CONTENT_HINTS, Value, ref OldCount);
			}
			// An empty identifier produces no attribute. A non-empty one is wrapped as an OCTET
			// STRING, matching the tag 4 check on load.
			if ((FContentIdentifier == null ? 0 : ((System.Array) FContentIdentifier).Length) > 0)
				AddAttr((byte[]) SBConstants.__Global.SB_OID_CONTENT_IDENTIFIER, SBASN1.__Global.WriteOctetString(FContentIdentifier), ref OldCount);
			if (FContentReference.Included) {
				Value = FContentReference.GetValue();
				AddAttr((byte[]) SBConstants.__Global.SB_OID_CONTENT_REFERENCE, Value, ref OldCount);
			}
			if (FSignaturePolicy.Included) {
				Value = FSignaturePolicy.GetValue();
				AddAttr((byte[]) SBConstants.__Global.SB_OID_SIGNATURE_POLICY, Value, ref OldCount);
			}
			if (FCommitmentTypeIndication.Included) {
				// The commitment type indications are collected into a string list, so each
				// becomes a separate value of one attribute.
				TElStringList IndList = new TElStringList();
				try {
					FCommitmentTypeIndication.GetValues(IndList);
					AddAttr((byte[]) SBConstants.__Global.SB_OID_COMMITMENT_TYPE, IndList, ref OldCount);
				} finally {
					object __temp4 = IndList;
					SBUtils.__Global.FreeAndNil(ref __temp4);
					IndList = __temp4 as TElStringList;
				}
			}
			if (FSignerLocation.Included) {
				Value = FSignerLocation.GetValue();
				AddAttr((byte[]) SBConstants.__Global.SB_OID_SIGNER_LOCATION, Value, ref OldCount);
			}
			// The custom signed attributes are appended after the typed ones, with their OID and
			// every value copied.
			OldCount = FPKCS7Signer.AuthenticatedAttributes.Count;
			FPKCS7Signer.AuthenticatedAttributes.Count = OldCount + FCustomSignedAttributes.Count;
			int max_i = FCustomSignedAttributes.Count - 1;
			for (i = 0; i <= max_i; i++) {
				FPKCS7Signer.AuthenticatedAttributes[OldCount + i] = FCustomSignedAttributes[i];
				FPKCS7Signer.AuthenticatedAttributes.get_Values(OldCount + i).Clear();
				int max_j = FCustomSignedAttributes.get_Values(i).Count - 1;
				for (j = 0; j <= max_j; j++) {
					FPKCS7Signer.AuthenticatedAttributes.get_Values(OldCount + i).Add(FCustomSignedAttributes.get_Values(i)[j]);
				}
			}
			FPKCS7Signer.RecalculateAuthenticatedAttributes();
			OldCount = FPKCS7Signer.UnauthenticatedAttributes.Count;
		}

		/// <summary>
		/// Hashes a whole buffer with a single update and reports progress before and after. A
		/// handler that cancels at either point raises "Cancelled by user" through
		/// RaiseCancelledByUserException.
		/// </summary>
		protected internal byte[] CalculateDigest(byte[] AlgID, byte[] Data)
		{
			byte[] Result;
			if (!DoProgress ((int) (Data == null ? 0 : ((System.Array) Data).Length), 0))
				RaiseCancelledByUserException ();
			TElHashFunction h = new TElHashFunction(AlgID, (TElCustomCryptoProvider) null);
			try {
				h.Update(Data, 0, (Data == null ? 0 : ((System.Array) Data).Length));
				Result = h.Finish();
			} finally {
				object __temp5 = h;
				SBUtils.__Global.FreeAndNil(ref __temp5);
				h = __temp5 as TElHashFunction;
			}
			if (!DoProgress ((long) (Data == null ? 0 : ((System.Array) Data).Length), (int) (Data == null ? 0 : ((System.Array) Data).Length)))
				RaiseCancelledByUserException ();
			return Result;
		}

		/// <summary>
		/// Streams the content into the signer's digest algorithm in 64 KiB reads, reporting
		/// progress after each read.
		/// </summary>
		protected internal byte[] CalculateDigest(TElCMSContent Data)
		{
			byte[] Result = null;
			int RS = 0;
			long i = 0;
			byte FType = 0;
			Boolean FFirst;
			int FTL = 0;
			// Content flagged as already being a hash is returned as it is, with no hashing and no
			// progress events.
			if (Data.ContentIsHash)
				return Data.ReadAll();
			SBUtils.__Global.SetLength(ref Result, 65536);
			if (!DoProgress (Data.Size, 0))
				RaiseCancelledByUserException ();
			TElHashFunction h = new TElHashFunction(FPKCS7Signer.DigestAlgorithm, (TElCustomCryptoProvider) null);
			try {
				i = 0;
				FFirst = false;
				while (i < Data.Size) {
					RS = Data.Read(ref Result, 0, ((System.Array) Result).Length, i);
					// In Authenticode mode only the first chunk is trimmed, by skipping its ASN.1
					// tag and length bytes. Example: a chunk starting 30 82 01 00 has length byte
					// 0x82 = 130, which gives 2 length bytes and FTL = 4, so hashing starts at
					// offset 4. A short-form length byte of 128 or less gives FTL = 2, and more
					// than four length bytes leaves FTL at 0.
					if (FAuthenticodeMode && (!FFirst)) {
						FTL = 0;
						if (RS >= 2) {
							FType = Result[1];
							if (FType <= 128) {
								FTL = 2;
							} else {
								FType = (byte) ((int) FType - 128);
								if ((int) FType <= 4) {
									FTL = (int) FType + 2;
								}
							}
						}
						// If the first read is no longer than the header, none of its bytes are
						// hashed.
						if (FTL < RS) {
							h.Update(Result, FTL, RS - FTL);
						}
						FFirst = true;
					} else {
						h.Update(Result, 0, RS);
					}
					i += RS;
					if (!DoProgress (Data.Size, i))
						RaiseCancelledByUserException ();
					// A zero-length read before Size is reached would make the loop spin forever,
					// so it is treated as truncated content. The check comes after the progress
					// call.
					if (RS == 0)
						throw new EElCMSError("Unexpected end of data");
				}
				Result = h.Finish();
			} finally {
				object __temp6 = h;
				SBUtils.__Global.FreeAndNil(ref __temp6);
				h = __temp6 as TElHashFunction;
			}
			if (!DoProgress (Data.Size, Data.Size))
				RaiseCancelledByUserException ();
			return Result;
		}

		/// <summary>
		/// Feeds all of the content into a hash that the caller owns, without finishing it, so
		/// CalculateValidationTimestampImprint can add more data afterwards. Unlike
		/// CalculateDigest, it ignores ContentIsHash, AuthenticodeMode and progress.
		/// </summary>
		protected internal void AddToDigest(TElHashFunction HashFunc, TElCMSContent Data)
		{
			byte[] Buf = null;
			int RS = 0;
			long i = 0;
			SBUtils.__Global.SetLength(ref Buf, 65536);
			i = 0;
			while (i < Data.Size) {
				RS = Data.Read(ref Buf, 0, ((System.Array) Buf).Length, i);
				HashFunc.Update(Buf, 0, RS);
				i += RS;
				if (RS == 0)
					throw new EElCMSError("Unexpected end of data");
			}
		}

		/// <summary>
		/// Identifies the signer by the certificate's issuer name and serial number, copying each
		/// RDN value, OID, tag and group; Version 1 is set together with this issuer-and-serial
		/// form.
		/// </summary>
		protected internal void AdjustIssuerFields(TElX509Certificate Cert)
		{
			FPKCS7Signer.Version = 1;
			FPKCS7Signer.Issuer.SerialNumber = SBUtils.__Global.CloneBuffer(Cert.SerialNumber);
			FPKCS7Signer.Issuer.Issuer.Count = Cert.IssuerRDN.Count;
			int max_i = Cert.IssuerRDN.Count - 1;
			for (int i = 0; i <= max_i; i++) {
				FPKCS7Signer.Issuer.Issuer.set_Values(i, SBUtils.__Global.CloneBuffer(Cert.IssuerRDN.get_Values(i)));
				FPKCS7Signer.Issuer.Issuer.set_OIDs(i, SBUtils.__Global.CloneBuffer(Cert.IssuerRDN.get_OIDs(i)));
				FPKCS7Signer.Issuer.Issuer.set_Tags(i, Cert.IssuerRDN.get_Tags(i));
				FPKCS7Signer.Issuer.Issuer.set_Groups(i, Cert.IssuerRDN.get_Groups(i));
			}
		}

		/// <summary>
		/// Looks for the certificate matching this signer's identifier, moving up the FSubject
		/// chain. It searches each signature's CertificateValues plus the internal storage, each
		/// timestamp's Certificates, and finally the message's Certificates and CertStorage. If
		/// none matches, CertNeededHandler is asked with a lookup built from the same identifier.
		/// </summary>
		protected internal TElX509Certificate FindSigningCertificate(TSBCMSCertificateNeededEvent CertNeededHandler)
		{
			TElX509Certificate Result = null;
			Object tmp_subject = this;
			while (true) {
				if (tmp_subject is TElCMSSignature) {
					Result = FindCertInStorage((tmp_subject as TElCMSSignature).CertificateValues);
					if (Result != null)
						break;
					// FInternalCertStorage is a field of this object, so the same storage is
					// searched again at every signature level on the way up.
					if (FInternalCertStorage != null) {
						Result = FindCertInStorage(FInternalCertStorage);
						if (Result != null)
							break;
					}
					tmp_subject = (tmp_subject as TElCMSSignature).FSubject;
					continue;
				} else if (tmp_subject is TElCMSTimestamp) {
					Result = FindCertInStorage((tmp_subject as TElCMSTimestamp).Certificates);
					if (Result != null)
						break;
					tmp_subject = (tmp_subject as TElCMSTimestamp).FSubject;
					continue;
				} else if (tmp_subject is TElSignedCMSMessage) {
					Result = FindCertInStorage((tmp_subject as TElSignedCMSMessage).Certificates);
					if (Result == null)
						Result = FindCertInStorage((tmp_subject as TElSignedCMSMessage).CertStorage);
					// Reaching the message ends the walk whether or not a certificate was found; a
					// subject of any other type ends it too.
					break;
				} else
					break;
			}
			if ((Result == null) && (CertNeededHandler != null)) {
				TElCertificateLookup lookup = new TElCertificateLookup((Component) null);
				try {
					lookup.Options = 2;
					// Criteria 1025 goes with the issuer name and serial number set here, and 128
					// goes with the subject key identifier, just as in FindCertInStorage.
					if (FPKCS7Signer.Issuer.IssuerType == TII.itIssuerAndSerialNumber) {
						lookup.Criteria = 1025;
						lookup.IssuerRDN.Assign(FPKCS7Signer.Issuer.Issuer);
						lookup.SerialNumber = FPKCS7Signer.Issuer.SerialNumber;
					} else {
						lookup.Criteria = 128;
						lookup.SubjectKeyIdentifier = FPKCS7Signer.Issuer.SubjectKeyIdentifier;
					}
					CertNeededHandler(this, lookup, ref Result);
				} finally {
					Object __temp7 = lookup;
					SBUtils.__Global.FreeAndNil(ref __temp7);
					lookup = __temp7 as TElCertificateLookup;
				}
			}
			return Result;
		}

		/// <summary>
		/// Walks up through parent signatures to the message and returns its PKCS#7 signed data. It
		/// returns null when the message has no FMessage or when the chain reaches a timestamp or
		/// any other object.
		/// </summary>
		protected internal TElPKCS7SignedData GetSignedData()
		{
			TElPKCS7SignedData Result = null;
			Object tmp_subject = FSubject;
			while (true) {
				if (tmp_subject is TElCMSSignature) {
					tmp_subject = (tmp_subject as TElCMSSignature).FSubject;
					continue;
				} else if (tmp_subject is TElSignedCMSMessage) {
					if ((tmp_subject as TElSignedCMSMessage).FMessage != null)
						Result = (tmp_subject as TElSignedCMSMessage).FMessage.SignedData;
					break;
				} else
					break;
			}
			return Result;
		}

		/// <summary>
		/// Walks up through signatures and timestamps to the enclosing message. Any other subject,
		/// null included, raises "Unknown element in signature chain", so the method either returns
		/// a message or throws.
		/// </summary>
		protected internal TElSignedCMSMessage GetMessage()
		{
			TElSignedCMSMessage Result = null;
			Object tmp_subject = FSubject;
			while (true) {
				if (tmp_subject is TElCMSSignature) {
					tmp_subject = (tmp_subject as TElCMSSignature).FSubject;
					continue;
				} else if (tmp_subject is TElSignedCMSMessage) {
					Result = tmp_subject as TElSignedCMSMessage;
					break;
				} else if (tmp_subject is TElCMSTimestamp) {
					tmp_subject = (tmp_subject as TElCMSTimestamp).FSubject;
					continue;
				} else
					throw new EElCMSError("Unknown element in signature chain");
			}
			return Result;
		}

		/// <summary>
		/// Rewrites the unsigned attributes from the typed fields before encoding. Custom
		/// attributes come first, then one attribute per countersignature and per timestamp, then
		/// certificate references, certificate values, revocation references and revocation values,
		/// then one attribute per validation timestamp. Each item becomes a separate single-valued
		/// attribute; for example, two timestamps produce two timestamp-token attributes.
		/// </summary>
		protected internal void BeforeSave()
		{
			int i = 0, j = 0, Idx = 0;
			byte[] Value = null;
			// Setting Count to the custom count discards all previous unsigned attributes, so
			// anything that is not in a typed field or the custom list is lost on save.
			FPKCS7Signer.UnauthenticatedAttributes.Count = FCustomUnsignedAttributes.Count;
			int max_i = FCustomUnsignedAttributes.Count - 1;
			for (i = 0; i <= max_i; i++) {
				FPKCS7Signer.UnauthenticatedAttributes[i] = FCustomUnsignedAttributes[i];
				FPKCS7Signer.UnauthenticatedAttributes.get_Values(i).Clear();
				int max_j = FCustomUnsignedAttributes.get_Values(i).Count - 1;
				for (j = 0; j <= max_j; j++) {
					FPKCS7Signer.UnauthenticatedAttributes.get_Values(i).Add(FCustomUnsignedAttributes.get_Values(i)[j]);
				}
			}
			Idx = FPKCS7Signer.UnauthenticatedAttributes.Count;
			int max_i__ = CountersignatureCount - 1;
			for (i = 0; i <= max_i__; i++) {
				// Each countersignature runs its own BeforeSave first, so its nested unsigned
				// attributes are current before it is encoded.
				this[i].BeforeSave();
				Value = this[i].Save();
				FPKCS7Signer.UnauthenticatedAttributes.Count = Idx + 1;
				FPKCS7Signer.UnauthenticatedAttributes[Idx] = (byte[]) SBConstants.__Global.SB_OID_COUNTER_SIGNATURE;
				FPKCS7Signer.UnauthenticatedAttributes.get_Values(Idx).Add(Value);
				Idx++;
			}
			int max_i__v1 = TimestampCount - 1;
			for (i = 0; i <= max_i__v1; i++) {
				get_Timestamps(i).BeforeSave();
				Value = get_Timestamps(i).Save();
				FPKCS7Signer.UnauthenticatedAttributes.Count = Idx + 1;
				FPKCS7Signer.UnauthenticatedAttributes[Idx] = (byte[]) SBConstants.__Global.SB_OID_TIMESTAMP_TOKEN;
				FPKCS7Signer.UnauthenticatedAttributes.get_Values(Idx).Add(Value);
				Idx++;
			}
			// Reference and value attributes are written only when they are included and
			// non-empty; an included but empty reference list produces no attribute.
			if (FCertificateRefs.Included && (FCertificateRefs.CertIDCount > 0)) {
				Value = FCertificateRefs.GetValue();
				FPKCS7Signer.UnauthenticatedAttributes.Count = Idx + 1;
				FPKCS7Signer.UnauthenticatedAttributes[Idx] = (byte[]) SBConstants.__Global.SB_OID_CERTIFICATE_REFS;
				FPKCS7Signer.UnauthenticatedAttributes.get_Values(Idx).Add(Value);
				Idx++;
			}
			if (FCertificateValues.Count > 0) {
				Value = SaveCertValuesAttribute(FCertificateValues);
				FPKCS7Signer.UnauthenticatedAttributes.Count = Idx + 1;
				FPKCS7Signer.UnauthenticatedAttributes[Idx] = (byte[]) SBConstants.__Global.SB_OID_CERTIFICATE_VALUES;
				FPKCS7Signer.UnauthenticatedAttributes.get_Values(Idx).Add(Value);
				Idx++;
			}
			if (FRevocationRefs.Included && (FRevocationRefs.RefCount > 0)) {
				Value = FRevocationRefs.GetValue();
				FPKCS7Signer.UnauthenticatedAttributes.Count = Idx + 1;
				FPKCS7Signer.UnauthenticatedAttributes[Idx] = (byte[]) SBConstants.__Global.SB_OID_REVOCATION_REFS;
				FPKCS7Signer.UnauthenticatedAttributes.get_Values(Idx).Add(Value);
				Idx++;
			}
			if (FRevocationValues.Included && ((FRevocationValues.GetCRLCount() > 0) || (FRevocationValues.GetOCSPResponseCount() > 0) || ((FRevocationValues.FOtherRevType == null ? 0 : ((System.Array) FRevocationValues.FOtherRevType).Length) > 0))) {
				Value = FRevocationValues.GetValue();
				FPKCS7Signer.UnauthenticatedAttributes.Count = Idx + 1;
				FPKCS7Signer.UnauthenticatedAttributes[Idx] = (byte[]) SBConstants.__Global.SB_OID_REVOCATION_VALUES;
				FPKCS7Signer.UnauthenticatedAttributes.get_Values(Idx).Add(Value);
				Idx++;
			}
			int max_i__v2 = ValidationTimestampCount - 1;
			for (i = 0; i <= max_i__v2; i++) {
				get_ValidationTimestamps(i).BeforeSave();
				Value = get_ValidationTimestamps(i).Save();
				FPKCS7Signer.UnauthenticatedAttributes.Count = Idx + 1;
				// The OID is chosen from the timestamp's type, the reverse of the mapping in
				// AdjustSignerInfo.
				switch (get_ValidationTimestamps(i).TimestampType) {
					case TSBCMSTimestampType.cvtESC:
						FPKCS7Signer.UnauthenticatedAttributes[Idx] = (byte[]) SBConstants.__Global.SB_OID_ESCTIMESTAMP;
						break;
					case TSBCMSTimestampType.cvtCertsAndCRLs:
						FPKCS7Signer.UnauthenticatedAttributes[Idx] = (byte[]) SBConstants.__Global.SB_OID_CERTCRLTIMESTAMP;
						break;
					case TSBCMSTimestampType.cvtArchive:
						FPKCS7Signer.UnauthenticatedAttributes[Idx] = (byte[]) SBConstants.__Global.SB_OID_ARCHIVETIMESTAMP;
						break;
				}
				FPKCS7Signer.UnauthenticatedAttributes.get_Values(Idx).Add(Value);
				Idx++;
			}
		}

		/// <summary>
		/// Encodes the signer as a DER SignerInfo using the size-then-write SaveToBuffer pattern.
		/// BeforeSave must run first; otherwise the unsigned attributes are whatever FPKCS7Signer
		/// held before.
		/// </summary>
		protected internal byte[] Save()
		{
			byte[] RetVal = null;
			TElASN1ConstrainedTag sinfo = new TElASN1ConstrainedTag();
			try {
				SBPKCS7.__Global.SaveSignerInfo(sinfo, FPKCS7Signer);
				int Ldm = 0;
				sinfo.SaveToBuffer(ref RetVal, ref Ldm);
				SBUtils.__Global.SetLength(ref RetVal, Ldm);
				sinfo.SaveToBuffer(ref RetVal, ref Ldm);
				SBUtils.__Global.SetLength(ref RetVal, Ldm);
			} finally {
				object __temp8 = sinfo;
				SBUtils.__Global.FreeAndNil(ref __temp8);
				sinfo = __temp8 as TElASN1ConstrainedTag;
			}
			return RetVal;
		}

		/// <summary>
		/// Appends one certificate ID to the signing-certificate attribute. The ID holds the serial
		/// number, a hash of the full DER certificate using FingerprintAlgorithm, and the issuer as
		/// a directory name. The ID and attribute types follow the fingerprint algorithm.
		/// </summary>
		protected internal void AddSigningCertificateAttribute(TElX509Certificate Cert)
		{
			TElHashFunction h = null;
			int Size = 0;
			byte[] Buf1 = null, Buf2 = null;
			TElCMSSignerIdentifier CertID;
			// A new identifier is appended, so calling this again for another certificate adds a
			// second identifier; Sign clears the attribute before calling.
			int i = FSigningCertificate.AddCertID();
			FSigningCertificate.Included = true;
			CertID = FSigningCertificate[i];
			CertID.FSerialNumber = SBUtils.__Global.CloneBuffer(Cert.SerialNumber);
			CertID.FHash.HashAlgorithm = FFingerprintAlgorithm;
			if (FFingerprintAlgorithm == 28929)
				CertID.SignerIdentifierType = TSBCMSSignerIdentifierType.sitESSCertID; else
				CertID.SignerIdentifierType = TSBCMSSignerIdentifierType.sitOtherCertID;
			FSigningCertificate.SigningCertificateType = FFingerprintAlgorithm == 28929 ? TSBCMSSigningCertificateType.sctESSSigningCertificate : TSBCMSSigningCertificateType.sctOtherSigningCertificate;
			Size = 0;
			// The full DER certificate is hashed, not its public key, and Size carries the encoded
			// length into the hash update.
			Cert.SaveToBuffer(ref Buf1, ref Size);
			SBUtils.__Global.SetLength(ref Buf1, Size);
			Cert.SaveToBuffer(ref Buf1, ref Size);
			SBUtils.__Global.SetLength(ref Buf1, Size);
			h = new TElHashFunction(CertID.FHash.HashAlgorithm, (TElCustomCryptoProvider) null);
			try {
				h.Update(Buf1, 0, Size);
				Buf2 = h.Finish();
			} finally {
				object __temp9 = h;
				SBUtils.__Global.FreeAndNil(ref __temp9);
				h = __temp9 as TElHashFunction;
			}
			CertID.FHash.FHashValue = Buf2;
			// The new identifier's issuer list is assumed to be empty, so the general name just
			// added sits at index 0.
			CertID.FIssuer.Add();
			CertID.FIssuer[0].NameType = SBX509Ext.TSBGeneralName.gnDirectoryName;
			CertID.FIssuer[0].DirectoryName.Assign(Cert.IssuerRDN);
		}

		/// <summary>
		/// Builds a SEQUENCE (tag 48) from FCertificateValues in which each child is a
		/// certificate's DER written verbatim; WriteHeader false makes the child's Content the
		/// complete element. For example, two certificates give 30, a length, cert1, cert2.
		/// </summary>
		protected internal byte[] SaveCertValuesAttribute(TElMemoryCertStorage Storage)
		{
			byte[] CertValues = null, Buf = null;
			TElASN1ConstrainedTag tag = new TElASN1ConstrainedTag();
			TElASN1SimpleTag t;
			int j = 0, i = 0, Size = 0;
			try {
				tag.TagId = 48;
				int max_i = FCertificateValues.Count - 1;
				for (i = 0; i <= max_i; i++) {
					Size = 0;
					FCertificateValues[i].SaveToBuffer(ref Buf, ref Size);
					SBUtils.__Global.SetLength(ref Buf, Size);
					FCertificateValues[i].SaveToBuffer(ref Buf, ref Size);
					SBUtils.__Global.SetLength(ref Buf, Size);
					j = tag.AddField(false);
					t = tag.GetField(j) as TElASN1SimpleTag;
					t.WriteHeader = false;
					t.Content = Buf;
				}
				Size = 0;
				tag.SaveToBuffer(ref CertValues, ref Size);
				SBUtils.__Global.SetLength(ref CertValues, Size);
				tag.SaveToBuffer(ref CertValues, ref Size);
				SBUtils.__Global.SetLength(ref CertValues, Size);
			} finally {
				object __temp10 = tag;
				SBUtils.__Global.FreeAndNil(ref __temp10);
				tag = __temp10 as TElASN1ConstrainedTag;
			}
			return CertValues;
		}

		/// <summary>
		/// Returns false when the OnProgress handler sets its cancel flag, and true when no handler
		/// is attached. Callers turn false into RaiseCancelledByUserException.
		/// </summary>
		protected internal bool DoProgress(long Total, long Current)
		{
			bool Cacnel = false;
			if (FOnProgress != null)
				FOnProgress(this, Total, Current, ref Cacnel);
			return !Cacnel;
		}

		protected internal void RaiseCancelledByUserException()
		{
			throw new EElCMSError("Cancelled by user");
		}

		protected internal void RaiseInternalException()
		{
			throw new EElCMSError("Internal error");
		}

		/// <summary>
		/// Checks cryptographic validity only. It recomputes the subject digest, compares it with
		/// the message-digest attribute when signed attributes exist, finds the signing certificate
		/// and verifies the signature value. Chain, revocation and timestamp checks are left to the
		/// advanced overload.
		/// </summary>
		protected internal TSBCMSSignatureValidity InternalValidate(TSBCMSCertificateNeededEvent CertNeededHandler)
		{
			byte[] Hash = null, MessageDigest = null, Sig = null, Digest = null;
			TElPublicKeyCryptoFactory Factory = null;
			TElPublicKeyCrypto Crypto = null;
			TElX509Certificate Cert = null;
			int i = 0;
			TSBCMSSignatureValidity Result = TSBCMSSignatureValidity.csvGeneralFailure;
			// An unsigned signature reports csvGeneralFailure rather than csvInvalid.
			if (FState != TSBCMSSignatureState.cssSigned)
				return Result;
			// What gets hashed depends on the subject's type: a parent signature's signature
			// value, a timestamp's TSTInfo, or the message content, with optional caching as in
			// CalculateSignatureHash.
			if (FSubject is TElCMSSignature) {
				Hash = CalculateDigest(FPKCS7Signer.DigestAlgorithm, (FSubject as TElCMSSignature).FPKCS7Signer.EncryptedDigest);
			} else if (FSubject is TElCMSTimestamp) {
				Hash = CalculateDigest(FPKCS7Signer.DigestAlgorithm, (FSubject as TElCMSTimestamp).FTSTInfo);
			} else if (FSubject is TElSignedCMSMessage) {
				if (FUseCachedDigests) {
					Hash = (FSubject as TElSignedCMSMessage).FContentHash.GetHash(SBConstants.__Global.GetAlgorithmByOID(FPKCS7Signer.DigestAlgorithm, false));
				} else {
					SBUtils.__Global.SetLength(ref Hash, 0);
				}
				if ((Hash == null ? 0 : ((System.Array) Hash).Length) == 0) {
					Hash = CalculateDigest((FSubject as TElSignedCMSMessage).FContent);
					if ((Hash == null ? 0 : ((System.Array) Hash).Length) > 0)
						(FSubject as TElSignedCMSMessage).FContentHash.SetHash(SBConstants.__Global.GetAlgorithmByOID(FPKCS7Signer.DigestAlgorithm, false), Hash);
				}
			}
			if (FPKCS7Signer.AuthenticatedAttributes.Count > 0) {
				int max_i = FPKCS7Signer.AuthenticatedAttributes.Count - 1;
				for (i = 0; i <= max_i; i++) {
					if (SBUtils.__Global.CompareContent(FPKCS7Signer.AuthenticatedAttributes[i], SBConstants.__Global.SB_OID_MESSAGE_DIGEST)) {
						if (FPKCS7Signer.AuthenticatedAttributes.get_Values(i).Count > 0)
							MessageDigest = FPKCS7Signer.AuthenticatedAttributes.get_Values(i)[0] as byte[];
						else
							MessageDigest = SBUtils.__Global.EmptyBuffer;
						break;
					}
				}
				// The stored attribute value is an OCTET STRING, so UnWrapValue strips it before
				// the comparison. A mismatch returns csvInvalid at once, without looking up any
				// certificate.
				if(!SBUtils.__Global.CompareContent(UnWrapValue(MessageDigest), Hash))
				{
					Result = TSBCMSSignatureValidity.csvInvalid;
					return Result;
				}
				// With signed attributes present, the signature covers their encoding, so the hash
				// to verify is recomputed over AuthenticatedAttributesPlain.
				Hash = CalculateDigest(FPKCS7Signer.DigestAlgorithm, FPKCS7Signer.AuthenticatedAttributesPlain);
			} else
				MessageDigest = Hash;
			Cert = FindSigningCertificate(CertNeededHandler);
			if (Cert == null) {
				Result = TSBCMSSignatureValidity.csvSignerNotFound;
				return Result;
			}
			Factory = new TElPublicKeyCryptoFactory(null);
			try {
				// The crypto object is chosen from the signature algorithm OID rather than from
				// the certificate, so an unsupported OID throws instead of returning a validity
				// value.
				Crypto = Factory.CreateInstance(FPKCS7Signer.DigestEncryptionAlgorithm);
				if (Crypto == null)
					throw new EElCMSError(String.Format("Unsupported algorithm: {0}", new object[] {SBStrUtils.__Global.OIDToStr(FPKCS7Signer.DigestEncryptionAlgorithm)}));
				try {
					Crypto.KeyMaterial = Cert.KeyMaterial;
					Crypto.InputIsHash = true;
					Crypto.HashAlgorithm = SBConstants.__Global.GetAlgorithmByOID(FPKCS7Signer.DigestAlgorithm, false);
					// In Authenticode mode, RSA verification turns the algorithm prefix off for
					// countersignatures (subject is a signature) and on for everything else;
					// outside that mode the setting is left as created.
					if (Crypto is TElRSAPublicKeyCrypto && AuthenticodeMode)
						(Crypto as TElRSAPublicKeyCrypto).UseAlgorithmPrefix = !(FSubject is TElCMSSignature);
					if (FOnBeforeVerify != null)
						FOnBeforeVerify(this, Crypto);
					Sig = FPKCS7Signer.EncryptedDigest;
					// Each of the four verification outcomes maps to one validity value; any other
					// value leaves Result at csvGeneralFailure.
					switch ((int) (Crypto.VerifyDetached(Hash, 0, (Hash == null ? 0 : ((System.Array) Hash).Length), Sig, 0, (Sig == null ? 0 : ((System.Array) Sig).Length))))
					{
						case (int) SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess:
							Result = TSBCMSSignatureValidity.csvValid;
							break;
						case (int) SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrInvalidSignature:
							Result = TSBCMSSignatureValidity.csvInvalid;
							break;
						case (int) SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrKeyNotFound:
							Result = TSBCMSSignatureValidity.csvSignerNotFound;
							break;
						case (int)SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrFailure:
							Result = TSBCMSSignatureValidity.csvGeneralFailure;
							break;
					}
				} finally {
					object __temp11 = Crypto;
					SBUtils.__Global.FreeAndNil(ref __temp11);
					Crypto = __temp11 as TElPublicKeyCrypto;
				}
			} finally {
				object __temp12 = Factory;
				SBUtils.__Global.FreeAndNil(ref __temp12);
				Factory = __temp12 as TElPublicKeyCryptoFactory;
			}
			return Result;
		}

		/// <summary>
		/// Runs the basic check and then the optional checks chosen by Options. Bit 4 compares the
		/// signing time with the certificate period, bit 2 walks the chain through
		/// GetCMSSignerValidity, bit 16 requires at least one timestamp, and bit 1 recurses into
		/// countersignatures, timestamps and validation timestamps. Most later steps record a
		/// failure only while Result is still casvValid.
		/// </summary>
		protected internal TSBCMSAdvancedSignatureValidity InternalValidate(TElMemoryCertStorage AvailCerts, TElMemoryCertStorage TrustedCerts, TSBCMSCertificateNeededEvent CertNeededHandler, TSBCMSCertificateTrustedEvent CertTrustHandler, TSBCMSCRLNeededEvent CRLNeededHandler, TSBCMSOCSPResponseNeededEvent OCSPResponseNeededHandler, TSBCMSItemValidatedEvent ItemValidatedHandler, short Options)
		{
			TSBCMSAdvancedSignatureValidity Result = TSBCMSAdvancedSignatureValidity.casvValid;
			// The caller's storages temporarily replace the internal ones, so
			// FindSigningCertificate and the chain walk use them; the finally block restores the
			// previous ones, even on exceptions.
			TElMemoryCertStorage OldClientStorage = FInternalCertStorage;
			TElMemoryCertStorage OldClientTrustedStorage = FInternalTrustedCertStorage;
			FInternalCertStorage = AvailCerts;
			FInternalTrustedCertStorage = TrustedCerts;
			try {
				switch (InternalValidate(CertNeededHandler)) {
					case TSBCMSSignatureValidity.csvValid:
						FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvValid;
						break;
					case TSBCMSSignatureValidity.csvInvalid:
						FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvSignatureCorrupted;
						break;
					case TSBCMSSignatureValidity.csvSignerNotFound:
						FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvSignerNotFound;
						break;
					case TSBCMSSignatureValidity.csvGeneralFailure:
						FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvFailure;
						break;
				}
				if (FLastValidationResult != TSBCMSAdvancedSignatureValidity.casvValid)
					Result = FLastValidationResult;
				// The signer certificate is looked up again, this time only in
				// FInternalCertStorage and without a handler. If it is absent there, the result
				// becomes casvSignerNotFound, even when the basic check found the certificate
				// through a handler.
				TElCertificateLookup cn = new TElCertificateLookup((Component) null);
				int i = 0;
				int j = 0;
				TElX509Certificate CmsChainEndCert = null;
				try {
					cn.Options = 2;
					if (FPKCS7Signer.Issuer.IssuerType == TII.itIssuerAndSerialNumber) {
						cn.Criteria = 1025;
						cn.IssuerRDN.Assign(FPKCS7Signer.Issuer.Issuer);
						cn.SerialNumber = FPKCS7Signer.Issuer.SerialNumber;
					} else {
						cn.Criteria = 128;
						cn.SubjectKeyIdentifier = FPKCS7Signer.Issuer.SubjectKeyIdentifier;
					}
					i = FInternalCertStorage.FindFirst(cn);
				} finally {
					object __temp13 = cn;
					SBUtils.__Global.FreeAndNil(ref __temp13);
					cn = __temp13 as TElCertificateLookup;
				}
				if (i >= 0) {
					CmsChainEndCert = FInternalCertStorage[i];
					// A zero signing time skips this check. Otherwise, with bit 4 set, the signing
					// time must lie within the certificate's ValidFrom to ValidTo range, both ends
					// inclusive.
					if ((SigningTime.ToOADate() != 0) && (4 & Options) == 4 && (Result == TSBCMSAdvancedSignatureValidity.casvValid)) {
						if (!((SigningTime >= CmsChainEndCert.ValidFrom) && (SigningTime <= CmsChainEndCert.ValidTo))) {
							FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvCertificateExpired;
							Result = FLastValidationResult;
						}
					}
					if (((2 & Options) == 2) && (Result == TSBCMSAdvancedSignatureValidity.casvValid)) {
						// The chain walk starts at the signer certificate with CmsSignatureChain
						// true. Inside GetCMSSignerValidity, the -1 index and the zero time are
						// replaced by index 0 and the earliest known time.
						FLastValidationResult = GetCMSSignerValidity(CmsChainEndCert, true, -1, DateTime.FromOADate(0), Options, CmsChainEndCert, CertTrustHandler, CertNeededHandler, CRLNeededHandler, OCSPResponseNeededHandler, ItemValidatedHandler);
						Result = FLastValidationResult;
					}
				} else {
					FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvSignerNotFound;
					Result = FLastValidationResult;
				}
				// Bit 16 requires a signature timestamp, and this check overwrites any earlier
				// result.
				if (((16 & Options) == 16) && (TimestampCount == 0)) {
					FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvTimestampInfoNotFound;
					Result = FLastValidationResult;
				}
				// Nested items are validated even after a failure, so their handlers still fire.
				// Only the first failure changes Result: casvBadCountersignature for
				// countersignatures, and casvBadTimestamp for timestamps or the signatures inside
				// them.
				if ((1 & Options) == 1) {
					int max_i = CountersignatureCount - 1;
					for (i = 0; i <= max_i; i++) {
						TSBCMSAdvancedSignatureValidity TestResult = this[i].InternalValidate(AvailCerts, TrustedCerts, CertNeededHandler, CertTrustHandler, CRLNeededHandler, OCSPResponseNeededHandler, ItemValidatedHandler, Options);
						if ((Result == TSBCMSAdvancedSignatureValidity.casvValid) && (TestResult != TSBCMSAdvancedSignatureValidity.casvValid)) {
							FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvBadCountersignature;
							Result = FLastValidationResult;
						}
					}
					int max_i__ = TimestampCount - 1;
					for (i = 0; i <= max_i__; i++) {
						bool TestSigResult = get_Timestamps(i).Validate();
						// The item-validated handler can overwrite the timestamp's own outcome
						// through the ref flag.
						CallItemValidatedHandler(TSBCMSItemType.citTimestamp, get_Timestamps(i), ref TestSigResult, ItemValidatedHandler);
						if ((Result == TSBCMSAdvancedSignatureValidity.casvValid) && (!TestSigResult)) {
							FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvBadTimestamp;
							Result = FLastValidationResult;
						}
						int max_j = get_Timestamps(i).SignatureCount - 1;
						for (j = 0; j <= max_j; j++) {
							TSBCMSAdvancedSignatureValidity TestResult = get_Timestamps(i)[j].InternalValidate(AvailCerts, TrustedCerts, CertNeededHandler, CertTrustHandler, CRLNeededHandler, OCSPResponseNeededHandler, ItemValidatedHandler, Options);
							if ((Result == TSBCMSAdvancedSignatureValidity.casvValid) && (TestResult != TSBCMSAdvancedSignatureValidity.casvValid)) {
								FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvBadTimestamp;
								Result = FLastValidationResult;
							}
						}
					}
					int max_i___ = ValidationTimestampCount - 1;
					for (i = 0; i <= max_i___; i++) {
						bool TestSigResult = get_ValidationTimestamps(i).Validate();
						CallItemValidatedHandler(TSBCMSItemType.citTimestamp, get_ValidationTimestamps(i), ref TestSigResult, ItemValidatedHandler);
						if ((Result == TSBCMSAdvancedSignatureValidity.casvValid) && (!TestSigResult)) {
							FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvBadTimestamp;
							Result = FLastValidationResult;
						}
						int max_j = get_ValidationTimestamps(i).SignatureCount - 1;
						for (j = 0; j <= max_j; j++) {
							TSBCMSAdvancedSignatureValidity TestResult = get_ValidationTimestamps(i)[j].InternalValidate(AvailCerts, TrustedCerts, CertNeededHandler, CertTrustHandler, CRLNeededHandler, OCSPResponseNeededHandler, ItemValidatedHandler, Options);
							if ((Result == TSBCMSAdvancedSignatureValidity.casvValid) && (TestResult != TSBCMSAdvancedSignatureValidity.casvValid)) {
								FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvBadTimestamp;
								Result = FLastValidationResult;
							}
						}
					}
				}
			} finally {
				FInternalCertStorage = OldClientStorage;
				FInternalTrustedCertStorage = OldClientTrustedStorage;
			}
			return Result;
		}

		/// <summary>
		/// The delegate handed to nested validations. It looks in the shared internal storage
		/// first, then asks OnCertificateNeeded, and caches any certificate supplied so that later
		/// lookups find it without the event.
		/// </summary>
		protected internal void HandleChildrenCertificateNeeded(object Sender, TElCertificateLookup Lookup, ref TElX509Certificate Cert)
		{
			Cert = null;
			int i = FInternalCertStorage.FindFirst(Lookup);
			if (i >= 0)
				Cert = FInternalCertStorage[i];
			if (Cert == null) {
				if (FOnCertificateNeeded != null)
					FOnCertificateNeeded(this, Lookup, ref Cert);
				if ((Cert != null) && (FInternalCertStorage != null) && (FInternalCertStorage.IndexOf(Cert) < 0))
					FInternalCertStorage.Add(Cert, true);
			}
		}

		/// <summary>
		/// Asks OnIsCertificateTrusted and records a trusted certificate in the trusted storage,
		/// where GetCMSSignerValidity later finds it without calling the event. Trusted arrives by
		/// ref, so a true value from the caller stays true when no handler is set.
		/// </summary>
		protected internal void HandleChildrenIsCertificateTrusted(object Sender, TElX509Certificate Cert, ref bool Trusted)
		{
			if (FOnIsCertificateTrusted != null)
				FOnIsCertificateTrusted(this, Cert, ref Trusted);
			if (Trusted && (FInternalTrustedCertStorage.IndexOf(Cert) < 0))
				FInternalTrustedCertStorage.Add(Cert, true);
		}

		/// <summary>
		/// Forwards CRL, OCSP and item-validated requests from nested objects to this object's own
		/// events, with this object as the sender.
		/// </summary>
		protected internal void HandleChildrenCRLNeeded(object Sender, TElCMSCRLValidatedID ID, TElX509Certificate Cert, ref TElCertificateRevocationList Crl)
		{
			if (FOnCRLNeeded != null)
				FOnCRLNeeded(this, ID, Cert, ref Crl);
		}

		protected internal void HandleChildrenOCSPResponseNeeded(object Sender, TElCMSOCSPResponsesID ID, TElX509Certificate Cert, ref TElOCSPResponse Ocsp)
		{
			if (FOnOCSPResponseNeeded != null)
				FOnOCSPResponseNeeded(this, ID, Cert, ref Ocsp);
		}

		protected internal void HandleChildrenItemValidated(object Sender, TSBCMSItemType ItemType, object Item, ref bool Valid)
		{
			if (FOnItemValidated != null)
				FOnItemValidated(this, ItemType, Item, ref Valid);
		}

		/// <summary>
		/// Hashes the data a validation timestamp covers, in a fixed order that signing and
		/// verification must share. ESC covers the signature value, each timestamp, and the
		/// certificate and revocation references. Certs-and-CRLs covers the two references only.
		/// Archive covers content, signed attributes, signature value, timestamps, references,
		/// values, then ESC, certs-and-CRLs and earlier archive validation timestamps. Other types
		/// hash nothing.
		/// </summary>
		protected internal byte[] CalculateValidationTimestampImprint(TSBCMSTimestampType TimestampType, int HashAlgorithm, int Index)
		{
			int i = 0, j = 0, k = 0, n = 0;
			byte[] Buf = null;
			TElHashFunction h = new TElHashFunction(HashAlgorithm, (TElCustomCryptoProvider) null);
			try {
				if (TimestampType == TSBCMSTimestampType.cvtESC) {
					Buf = FPKCS7Signer.EncryptedDigest;
					h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
					i = TimestampCount - 1;
					for (j = 0; j <= i; j++) {
						Buf = get_Timestamps(j).Save();
						h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
					}
					Buf = CertificateRefs.GetValue();
					h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
					Buf = RevocationRefs.GetValue();
					h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
				} else if (TimestampType == TSBCMSTimestampType.cvtCertsAndCRLs) {
					Buf = CertificateRefs.GetValue();
					h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
					Buf = RevocationRefs.GetValue();
					h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
				} else if (TimestampType == TSBCMSTimestampType.cvtArchive) {
					// The walk passes only through parent signatures; reaching a timestamp or any
					// other object yields null and the "No signed data found" error.
					Object o = FSubject;
					while (true) {
						if (o is TElSignedCMSMessage) {
							break;
						}
						if (o is TElCMSSignature)
							o = (o as TElCMSSignature).FSubject;
						else
							o = null;
						if (o == null) {
							break;
						}
					}
					if (o == null)
						throw new EElCMSError("No signed data found");
					AddToDigest(h, (o as TElSignedCMSMessage).FContent);
					Buf = FPKCS7Signer.AuthenticatedAttributesPlain;
					h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
					Buf = FPKCS7Signer.EncryptedDigest;
					h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
					i = TimestampCount - 1;
					for (j = 0; j <= i; j++) {
						Buf = get_Timestamps(j).Save();
						h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
					}
					Buf = CertificateRefs.GetValue();
					h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
					Buf = RevocationRefs.GetValue();
					h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
					Buf = SaveCertValuesAttribute(CertificateValues);
					h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
					Buf = RevocationValues.GetValue();
					h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
					k = ValidationTimestampCount - 1;
					for (j = 0; j <= k; j++) {
						if (get_ValidationTimestamps(j).TimestampType == TSBCMSTimestampType.cvtESC) {
							Buf = get_ValidationTimestamps(j).Save();
							h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
						}
					}
					n = ValidationTimestampCount - 1;
					for (j = 0; j <= n; j++) {
						if (get_ValidationTimestamps(j).TimestampType == TSBCMSTimestampType.cvtCertsAndCRLs) {
							Buf = get_ValidationTimestamps(j).Save();
							h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
						}
					}
					// With Index k, only archive timestamps before position k are hashed, and -1
					// includes all of them. Example: with types [ESC, Archive, Archive] and Index
					// 2, entry 0 is hashed in the ESC pass and entry 1 here, stopping at j = 2.
					// The two earlier passes ignore Index.
					int max_j = ValidationTimestampCount - 1;
					for (j = 0; j <= max_j; j++) {
						if (Index != -1) {
							if (j >= Index)
								break;
						}
						if (get_ValidationTimestamps(j).TimestampType == TSBCMSTimestampType.cvtArchive) {
							Buf = get_ValidationTimestamps(j).Save();
							h.Update(Buf, 0, (Buf == null ? 0 : ((System.Array) Buf).Length));
						}
					}
				}
				return h.Finish();
			} finally {
				object __temp15 = h;
				SBUtils.__Global.FreeAndNil(ref __temp15);
				h = __temp15 as TElHashFunction;
			}
		}

		/// <summary>
		/// Frees the owned parts: the signer only when FDestroyPKCS7Signer is set, each typed
		/// attribute object, and the three lists after clearing them. The internal storages are
		/// borrowed and left alone. base.Dispose runs in the finally block even if freeing throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed) {
				try {
					if (Disposing) {
						Object Tmp;
						if (FDestroyPKCS7Signer) {
							Tmp = FPKCS7Signer; SBUtils.__Global.FreeAndNil(ref Tmp); FPKCS7Signer = Tmp as TElPKCS7Signer;
						}
						Tmp = FSignaturePolicy; SBUtils.__Global.FreeAndNil(ref Tmp); FSignaturePolicy = Tmp as TElCMSSignaturePolicy;
						Tmp = FSigningCertificate; SBUtils.__Global.FreeAndNil(ref Tmp); FSigningCertificate = Tmp as TElCMSSigningCertificate;
						Tmp = FCustomSignedAttributes; SBUtils.__Global.FreeAndNil(ref Tmp); FCustomSignedAttributes = Tmp as TElPKCS7Attributes;
						Tmp = FCustomUnsignedAttributes; SBUtils.__Global.FreeAndNil(ref Tmp); FCustomUnsignedAttributes = Tmp as TElPKCS7Attributes;
						Tmp = FContentHints; SBUtils.__Global.FreeAndNil(ref Tmp); FContentHints = Tmp as TElCMSContentHints;
						Tmp = FContentReference; SBUtils.__Global.FreeAndNil(ref Tmp); FContentReference = Tmp as TElCMSContentReference;
						Tmp = FCommitmentTypeIndication; SBUtils.__Global.FreeAndNil(ref Tmp); FCommitmentTypeIndication = Tmp as TElCMSCommitmentTypeIndication;
						Tmp = FSignerLocation; SBUtils.__Global.FreeAndNil(ref Tmp); FSignerLocation = Tmp as TElCMSSignerLocation;
						Tmp = FCertificateRefs; SBUtils.__Global.FreeAndNil(ref Tmp); FCertificateRefs = Tmp as TElCMSCertificateRefs;
						Tmp = FCertificateValues; SBUtils.__Global.FreeAndNil(ref Tmp); FCertificateValues = Tmp as TElMemoryCertStorage;
						Tmp = FRevocationRefs; SBUtils.__Global.FreeAndNil(ref Tmp); FRevocationRefs = Tmp as TElCMSRevocationRefs;
						Tmp = FRevocationValues; SBUtils.__Global.FreeAndNil(ref Tmp); FRevocationValues = Tmp as TElCMSRevocationValues;
						ClearTimestamps();
						ClearValidationTimestamps();
						ClearCountersignatures();
						Tmp = FTimestamps; SBUtils.__Global.FreeAndNil(ref Tmp); FTimestamps = Tmp as ArrayList;
						Tmp = FCountersignatures; SBUtils.__Global.FreeAndNil(ref Tmp); FCountersignatures = Tmp as ArrayList;
						Tmp = FValidationTimestamps; SBUtils.__Global.FreeAndNil(ref Tmp); FValidationTimestamps = Tmp as ArrayList;
					}
				} finally {
					base.Dispose(Disposing);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElCMSSignature GetCountersignature(int Index)
		{
			// An index out of range throws from ArrayList, and an element of another type reads
			// back as null through as.
			return FCountersignatures[Index] as TElCMSSignature;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElCMSTimestamp GetTimestamp(int Index)
		{
			return FTimestamps[Index] as TElCMSTimestamp;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElCMSTimestamp GetValidationTimestamp(int Index)
		{
			return FValidationTimestamps[Index] as TElCMSTimestamp;
		}

		/// <summary>
		/// Creates an unsigned signer over Subject with the SHA-1 digest OID, default options 55,
		/// and the public key algorithm left for the certificate to decide (32767).
		/// AdjustSignerInfo then only resets fields, because the new signer has no attributes.
		/// </summary>
		public TElCMSSignature(object Subject)
		{
			FPKCS7Signer = new TElPKCS7Signer();
			FPKCS7Signer.DigestAlgorithm = (byte[]) SBConstants.__Global.SB_OID_SHA1;
			FSubject = Subject;
			FDestroyPKCS7Signer = true;
			FState = TSBCMSSignatureState.cssUnsigned;
			FPublicKeyAlgorithm = 32767;
			FSigningTime = DateTime.FromOADate(0);
			FContentType = SBUtils.__Global.EmptyBuffer;
			FSignaturePolicy = new TElCMSSignaturePolicy();
			FSigningCertificate = new TElCMSSigningCertificate();
			FContentHints = new TElCMSContentHints();
			FContentIdentifier = SBUtils.__Global.EmptyBuffer;
			FContentReference = new TElCMSContentReference();
			FCommitmentTypeIndication = new TElCMSCommitmentTypeIndication();
			FSignerLocation = new TElCMSSignerLocation();
			FCertificateRefs = new TElCMSCertificateRefs();
			FCertificateValues = new TElMemoryCertStorage((Component) null);
			FRevocationRefs = new TElCMSRevocationRefs();
			FCountersignatures = new ArrayList();
			FTimestamps = new ArrayList();
			FValidationTimestamps = new ArrayList();
			FCustomSignedAttributes = new TElPKCS7Attributes();
			FCustomUnsignedAttributes = new TElPKCS7Attributes();
			FRevocationValues = new TElCMSRevocationValues();
			FUsePSS = false;
			FUseCachedDigests = false;
			FFingerprintAlgorithm = 28929;
			FInternalCertStorage = null;
			FInternalTrustedCertStorage = null;
			FMessageDigest = SBUtils.__Global.EmptyBuffer;
			FAuthenticodeMode = false;
			FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvUnknown;
			FSigningOptions = 55;
			AdjustSignerInfo();
		}

		/// <summary>
		/// Wraps an existing parsed signer. A new signer is filled through Assign, so this object
		/// owns FPKCS7Signer rather than the one passed in; the state is signed, and the public key
		/// algorithm comes from the signature algorithm OID.
		/// </summary>
		public TElCMSSignature(object Subject, TElPKCS7Signer PKCS7Signer)
		{
			FPKCS7Signer = new TElPKCS7Signer();
			FPKCS7Signer.Assign(PKCS7Signer);
			FSubject = Subject;
			FDestroyPKCS7Signer = true;
			FState = TSBCMSSignatureState.cssSigned;
			FPublicKeyAlgorithm = 32767;
			FSigningTime = DateTime.FromOADate(0);
			FContentType = SBUtils.__Global.EmptyBuffer;
			FSignaturePolicy = new TElCMSSignaturePolicy();
			FSigningCertificate = new TElCMSSigningCertificate();
			FContentHints = new TElCMSContentHints();
			FContentIdentifier = SBUtils.__Global.EmptyBuffer;
			FContentReference = new TElCMSContentReference();
			FCommitmentTypeIndication = new TElCMSCommitmentTypeIndication();
			FSignerLocation = new TElCMSSignerLocation();
			FCertificateRefs = new TElCMSCertificateRefs();
			FCertificateValues = new TElMemoryCertStorage((Component) null);
			FRevocationRefs = new TElCMSRevocationRefs();
			FCountersignatures = new ArrayList();
			FTimestamps = new ArrayList();
			FValidationTimestamps = new ArrayList();
			FCustomSignedAttributes = new TElPKCS7Attributes();
			FCustomUnsignedAttributes = new TElPKCS7Attributes();
			FRevocationValues = new TElCMSRevocationValues();
			FMessageDigest = SBUtils.__Global.EmptyBuffer;
			FUsePSS = false;
			FUseCachedDigests = false;
			FAuthenticodeMode = false;
			FFingerprintAlgorithm = 28929;
			FInternalCertStorage = null;
			FInternalTrustedCertStorage = null;
			FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvUnknown;
			FSigningOptions = 55;
			FPublicKeyAlgorithm = SBConstants.__Global.GetPKAlgorithmByOID(FPKCS7Signer.DigestEncryptionAlgorithm);
			AdjustSignerInfo();
		}

		/// <summary>
		/// Decodes a DER SignerInfo, as found in countersignature attributes. The buffer must hold
		/// exactly one top-level SEQUENCE (tag 48), and ProcessSignerInfo must return 0. Otherwise
		/// the partly built signer is freed and "Invalid countersignature" is thrown.
		/// </summary>
		public TElCMSSignature(object Subject, byte[] Data)
		{
			FSigningTime = DateTime.FromOADate(0);
			FContentType = SBUtils.__Global.EmptyBuffer;
			FSignaturePolicy = new TElCMSSignaturePolicy();
			FSigningCertificate = new TElCMSSigningCertificate();
			FContentHints = new TElCMSContentHints();
			FContentIdentifier = SBUtils.__Global.EmptyBuffer;
			FContentReference = new TElCMSContentReference();
			FCommitmentTypeIndication = new TElCMSCommitmentTypeIndication();
			FSignerLocation = new TElCMSSignerLocation();
			FCertificateRefs = new TElCMSCertificateRefs();
			FCertificateValues = new TElMemoryCertStorage((Component) null);
			FRevocationRefs = new TElCMSRevocationRefs();
			FCountersignatures = new ArrayList();
			FTimestamps = new ArrayList();
			FValidationTimestamps = new ArrayList();
			FCustomSignedAttributes = new TElPKCS7Attributes();
			FCustomUnsignedAttributes = new TElPKCS7Attributes();
			FRevocationValues = new TElCMSRevocationValues();
			FMessageDigest = SBUtils.__Global.EmptyBuffer;
			FUsePSS = false;
			FUseCachedDigests = false;
			FAuthenticodeMode = false;
			FPKCS7Signer = null;
			FInternalCertStorage = null;
			FInternalTrustedCertStorage = null;
			FFingerprintAlgorithm = 28929;
			FLastValidationResult = TSBCMSAdvancedSignatureValidity.casvUnknown;
			FSigningOptions = 55;
			TElASN1ConstrainedTag t = new TElASN1ConstrainedTag();
			bool caught = false;
			try {
				if (t.LoadFromBuffer(Data)) {
					if ((t.Count == 1) && (t.GetField(0).CheckType(48, true))) {
						FPKCS7Signer = new TElPKCS7Signer();
						if (SBPKCS7.__Global.ProcessSignerInfo(t.GetField(0), FPKCS7Signer) == 0)
							caught = true;
					}
				}
			} finally {
				object __temp16 = t;
				SBUtils.__Global.FreeAndNil(ref __temp16);
				t = __temp16 as TElASN1ConstrainedTag;
			}
			if (!caught) {
				object __temp17 = FPKCS7Signer;
				SBUtils.__Global.FreeAndNil(ref __temp17);
				FPKCS7Signer = __temp17 as TElPKCS7Signer;
				throw new EElCMSError("Invalid countersignature");
			}
			FDestroyPKCS7Signer = true;
			FState = TSBCMSSignatureState.cssSigned;
			FSubject = Subject;
			FPublicKeyAlgorithm = SBConstants.__Global.GetPKAlgorithmByOID(FPKCS7Signer.DigestEncryptionAlgorithm);
			AdjustSignerInfo();
		}

		/// <summary>
		/// Adds an empty, unsigned countersignature whose subject is this signature. Sign refuses
		/// to sign it until this signature is itself signed.
		/// </summary>
		public int AddCountersignature()
		{
			TElCMSSignature ms = new TElCMSSignature(this);
			return FCountersignatures.Add(ms);
		}

		public int AddCountersignature(byte[] Signature)
		{
			TElCMSSignature ms = new TElCMSSignature(this, Signature);
			return FCountersignatures.Add(ms);
		}

		public int AddTimestamp(TElCustomTSPClient TSPClient)
		{
			return AddTimestamp(TSPClient, false);
		}

		/// <summary>AddTimestamp for a caller past its own licence check: the token loads with the checked Load.</summary>
		internal int AddTimestampChecked(TElCustomTSPClient TSPClient)
		{
			return AddTimestamp(TSPClient, true);
		}

		/// <summary>
		/// Obtains a signature timestamp. The imprint is this signer's signature value hashed with
		/// the TSP client's algorithm, the client is asked for a token, and a non-empty response
		/// becomes a TElCMSTimestamp. Returns the new index, or -1 when the response is empty; a
		/// non-zero status throws.
		/// </summary>
		int AddTimestamp(TElCustomTSPClient TSPClient, bool Checked)
		{
			byte[] Imprint = null, Response = null;
			TElCMSTimestamp ts = null;
			int Idx = -1;
			int Status = 0, FailureInfo = 0;
			if (State != TSBCMSSignatureState.cssSigned)
				throw new EElCMSError("No signed data found");
			TElHashFunction h = new TElHashFunction(TSPClient.HashAlgorithm, (TElCustomCryptoProvider) null);
			try {
				Imprint = FPKCS7Signer.EncryptedDigest;
				h.Update(Imprint, 0, (Imprint == null ? 0 : ((System.Array) Imprint).Length));
				Imprint = h.Finish();
			} finally {
				object __temp18 = h;
				SBUtils.__Global.FreeAndNil(ref __temp18);
				h = __temp18 as TElHashFunction;
			}
			Status = TSPClient.Timestamp(Imprint, out Status, out FailureInfo, out Response);
			if (Status != 0)
				throw new EElCMSError(String.Format("Failed to timestamp signature (error {0})", new object[] {Status}));
			if ((Response == null ? 0 : ((System.Array) Response).Length) > 0) {
				// The checked path loads the token with LoadChecked and stores CloneBuffer of the
				// response in FCMS.
				if (Checked) {
					ts = new TElCMSTimestamp(this);
					ts.LoadChecked(Response);
					ts.FCMS = SBUtils.__Global.CloneBuffer(Response);
				} else
					ts = new TElCMSTimestamp(this, Response);
				Idx = FTimestamps.Add(ts);
			}
			return Idx;
		}

		public int AddTimestamp(byte[] Timestamp)
		{
			TElCMSTimestamp ts = new TElCMSTimestamp(this, Timestamp);
			return FTimestamps.Add(ts);
		}

		/// <summary>
		/// Timestamps validation data of the given type. The imprint comes from
		/// CalculateValidationTimestampImprint with Index -1, so an archive timestamp covers every
		/// existing archive timestamp. cvtGeneric is rejected, since the imprint calculation hashes
		/// nothing for it.
		/// </summary>
		public int AddValidationTimestamp(TElCustomTSPClient TSPClient, TSBCMSTimestampType TimestampType)
		{
			byte[] Imprint = null, Response = null;
			int Status = 0, FailureInfo = 0, Idx = -1;
			TElCMSTimestamp ts = null;
			if (State != TSBCMSSignatureState.cssSigned)
				throw new EElCMSError("No signed data found");
			if (TimestampType == TSBCMSTimestampType.cvtGeneric)
				throw new EElCMSError("Invalid timestamp type");
			Imprint = CalculateValidationTimestampImprint(TimestampType, TSPClient.HashAlgorithm, -1);
			Status = TSPClient.Timestamp(Imprint, out Status, out FailureInfo, out Response);
			if (Status != 0)
				throw new EElCMSError(String.Format("Failed to timestamp signature (error {0})", new object[] {Status}));
			if ((Response == null ? 0 : ((System.Array) Response).Length) > 0) {
				ts = new TElCMSTimestamp(this, Response);
				ts.FTimestampType = TimestampType;
				Idx = FValidationTimestamps.Add(ts);
			}
			return Idx;
		}

		/// <summary>
		/// Builds certificate and revocation references, and optionally values, from a supplied
		/// chain, CRLs and OCSP responses. The walk starts at the certificate whose subject is the
		/// signer's issuer name and follows issuers up to a self-signed root. Revocation reference
		/// 0 covers the signer's own certificate and reference i+1 covers chain certificate i,
		/// matching GetCMSSignerValidity, which advances its index once per chain step.
		/// </summary>
		public void AddCompleteValidationData(TElMemoryCertStorage Chain, TElMemoryCRLStorage CRLs, ArrayList OCSPResponses, bool ReferencesOnly = true)
		{
			TElX509Certificate CheckedCert = null, IssuerCert = null;
			ArrayList CRLList = null;
			ArrayList OCSPList = null;
			ArrayList List = null;
			int i = 0, j = 0, n = 0, IssuerIdx = 0;
			TElCertificateLookup cn = null;
			int idx = 0;
			// Any existing revocation references and values are cleared and marked as not included
			// before they are rebuilt.
			FRevocationRefs.Clear();
			FRevocationValues.Clear();
			FRevocationRefs.Included = false;
			FRevocationValues.Included = false;
			ArrayList CertList = new ArrayList();
			ArrayList CRLLists = new ArrayList();
			ArrayList OCSPLists = new ArrayList();
			try {
				cn = new TElCertificateLookup((Component) null);
				try {
					cn.Options = 2;
					cn.SubjectRDN.Assign(Signer.Issuer);
					cn.Criteria = 2;
					idx = Chain.FindFirst(cn);
				} finally {
					object __temp19 = cn;
					SBUtils.__Global.FreeAndNil(ref __temp19);
					cn = __temp19 as TElCertificateLookup;
				}
				// Chain must contain the signer's issuer; without it the walk has no starting
				// point.
				if (idx < 0)
					throw new EElCMSError("Certificate chain is not complete");
				List = new ArrayList();
				n = CRLs.Count - 1;
				for (j = 0; j <= n; j++) {
					if (SBMessages.__Global.CompareRDN(CRLs[j].Issuer, Signer.Issuer))
						List.Add(CRLs[j]);
				}
				CRLLists.Add(List);
				List = new ArrayList();
				int max_j = OCSPResponses.Count - 1;
				for (j = 0; j <= max_j; j++) {
					i = (OCSPResponses[j] as TElOCSPResponse).FindResponse(Signer, Chain[idx]);
					if (i >= 0)
						List.Add(OCSPResponses[j]);
				}
				OCSPLists.Add(List);
				ArrayList tempArrayList = new ArrayList();
				try {
					// The loop adds one certificate per step and stops at a self-signed one.
					// Revisiting a certificate throws "Bad certificate chain", and a missing
					// issuer before the root is reached throws "Certificate chain is not
					// complete".
					while (true) {
						if (idx < 0)
							throw new EElCMSError("Certificate chain is not complete");
						if (tempArrayList.IndexOf(Chain[idx]) >= 0)
							throw new EElCMSError("Bad certificate chain");
						CertList.Add(Chain[idx]);
						tempArrayList.Add(Chain[idx]);
						List = new ArrayList();
						int max_j__ = CRLs.Count - 1;
						for (j = 0; j <= max_j__; j++) {
							// CRLs are matched by issuer name only. OCSP responses are matched by
							// FindResponse against the certificate and its issuer, with a null
							// issuer when the issuer is not in Chain.
							if (SBMessages.__Global.CompareRDN(CRLs[j].Issuer, Chain[idx].IssuerRDN))
								List.Add(CRLs[j]);
						}
						CRLLists.Add(List);
						IssuerIdx = Chain.GetIssuerCertificate(Chain[idx]);
						if (IssuerIdx >= 0)
							IssuerCert = Chain[IssuerIdx]; else
							IssuerCert = null;
						List = new ArrayList();
						int max_j___ = OCSPResponses.Count - 1;
						for (j = 0; j <= max_j___; j++) {
							i = (OCSPResponses[j] as TElOCSPResponse).FindResponse(Chain[idx], IssuerCert);
							if (i >= 0)
								List.Add(OCSPResponses[j]);
						}
						OCSPLists.Add(List);
						if (Chain[idx].SelfSigned)
							break;
						idx = IssuerIdx;
					}
				} finally {
					object __temp20 = tempArrayList;
					SBUtils.__Global.FreeAndNil(ref __temp20);
					tempArrayList = __temp20 as ArrayList;
				}
				// Example: a signer issued by a CA, which is issued by a self-signed Root, gives
				// CertList [CA, Root], certificate references for CA and Root, and revocation
				// references [signer's, CA's, Root's].
				FCertificateRefs.Included = true;
				FRevocationRefs.Included = true;
				idx = FRevocationRefs.Add();
				FRevocationRefs[idx].Import(CRLLists[0] as ArrayList, OCSPLists[0] as ArrayList);
				int max_i = CertList.Count - 1;
				for (i = 0; i <= max_i; i++) {
					idx = FCertificateRefs.Add();
					// Each certificate reference is imported with hash algorithm 28929, the same
					// value as the FingerprintAlgorithm default.
					FCertificateRefs[idx].Import(CertList[i] as TElX509Certificate, 28929);
					idx = FRevocationRefs.Add();
					FRevocationRefs[idx].Import(CRLLists[i + 1] as ArrayList, OCSPLists[i + 1] as ArrayList);
				}
				// With ReferencesOnly false, values are added as well: each chain certificate plus
				// the CRLs and OCSP responses from lists 0 to CertList.Count - 1.
				if (!ReferencesOnly) {
					FRevocationValues.Included = true;
					int max_i__ = CertList.Count - 1;
					for (i = 0; i <= max_i__; i++) {
						FCertificateValues.Add(CertList[i] as TElX509Certificate, true);
						List = CRLLists[i] as ArrayList;
						int max_m = List.Count - 1;
						for (j = 0; j <= max_m; j++) {
							idx = FRevocationValues.AddCRL();
							FRevocationValues[idx].Assign(List[j] as TElCertificateRevocationList);
						}
						List = OCSPLists[i] as ArrayList;
						int max_m__ = List.Count - 1;
						for (j = 0; j <= max_m__; j++) {
							idx = FRevocationValues.AddOCSPResponse();
							FRevocationValues.get_OCSPResponses(idx).Assign(List[j] as TElOCSPResponse);
						}
					}
				}
			} finally {
				object __temp21 = CertList;
				SBUtils.__Global.FreeAndNil(ref __temp21);
				CertList = __temp21 as ArrayList;
				object __temp22 = CRLLists;
				SBUtils.__Global.FreeAndNil(ref __temp22);
				CRLLists = __temp22 as ArrayList;
				object __temp23 = OCSPLists;
				SBUtils.__Global.FreeAndNil(ref __temp23);
				OCSPLists = __temp23 as ArrayList;
			}
		}

		/// <summary>
		/// Removing only detaches the object from its list; it is not freed here, and nothing is
		/// re-encoded until BeforeSave runs.
		/// </summary>
		public void RemoveCountersignature(int Index)
		{
			FCountersignatures.RemoveAt(Index);
		}

		public void RemoveTimestamp(int Index)
		{
			FTimestamps.RemoveAt(Index);
		}

		public void RemoveValidationTimestamp(int Index)
		{
			FValidationTimestamps.RemoveAt(Index);
		}

		public void ClearCountersignatures()
		{
			FCountersignatures.Clear();
		}

		public void ClearTimestamps()
		{
			FTimestamps.Clear();
		}

		public void ClearValidationTimestamps()
		{
			FValidationTimestamps.Clear();
		}

		/// <summary>
		/// Signs the subject with Cert. It first checks that a private key or remote callback
		/// exists and that a parent signature is already signed. It then adds the certificate (bit
		/// 16) and Chain to the message's certificates, rebuilds the signing-certificate attribute
		/// (bit 32) and the other signed attributes, and signs. The state becomes cssSigned only if
		/// SignSubject returns without throwing.
		/// </summary>
		public void Sign(TElX509Certificate Cert, TElCustomCertStorage Chain = null)
		{
			TElPKCS7SignedData sd = null;
			int i = 0;
			if (!Cert.PrivateKeyExists && (FRemoteSignCallback == null))
				throw new EElCMSError("Private key not found");
			if ((FSubject is TElCMSSignature) && !((FSubject as TElCMSSignature).FState == TSBCMSSignatureState.cssSigned))
				throw new EElCMSError("No signed data found");
			sd = GetSignedData();
			// No signed data is found for a timestamp subject or for a message without FMessage,
			// and in that case no certificates are added.
			if (sd != null) {
				if ((16 & SigningOptions) == 16) {
					if (sd.Certificates.IndexOf(Cert) < 0)
						sd.Certificates.Add(Cert, true);
				}
				if (Chain != null) {
					int max_i = Chain.Count - 1;
					for (i = 0; i <= max_i; i++) {
						if (sd.Certificates.IndexOf(Chain[i]) < 0)
							sd.Certificates.Add(Chain[i], true);
					}
				}
			}
			// The signing-certificate attribute is always reset, so when bit 32 is clear any
			// identifier from an earlier load is left out of the new signature.
			FSigningCertificate.Clear();
			if ((32 & SigningOptions) == 32) {
				FSigningCertificate.Clear();
				AddSigningCertificateAttribute(Cert);
			}
			AdjustAttributes();
			SignSubject(Cert);
			FState = TSBCMSSignatureState.cssSigned;
		}

		/// <summary>
		/// Performs the basic check only, with OnCertificateNeeded as the fallback for locating the
		/// signing certificate.
		/// </summary>
		public TSBCMSSignatureValidity Validate()
		{
			return InternalValidate(FOnCertificateNeeded);
		}

		/// <summary>
		/// Runs full validation with two fresh temporary storages. One holds every certificate
		/// gathered from the enclosing message, and the other collects trusted certificates found
		/// during the run. Nested items reach this object's events through the HandleChildren
		/// delegates. Both storages are freed, and the internal fields reset to null, when the call
		/// ends.
		/// </summary>
		public TSBCMSAdvancedSignatureValidity Validate(short Options)
		{
			TElSignedCMSMessage Msg = GetMessage();
			if (Msg == null)
				throw new EElCMSError("No signed message found");
			TElMemoryCertStorage CertStorage = new TElMemoryCertStorage((Component) null);
			try {
				TElMemoryCertStorage CertTrustedStorage = new TElMemoryCertStorage((Component) null);
				try {
					FInternalCertStorage = CertStorage;
					FInternalTrustedCertStorage = CertTrustedStorage;
					Msg.ExtractAllCertificates(CertStorage);
					return InternalValidate(CertStorage, CertTrustedStorage, new TSBCMSCertificateNeededEvent(HandleChildrenCertificateNeeded),
						new TSBCMSCertificateTrustedEvent(HandleChildrenIsCertificateTrusted), new TSBCMSCRLNeededEvent(HandleChildrenCRLNeeded),
						new TSBCMSOCSPResponseNeededEvent(HandleChildrenOCSPResponseNeeded), new TSBCMSItemValidatedEvent(HandleChildrenItemValidated), Options
					);
				} finally {
					Object __temp24 = CertTrustedStorage;
					SBUtils.__Global.FreeAndNil(ref __temp24);
					CertTrustedStorage = __temp24 as TElMemoryCertStorage;
					FInternalTrustedCertStorage = null;
				}
			} finally {
				Object __temp25 = CertStorage;
				SBUtils.__Global.FreeAndNil(ref __temp25);
				CertStorage = __temp25 as TElMemoryCertStorage;
				FInternalCertStorage = null;
			}
		}

		public byte[] Content
		{
			get
			{
				return GetContent();
			}
		}

		public TElPKCS7Issuer Signer
		{
			get
			{
				return GetSigner();
			}
		}

		public int DigestAlgorithm
		{
			get
			{
				return GetDigestAlgorithm();
			}

			set
			{
				SetDigestAlgorithm(value);
			}
		}

		public byte[] EncryptedDigest
		{
			get
			{
				return GetEncryptedDigest();
			}
		}

		public int PublicKeyAlgorithm
		{
			get
			{
				return FPublicKeyAlgorithm;
			}

			set
			{
				FPublicKeyAlgorithm = value;
			}
		}

		public int FingerprintAlgorithm
		{
			get
			{
				return FFingerprintAlgorithm;
			}

			set
			{
				FFingerprintAlgorithm = value;
			}
		}

		public TElPKCS7Attributes CustomSignedAttributes
		{
			get
			{
				return FCustomSignedAttributes;
			}
		}

		public TElPKCS7Attributes CustomUnsignedAttributes
		{
			get
			{
				return FCustomUnsignedAttributes;
			}
		}

		public int SignatureAlgorithm
		{
			get
			{
				return GetSignatureAlgorithm();
			}
		}

		/// <summary>
		/// Indexer over the countersignatures, exposed under the name Countersignatures to other
		/// .NET languages.
		/// </summary>
		[IndexerName("Countersignatures")]
		public TElCMSSignature this[int Index]
		{
			get
			{
				return GetCountersignature(Index);
			}
		}

		public int CountersignatureCount
		{
			get
			{
				return GetCountersignatureCount();
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElCMSTimestamp get_Timestamps(int Index)
		{
			return GetTimestamp(Index);
		}

		public int TimestampCount
		{
			get
			{
				return GetTimestampCount();
			}
		}

		public TSBCMSAdvancedSignatureValidity LastValidationResult
		{
			get
			{
				return FLastValidationResult;
			}
		}

		public byte[] ContentType
		{
			get
			{
				return FContentType;
			}

			set
			{
				FContentType = value;
			}
		}

		/// <summary>
		/// FromOADate(0) means there is no signing time. With bit 2 set, AdjustAttributes still
		/// writes an attribute even for that zero value.
		/// </summary>
		public DateTime SigningTime
		{
			get
			{
				return FSigningTime;
			}

			set
			{
				FSigningTime = value;
			}
		}

		public TElCMSSignaturePolicy SignaturePolicy
		{
			get
			{
				return FSignaturePolicy;
			}
		}

		public TElCMSContentHints ContentHints
		{
			get
			{
				return FContentHints;
			}
		}

		public byte[] ContentIdentifier
		{
			get
			{
				return FContentIdentifier;
			}

			set
			{
				FContentIdentifier = value;
			}
		}

		public TElCMSContentReference ContentReference
		{
			get
			{
				return FContentReference;
			}
		}

		/// <summary>
		/// Setting this replaces the object held in the field, and Dispose frees whichever object
		/// is held at that time.
		/// </summary>
		public TElCMSCommitmentTypeIndication CommitmentTypeIndication
		{
			get
			{
				return FCommitmentTypeIndication;
			}

			set
			{
				FCommitmentTypeIndication = value;
			}
		}

		public TElCMSSignerLocation SignerLocation
		{
			get
			{
				return FSignerLocation;
			}
		}

		public TElCMSSigningCertificate SigningCertificate
		{
			get
			{
				return FSigningCertificate;
			}
		}

		/// <summary>
		/// The digest parsed from the loaded signed attributes; signing does not update it.
		/// </summary>
		public byte[] MessageDigest
		{
			get
			{
				return FMessageDigest;
			}
		}

		public TElCMSCertificateRefs CertificateRefs
		{
			get
			{
				return FCertificateRefs;
			}
		}

		public TElMemoryCertStorage CertificateValues
		{
			get
			{
				return FCertificateValues;
			}
		}

		public TElCMSRevocationRefs RevocationRefs
		{
			get
			{
				return FRevocationRefs;
			}
		}

		public TElCMSRevocationValues RevocationValues
		{
			get
			{
				return FRevocationValues;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElCMSTimestamp get_ValidationTimestamps(int Index)
		{
			return GetValidationTimestamp(Index);
		}

		public int ValidationTimestampCount
		{
			get
			{
				return GetValidationTimestampCount();
			}
		}

		public TSBCMSSignatureState State
		{
			get
			{
				return FState;
			}
		}

		/// <summary>
		/// Bit flags read by Sign, AdjustAttributes, AddCT and CalculateSignatureHash; the field
		/// comment breaks down the default value.
		/// </summary>
		public int SigningOptions
		{
			get
			{
				return FSigningOptions;
			}

			set
			{
				FSigningOptions = value;
			}
		}

		public bool UsePSS
		{
			get
			{
				return FUsePSS;
			}

			set
			{
				FUsePSS = value;
			}
		}

		/// <summary>
		/// Turns on reuse of the message's cached content hash during signing and basic validation.
		/// </summary>
		public bool UseCachedDigests
		{
			get
			{
				return FUseCachedDigests;
			}

			set
			{
				FUseCachedDigests = value;
			}
		}

		/// <summary>
		/// Controls the first-header skip during content hashing and the RSA prefix choice during
		/// verification.
		/// </summary>
		public bool AuthenticodeMode
		{
			get
			{
				return FAuthenticodeMode;
			}

			set
			{
				FAuthenticodeMode = value;
			}
		}

		/// <summary>
		/// Each event keeps a multicast delegate that is combined on add and reduced on remove;
		/// every place that invokes one checks for null first.
		/// </summary>
		public event TSBCMSBeforeSignEvent OnBeforeSign
		{
			add
			{
				FOnBeforeSign = (TSBCMSBeforeSignEvent) Delegate.Combine(FOnBeforeSign, value);
			}

			remove
			{
				FOnBeforeSign = (TSBCMSBeforeSignEvent) Delegate.Remove(FOnBeforeSign, value);
			}
		}

		public event TSBCMSBeforeVerifyEvent OnBeforeVerify
		{
			add
			{
				FOnBeforeVerify = (TSBCMSBeforeVerifyEvent) Delegate.Combine(FOnBeforeVerify, value);
			}

			remove
			{
				FOnBeforeVerify = (TSBCMSBeforeVerifyEvent) Delegate.Remove(FOnBeforeVerify, value);
			}
		}

		public event TSBCMSCertificateNeededEvent OnCertificateNeeded
		{
			add
			{
				FOnCertificateNeeded = (TSBCMSCertificateNeededEvent) Delegate.Combine(FOnCertificateNeeded, value);
			}

			remove
			{
				FOnCertificateNeeded = (TSBCMSCertificateNeededEvent) Delegate.Remove(FOnCertificateNeeded, value);
			}
		}

		public event TSBCMSCertificateTrustedEvent OnIsCertificateTrusted
		{
			add
			{
				FOnIsCertificateTrusted = (TSBCMSCertificateTrustedEvent) Delegate.Combine(FOnIsCertificateTrusted, value);
			}

			remove
			{
				FOnIsCertificateTrusted = (TSBCMSCertificateTrustedEvent) Delegate.Remove(FOnIsCertificateTrusted, value);
			}
		}

		public event TSBCMSCRLNeededEvent OnCRLNeeded
		{
			add
			{
				FOnCRLNeeded = (TSBCMSCRLNeededEvent) Delegate.Combine(FOnCRLNeeded, value);
			}

			remove
			{
				FOnCRLNeeded = (TSBCMSCRLNeededEvent) Delegate.Remove(FOnCRLNeeded, value);
			}
		}

		public event TSBCMSOCSPResponseNeededEvent OnOCSPResponseNeeded
		{
			add
			{
				FOnOCSPResponseNeeded = (TSBCMSOCSPResponseNeededEvent) Delegate.Combine(FOnOCSPResponseNeeded, value);
			}

			remove
			{
				FOnOCSPResponseNeeded = (TSBCMSOCSPResponseNeededEvent) Delegate.Remove(FOnOCSPResponseNeeded, value);
			}
		}

		public event TSBCMSItemValidatedEvent OnItemValidated
		{
			add
			{
				FOnItemValidated = (TSBCMSItemValidatedEvent) Delegate.Combine(FOnItemValidated, value);
			}

			remove
			{
				FOnItemValidated = (TSBCMSItemValidatedEvent) Delegate.Remove(FOnItemValidated, value);
			}
		}

		public event TSBProgressEvent OnProgress
		{
			add
			{
				FOnProgress = (TSBProgressEvent) Delegate.Combine(FOnProgress, value);
			}

			remove
			{
				FOnProgress = (TSBProgressEvent) Delegate.Remove(FOnProgress, value);
			}
		}

		/// <summary>
		/// Strips a short-form OCTET STRING header (04 followed by one length byte) when the length
		/// byte equals the remaining size. Anything else, including null or longer length forms, is
		/// returned unchanged. Example: 04 14 followed by 20 bytes returns those 20 bytes.
		/// </summary>
		private byte[] UnWrapValue(byte[] Value)
		{
			if ((((Value == null ? 0 : ((System.Array) Value).Length)) >= 2) && (Value[0] == 4)) {
				int L = Value[1];
				if (L == ((Value == null ? 0 : ((System.Array) Value).Length) - 2)) {
					return SBUtils.__Global.CloneBuffer(Value, 2, ((Value == null ? 0 : ((System.Array) Value).Length)) - 2);
				}
				else
				{
					return Value;
				}
			}
			else
			{
				return Value;
			}
		}

		/// <summary>
		/// Calls the handler with this signature as the sender; Valid is passed by ref so the
		/// handler can override the result just computed.
		/// </summary>
		private void CallItemValidatedHandler(TSBCMSItemType ItemType, Object Item, ref bool Valid, TSBCMSItemValidatedEvent ItemValidatedHandler)
		{
			if (ItemValidatedHandler != null)
				ItemValidatedHandler(this, ItemType, Item, ref Valid);
		}

		/// <summary>
		/// Resolves a CRL reference, first from a matching CRL in RevocationValues and otherwise
		/// from the handler. A handler result that does not match the ID is discarded, so a wrong
		/// CRL counts as not found.
		/// </summary>
		private TElCertificateRevocationList CallCRLNeededHandler(TElCMSCRLValidatedID ID, TElX509Certificate CheckedCert, TSBCMSCRLNeededEvent CRLNeededHandler)
		{
			int i = 0;
			TElCertificateRevocationList Result = null;
			int max_i = RevocationValues.CRLCount - 1;
			for (i = 0; i <= max_i; i++) {
				if (ID.CRLMatches(RevocationValues[i]))
				{
					Result = RevocationValues[i];
					break;
				}
			}
			if ((Result == null) && (CRLNeededHandler != null)) {
				CRLNeededHandler(this, ID, CheckedCert, ref Result);
				if ((Result != null) && !ID.CRLMatches(Result))
					Result = null;
			}
			return Result;
		}

		/// <summary>
		/// Resolves an OCSP reference the same way CallCRLNeededHandler resolves CRLs: stored
		/// values first, then the handler, whose non-matching answers are discarded.
		/// </summary>
		private TElOCSPResponse CallOCSPResponseNeededHandler(TElCMSOCSPResponsesID ID, TElX509Certificate CheckedCert, TSBCMSOCSPResponseNeededEvent OCSPResponseNeededHandler)
		{
			int i = 0;
			TElOCSPResponse Result = null;
			int max_i = RevocationValues.OCSPResponseCount - 1;
			for (i = 0; i <= max_i; i++) {
				if (ID.OCSPResponseMatches(RevocationValues.get_OCSPResponses(i)))
				{
					Result = RevocationValues.get_OCSPResponses(i);
					break;
				}
			}
			if ((Result == null) && (OCSPResponseNeededHandler != null)) {
				OCSPResponseNeededHandler(this, ID, CheckedCert, ref Result);
				if ((Result != null) && !ID.OCSPResponseMatches(Result))
					Result = null;
			}
			return Result;
		}

		/// <summary>
		/// Walks from EndEntityCert up to a self-signed or trusted certificate. At each step it
		/// checks, as Options selects, the validity period, trust, issuer signature and revocation.
		/// For the signer's own chain the check time starts at the earliest timestamp or signing
		/// time and the reference index at 0; for an OCSP responder chain both come from the
		/// caller. Returns casvValid or the first failure.
		/// </summary>
		private TSBCMSAdvancedSignatureValidity GetCMSSignerValidity(TElX509Certificate EndEntityCert, bool CmsSignatureChain, int RevRefIndex, DateTime TimeToCheck, short Options, TElX509Certificate Cert, TSBCMSCertificateTrustedEvent CertTrustHandler, TSBCMSCertificateNeededEvent CertNeededHandler, TSBCMSCRLNeededEvent CRLNeededHandler, TSBCMSOCSPResponseNeededEvent OCSPResponseNeededHandler, TSBCMSItemValidatedEvent ItemValidatedHandler)
		{
			TElX509Certificate CurCert = null, IssuerCert = null;
			int Idx = 0, i = 0;
			TElCertificateLookup cn = null;
			bool Terminate = false, Trusted = false;
			bool EC = false, EClean = false;
			TElCertificateRevocationList Crl = null;
			TElOCSPResponse Resp = null;
			bool CRLDone = false;
			bool ClockSkew = false;
			bool ClockCaught = false;
			DateTime TimeTillCheck = DateTime.FromOADate(0), CaughtTime = DateTime.FromOADate(0);
			bool TestResult = false;
			bool CheckResult = false;
			ArrayList ChainCerts = null;
			TSBCMSAdvancedSignatureValidity Result = TSBCMSAdvancedSignatureValidity.casvValid;
			Terminate = false;
			CurCert = EndEntityCert;
			if (CmsSignatureChain) {
				// OADate 182623 is the starting upper bound. Any earlier timestamp time replaces
				// it, as does an earlier signing time unless bit 32 is set. With no timestamps and
				// bit 32 set, the bound itself is used.
				TimeTillCheck = DateTime.FromOADate(182623);
				int max_i = TimestampCount - 1;
				for (i = 0; i <= max_i; i++) {
					if (get_Timestamps(i).FInfo.Time < TimeTillCheck)
						TimeTillCheck = get_Timestamps(i).FInfo.Time;
				}
				if (((32 & Options) == 0) && (SigningTime < TimeTillCheck))
					TimeTillCheck = SigningTime;
				TimeToCheck = TimeTillCheck;
				RevRefIndex = 0;
			} else
				TimeTillCheck = TimeToCheck;
			ChainCerts = new ArrayList();
			try {
				while (true) {
					// A self-signed certificate ends the walk before its own period, trust and
					// revocation checks; it is judged after the loop.
					if (CurCert.SelfSigned)
						break;
					// Meeting the same certificate twice means the chain loops, and this fails as
					// casvFailure.
					if (ChainCerts.IndexOf(CurCert) >= 0)
					{
						Result = TSBCMSAdvancedSignatureValidity.casvFailure;
						Terminate = true;
						break;
					}
					ChainCerts.Add(CurCert);
					// TimeTillCheck can move forward during the walk because CRL checks set it to
					// a CRL's ThisUpdate, so higher certificates are checked at that later time.
					if (((4 & Options) == 4) && ((TimeTillCheck < CurCert.ValidFrom) || (TimeTillCheck > CurCert.ValidTo)))
					{
						Result = TSBCMSAdvancedSignatureValidity.casvCertificateExpired;
						Terminate = true;
						break;
					}
					// A trusted certificate, even the end-entity one, ends the walk as casvValid
					// and skips the rest of the chain.
					if ((64 & Options) == 64) {
						Trusted = false;
						if ((FInternalTrustedCertStorage != null) && (FInternalTrustedCertStorage.IndexOf(CurCert) >= 0))
							Trusted = true; else
						if (CertTrustHandler != null)
							CertTrustHandler(this, CurCert, ref Trusted);
						if (Trusted)
						{
							Terminate = true;
							break;
						}
					}
					// The issuer comes from the shared storage first. Otherwise the handler is
					// asked by issuer name, with the authority key identifier added under criteria
					// 128 when bit 1 of the certificate's Extensions.Included is set.
					Idx = FInternalCertStorage.GetIssuerCertificate(CurCert);
					if (Idx < 0) {
						IssuerCert = null;
						if (CertNeededHandler != null) {
							cn = new TElCertificateLookup((Component) null);
							try {
								cn.Options = 2;
								cn.Criteria = 2;
								cn.SubjectRDN.Assign(CurCert.IssuerRDN);
								if (((1 & CurCert.Extensions.Included) == 1)) {
									cn.Criteria = cn.Criteria + 128;
									cn.SubjectKeyIdentifier = CurCert.Extensions.AuthorityKeyIdentifier.KeyIdentifier;
								}
								CertNeededHandler(this, cn, ref IssuerCert);
							} finally {
								object __temp26 = cn;
								SBUtils.__Global.FreeAndNil(ref __temp26);
								cn = __temp26 as TElCertificateLookup;
							}
						}
					} else
						IssuerCert = FInternalCertStorage[Idx];
					if (IssuerCert != null) {
						// The certificate is checked against the issuer that was found, and the
						// item-validated handler may override the outcome.
						TestResult = CurCert.ValidateWithCA(IssuerCert);
						CallItemValidatedHandler(TSBCMSItemType.citCertificate, CurCert, ref TestResult, ItemValidatedHandler);
						if (!TestResult) {
							Result = TSBCMSAdvancedSignatureValidity.casvCertificateCorrupted;
							Terminate = true;
							break;
						}
						// Bit 8 requires revocation data for each certificate below the root. The
						// sources are tried in order: CRL references, a handler CRL, OCSP
						// references, then a handler OCSP response. If none is usable the result
						// is casvRevInfoNotFound, and a revocation in effect gives
						// casvCertificateRevoked. When RevRefIndex is past the stored references,
						// no source is tried at all.
						if ((8 & Options) == 8) {
							EC = false;
							EClean = false;
							if (RevRefIndex < RevocationRefs.RefCount) {
								int max_i = RevocationRefs[RevRefIndex].CRLIDCount - 1;
								for (i = 0; i <= max_i; i++) {
									Crl = CallCRLNeededHandler(RevocationRefs[RevRefIndex][i], CurCert, CRLNeededHandler);
									if (Crl != null)
										EC = CheckCMSSignerCRLRef(CurCert, IssuerCert, Crl, ref TimeTillCheck, ref EClean, Options, ItemValidatedHandler);
									if (EClean || EC)
										break;
								}
								if (!(EC || EClean) && (CRLNeededHandler != null)) {
									Crl = null;
									// A null ID asks the handler for any CRL covering this
									// certificate, not one named by a reference.
									CRLNeededHandler(this, null, CurCert, ref Crl);
									if ((Crl != null) && CheckCMSSignerCRLRef(CurCert, IssuerCert, Crl, ref TimeTillCheck, ref EClean, Options, ItemValidatedHandler))
										EC = true;
								}
								if (!EC && !EClean) {
									int max_i__ = RevocationRefs[RevRefIndex].OCSPIDCount - 1;
									for (i = 0; i <= max_i__; i++) {
										Resp = CallOCSPResponseNeededHandler(RevocationRefs[RevRefIndex].get_OCSPIDs(i), CurCert, OCSPResponseNeededHandler);
										if (Resp != null)
											EC = CheckCMSSignerOCSPRef(CurCert, IssuerCert, Resp, RevRefIndex, ref TimeTillCheck, ref EClean, CertNeededHandler, Options, Cert, CertTrustHandler, CRLNeededHandler, OCSPResponseNeededHandler, ItemValidatedHandler);
										if (EC || EClean)
											break;
									}
									if (!EC && !EClean && (OCSPResponseNeededHandler != null)) {
										Resp = null;
										OCSPResponseNeededHandler(this, null, CurCert, ref Resp);
										if ((Resp != null) && CheckCMSSignerOCSPRef(CurCert, IssuerCert, Resp, RevRefIndex, ref TimeTillCheck, ref EClean, CertNeededHandler, Options, Cert, CertTrustHandler, CRLNeededHandler, OCSPResponseNeededHandler, ItemValidatedHandler))
											EC = true;
									}
								}
							}
							if (!EC && !EClean) {
								Result = TSBCMSAdvancedSignatureValidity.casvRevInfoNotFound;
								Terminate = true;
								break;
							}
							if (EClean) {
								Result = TSBCMSAdvancedSignatureValidity.casvCertificateRevoked;
								Terminate = true;
								break;
							}
						}
						CurCert = IssuerCert;
						// The reference index advances only on the signer's chain, keeping
						// reference i+1 aligned with the i-th issuer; a responder chain keeps the
						// caller's index.
						if (CmsSignatureChain)
							RevRefIndex++;
					} else {
						Result = TSBCMSAdvancedSignatureValidity.casvIncompleteChain;
						Terminate = true;
						break;
					}
				}
			} finally {
				object __temp27 = ChainCerts;
				SBUtils.__Global.FreeAndNil(ref __temp27);
				ChainCerts = __temp27 as ArrayList;
			}
			// Reached only when the loop stopped at a self-signed certificate without deciding.
			// Its own signature is checked, then its trust when bit 64 is set; without bit 64 any
			// self-signed root that validates is accepted.
			if (!Terminate && (CurCert != null) && CurCert.SelfSigned)
			{
				TestResult = CurCert.Validate();
				CallItemValidatedHandler(TSBCMSItemType.citCertificate, CurCert, ref TestResult, ItemValidatedHandler);
				if (TestResult) {
					if ((64 & Options) == 64) {
						Trusted = false;
						if ((FInternalTrustedCertStorage != null) && (FInternalTrustedCertStorage.IndexOf(CurCert) >= 0))
							Trusted = true; else
						if (CertTrustHandler != null)
							CertTrustHandler(this, CurCert, ref Trusted);
					} else {
						Trusted = true;
					}
					if (Trusted) Result = TSBCMSAdvancedSignatureValidity.casvValid;
					else Result = TSBCMSAdvancedSignatureValidity.casvUntrustedCA;
				}
				else Result = TSBCMSAdvancedSignatureValidity.casvCertificateCorrupted;
			}
			return Result;
		}

		/// <summary>
		/// Tests one CRL for CheckedCert. The CRL must verify against IssuerCert and, with bit 4,
		/// have its ThisUpdate strictly inside the issuer's validity; the handler may override
		/// this. Returns true when the certificate is absent from a CRL that is fresh enough, and
		/// sets Revoked when it is listed with a revocation date no later than TimeToCheck.
		/// </summary>
		private bool CheckCMSSignerCRLRef(TElX509Certificate CheckedCert, TElX509Certificate IssuerCert, TElCertificateRevocationList Crl, ref DateTime TimeToCheck, ref bool Revoked, short Options, TSBCMSItemValidatedEvent ItemValidatedHandler)
		{
			bool EC = false;
			int i = 0;
			bool TestResult = false;
			Revoked = false;
			TestResult = Crl.Validate(IssuerCert) == 0;
			if (TestResult && (4 & Options) == 4)
				TestResult = ((Crl.ThisUpdate > IssuerCert.ValidFrom) && (Crl.ThisUpdate < IssuerCert.ValidTo));
			CallItemValidatedHandler(TSBCMSItemType.citCRL, Crl, ref TestResult, ItemValidatedHandler);
			if (TestResult) {
				i = Crl.IndexOf(CheckedCert);
				// A CRL is fresh enough when its ThisUpdate is after TimeToCheck, or whenever bit
				// 4 is clear. Example: at check time T, a CRL with ThisUpdate T+1 that does not
				// list the certificate returns true and moves TimeToCheck to T+1. Under bit 4, a
				// CRL with ThisUpdate T-1 returns false.
				if (((Crl.ThisUpdate > TimeToCheck) || ((4 & Options) == 0)) && (i < 0)) {
					EC = true;
					TimeToCheck = Crl.ThisUpdate;
				} else if (i >= 0) {
					Revoked = Crl[i].RevocationDate <= TimeToCheck;
					TimeToCheck = Crl.ThisUpdate;
				}
			}
			return EC;
		}

		/// <summary>
		/// Tests one OCSP response for CheckedCert. For the length of the call, the response's own
		/// certificate lookups go through CertNeededHandler, and the original handler is restored
		/// afterwards. On success the responder certificate is located; if it is not the issuer
		/// itself, the responder's chain is validated recursively at the response's ProducedAt
		/// time. TimeToCheck is not changed here.
		/// </summary>
		private bool CheckCMSSignerOCSPRef(TElX509Certificate CheckedCert, TElX509Certificate IssuerCert, TElOCSPResponse Ocsp, int RevRefIndex, ref DateTime TimeToCheck, ref bool Revoked, TSBCMSCertificateNeededEvent CertNeededHandler, short Options, TElX509Certificate Cert, TSBCMSCertificateTrustedEvent CertTrustHandler, TSBCMSCRLNeededEvent CRLNeededHandler, TSBCMSOCSPResponseNeededEvent OCSPResponseNeededHandler, TSBCMSItemValidatedEvent ItemValidatedHandler)
		{
			bool EC = false;
			int i = 0;
			TSBCMSCertificateNeededEvent OldEvent = null;
			TElCertificateLookup cn = null;
			TElX509Certificate RespCert = null;
			TElOCSPSingleResponse R = null;
			bool TestResult = false;
			byte[] H1 = null, H2 = null;
			Revoked = false;
			OldEvent = Ocsp.OnCertificateNeeded;
			try {
				Ocsp.OnCertificateNeeded = CertNeededHandler;
				// The response must validate as csvValid, and with bit 4 its ProducedAt must fall
				// strictly inside the issuer's validity; the item-validated handler may override
				// this.
				TestResult = Ocsp.Validate() == TSBCMSSignatureValidity.csvValid;
				if (TestResult && (4 & Options) == 4)
					TestResult = ((Ocsp.ProducedAt > IssuerCert.ValidFrom) && (Ocsp.ProducedAt < IssuerCert.ValidTo));
				CallItemValidatedHandler(TSBCMSItemType.citOCSPResponse, Ocsp, ref TestResult, ItemValidatedHandler);
				if (TestResult) {
					i = Ocsp.FindResponse(CheckedCert, IssuerCert);
					if (i >= 0) {
						R = Ocsp[i];
						// These single responses are accepted: good with TimeToCheck inside
						// (ThisUpdate, NextUpdate) and NextUpdate set; good with TimeToCheck at or
						// before ThisUpdate; good when bit 4 is clear; or revoked at any time.
						// Further down, a revocation counts only when it is not after TimeToCheck.
						if (((R.CertStatus == SBOCSPCommon.__Global.csGood)
										&& (((TimeToCheck > R.ThisUpdate)
										&& (R.NextUpdate != DateTime.FromOADate(0))
										&& (TimeToCheck < R.NextUpdate))
										|| (TimeToCheck <= R.ThisUpdate)
										|| ((4 & Options) == 0)))
										|| ((R.CertStatus == SBOCSPCommon.__Global.csRevoked)
										&& (R.RevocationTime > TimeToCheck))
										|| ((R.CertStatus == SBOCSPCommon.__Global.csRevoked)
										&& (R.RevocationTime <= TimeToCheck))
							) {
							cn = new TElCertificateLookup((Component) null);
							try {
								cn.Criteria = 0;
								cn.Options = 2;
								// The responder is identified by key hash, by name, or by both;
								// criteria bits 2048 and 2 are combined when both are present.
								if ((Ocsp.ResponderID.SHA1KeyHash == null ? 0 : ((System.Array) Ocsp.ResponderID.SHA1KeyHash).Length) > 0) {
									cn.Criteria = cn.Criteria | 2048;
									cn.PublicKeyHash = Ocsp.ResponderID.SHA1KeyHash;
									cn.PublicKeyHashAlgorithm = 28929;
								}
								if (Ocsp.ResponderID.Name.Count > 0) {
									cn.Criteria = cn.Criteria | 2;
									cn.SubjectRDN.Assign(Ocsp.ResponderID.Name);
								}
								RespCert = null;
								// The shared storage is searched before the certificates carried
								// in the response.
								i = FInternalCertStorage.FindFirst(cn);
								if (i >= 0)
									RespCert = FInternalCertStorage[i]; else {
									i = Ocsp.Certificates.FindFirst(cn);
									if (i >= 0)
										RespCert = Ocsp.Certificates[i];
								}
							} finally {
								object __temp28 = cn;
								SBUtils.__Global.FreeAndNil(ref __temp28);
								cn = __temp28 as TElCertificateLookup;
							}
							if (RespCert != null) {
								H1 = SBUtils.__Global.StructureToByteArray(RespCert.GetHashSHA1());
								H2 = SBUtils.__Global.StructureToByteArray(IssuerCert.GetHashSHA1());
								// A responder identical to the issuer (same size and same SHA-1
								// hash) is accepted directly. Any other responder must itself
								// validate to casvValid in a chain walk that does not advance the
								// revocation index.
								if ((RespCert.CertificateSize != IssuerCert.CertificateSize) || (!SBUtils.__Global.CompareContent(H1, H2)))
									EC = GetCMSSignerValidity(RespCert, false, RevRefIndex, Ocsp.ProducedAt, Options, Cert, CertTrustHandler, CertNeededHandler, CRLNeededHandler, OCSPResponseNeededHandler, ItemValidatedHandler) == TSBCMSAdvancedSignatureValidity.casvValid; else
									EC = true;
								// Revoked is set only for a revocation at or before TimeToCheck; a
								// later revocation counts as good at the check time.
								if (EC && (R.CertStatus == SBOCSPCommon.__Global.csRevoked) && (R.RevocationTime <= TimeToCheck)) {
									EC = true;
									Revoked = true;
								}
							}
						}
					}
				}
			} finally {
				Ocsp.OnCertificateNeeded = OldEvent;
			}
			return EC;
		}

		/// <summary>
		/// The inverse of UnWrapValue: tag 4, a single length byte, then the bytes. Example: a
		/// 32-byte hash becomes 34 bytes beginning 04 20.
		/// </summary>
		private byte[] WrapValue(byte[] Value)
		{
			byte[] Data = Value;
			int Data_len = (Data == null ? 0 : ((Array) Data).Length);
			byte[] Result = null;
			SBUtils.__Global.SetLength(ref Result, ((int) Data_len) + 2);
			Result[0] = 4;
			Result[1] = ((byte) ((Value == null ? 0 : ((System.Array) Value).Length)));
			SBUtils.__Global.Move(Value, 0, Result, 2, (Value == null ? 0 : ((System.Array) Value).Length));
			return Result;
		}

		/// <summary>
		/// Records the signature algorithm and value after signing, clearing the parameters first.
		/// RSA gets the PSS OID with parameters from the crypto object's PSS settings when ForcePSS
		/// is set, and rsaEncryption otherwise. DSA gets the DSA OID, and any other algorithm keeps
		/// the OID the signer already held.
		/// </summary>
		private void Complete(SBPublicKeyCrypto.TElPublicKeyCrypto Crypto, bool ForcePSS, byte[] EncDigest)
		{
			FPKCS7Signer.DigestEncryptionAlgorithmParams = SBUtils.__Global.EmptyBuffer;
			if (Crypto is SBPublicKeyCrypto.TElRSAPublicKeyCrypto) {
				if (ForcePSS) {
					FPKCS7Signer.DigestEncryptionAlgorithm = (byte[]) SBConstants.__Global.SB_OID_RSAPSS;
					FPKCS7Signer.DigestEncryptionAlgorithmParams = TElRSAKeyMaterial.MetaClass.Instance.WritePSSParams(DigestAlgorithm, (Crypto as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).SaltSize, (Crypto as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).MGFAlgorithm, (Crypto as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).TrailerField);
				}
				else
					FPKCS7Signer.DigestEncryptionAlgorithm = (byte[]) SBConstants.__Global.SB_OID_RSAENCRYPTION;
			}
			else if (Crypto is SBPublicKeyCrypto.TElDSAPublicKeyCrypto) {
				FPKCS7Signer.DigestEncryptionAlgorithm = (byte[]) SBConstants.__Global.SB_OID_DSA;
			}
			FPKCS7Signer.EncryptedDigest = EncDigest;
		}

		/// <summary>
		/// Appends one signed attribute with a single value; OldCount returns the index of the new
		/// slot.
		/// </summary>
		private void AddAttr(byte[] OID, byte[] Value, ref int OldCount)
		{
			OldCount = FPKCS7Signer.AuthenticatedAttributes.Count;
			FPKCS7Signer.AuthenticatedAttributes.Count = OldCount + 1;
			FPKCS7Signer.AuthenticatedAttributes[OldCount] = OID;
			FPKCS7Signer.AuthenticatedAttributes.get_Values(OldCount).Add(Value);
		}

		/// <summary>
		/// Multi-valued variant: appends one attribute that carries every element of Values in
		/// order.
		/// </summary>
		private void AddAttr(byte[] OID, ArrayList Values, ref int OldCount)
		{
			int i = 0;
			OldCount = FPKCS7Signer.AuthenticatedAttributes.Count;
			FPKCS7Signer.AuthenticatedAttributes.Count = OldCount + 1;
			FPKCS7Signer.AuthenticatedAttributes[OldCount] = OID;
			int max_i = Values.Count - 1;
			for (i = 0; i <= max_i; i++) {
				FPKCS7Signer.AuthenticatedAttributes.get_Values(OldCount).Add(Values[i]);
			}
		}

		/// <summary>
		/// Bit 4 of SigningOptions enables the content-type attribute. An empty content type falls
		/// back to the signed message's content type (RFC 5652, 11.1: the attribute names the
		/// encapsulated content's type), or data.
		/// </summary>
		private void AddCT(ref byte[] AttrVal, ref int OldCount)
		{
			if ((4 & SigningOptions) == 4) {
				if ((FContentType == null ? 0 : ((System.Array) FContentType).Length) > 0)
					AttrVal = SBASN1.__Global.WriteOID(FContentType); else
					AttrVal = SBASN1.__Global.WriteOID((GetMessage() != null) ? GetMessage().ContentType : (byte[]) SBPKCS7.__Global.SB_OID_PKCS7_DATA);
				AddAttr((byte[]) SBConstants.__Global.SB_OID_CONTENT_TYPE, AttrVal, ref OldCount);
			}
		}

		/// <summary>
		/// Finds this signer's certificate in one storage, by issuer and serial number (criteria
		/// 1025) or by subject key identifier (criteria 128). A null storage or no match returns
		/// null.
		/// </summary>
		private TElX509Certificate FindCertInStorage(TElCustomCertStorage St)
		{
			TElCertificateLookup cn = null;
			int idx = 0;
			TElX509Certificate Result = null;
			if (St == null)
				return Result;
			cn = new TElCertificateLookup((Component) null);
			try {
				cn.Options = 2;
				if (FPKCS7Signer.Issuer.IssuerType == TII.itIssuerAndSerialNumber) {
					cn.IssuerRDN.Assign(FPKCS7Signer.Issuer.Issuer);
					cn.SerialNumber = FPKCS7Signer.Issuer.SerialNumber;
					cn.Criteria = 1025;
				} else {
					cn.Criteria = 128;
					cn.SubjectKeyIdentifier = FPKCS7Signer.Issuer.SubjectKeyIdentifier;
				}
				idx = St.FindFirst(cn);
				if (idx >= 0)
					Result = St[idx];
			} finally {
				object __temp29 = cn;
				SBUtils.__Global.FreeAndNil(ref __temp29);
				cn = __temp29 as TElCertificateLookup;
			}
			return Result;
		}
	}
}
