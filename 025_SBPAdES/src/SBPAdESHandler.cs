/*
 * Implements a PDF signature handler that creates and checks CMS-based signatures in three forms
 * selected by FPAdESSignatureType: basic (adbe.pkcs7.detached), enhanced (ETSI.CAdES.detached) and
 * document timestamps (ETSI.RFC3161). adbe.pkcs7.sha1 is also accepted on load, as a basic
 * signature that is not detached. When signing, GetEstimatedSignatureSize sizes the reserved space
 * first. SignHash then passes the byte-range digest to InternalSignHash, which collects revocation
 * data through ValidateSigCertAndCollectCRLs, embeds it, signs locally, remotely or
 * asynchronously, and returns the encoded CMS. On load, LoadCustomSignatureProps maps the
 * SubFilter to a type and parses FSignature into FCMS; ValidateHashChecked then checks digests,
 * the signature and optionally the chain, and UpdateSignature appends missing revocation data to
 * the DSS. Initialize creates FCMS and the two revocation-info sets, FinalizeHandler frees them,
 * and every path in between reads or rewrites them.
 */
using System;
using System.IO;
using SBX509Ext;
using SBPDFCore;
using SBASN1Tree;
using SBHashFunction;
using SBCertValidator;
using SBOCSPClient;
using SBCryptoProv;
using SBCustomCertStorage;
using SBCMS;
using SBRDN;
using SBPublicKeyCrypto;
using SBPDF;
using SBTSPClient;
using SBCRLStorage;
using SBX509;
using SBUtils;
using SBPDFSecurity;
using SBStrUtils;
using SBPKICommon;
using SBPKCS7;
using SBPKCS7Utils;

namespace SBPAdES {
    public partial class TElPDFAdvancedPublicKeySecurityHandler : TElPDFPublicKeySecurityHandler {
    #region Static initializers

    /// <summary>
    /// Registers the metaclass with SBPDF's global security-handler registry when the class is
    /// first used.
    /// </summary>
    static TElPDFAdvancedPublicKeySecurityHandler() {
        SBPDF.__Global.RegisterSecurityHandler(MetaClass.Instance);
    }

    public TElPDFAdvancedPublicKeySecurityHandler() {
    }

    #endregion

    #region Protected fields

    /// <summary>
    /// The one signed CMS message that signing builds and loading parses. Nearly all code reads and
    /// writes only signature index 0.
    /// </summary>
    protected internal SBCMS.TElSignedCMSMessage FCMS;
    
    /// <summary>
    /// Holds the trimmed signature bytes, written by MakeStream, that LoadCMSChecked opens FCMS
    /// from.
    /// </summary>
    protected internal System.IO.MemoryStream FCMSStream;
    
    /// <summary>
    /// Detached content, the byte-range digest, that is given to FCMS on load only under the
    /// conditions checked in LoadCMSChecked.
    /// </summary>
    protected internal System.IO.MemoryStream FCMSDataStream;
    
    /// <summary>
    /// Chooses the SubFilter written on save, how revocation data is embedded on sign, and which
    /// digest check runs on validation. LoadCustomSignatureProps sets it from the SubFilter.
    /// </summary>
    protected internal TSBPAdESSignatureType FPAdESSignatureType;
    
    /// <summary>
    /// Revocation items supplied by the caller and embedded next to the collected ones. Signing
    /// never clears this set; only Reset does.
    /// </summary>
    protected internal SBPDF.TElPDFPublicKeyRevocationInfo FCustomRevocationInfo;
    
    /// <summary>
    /// Filled by ValidateSigCertAndCollectCRLs with the certificates, CRLs and OCSP responses that
    /// the validator used. It is cleared at the start of each collection pass.
    /// </summary>
    protected internal SBPDF.TElPDFPublicKeyRevocationInfo FCollectedRevocationInfo;
    
    /// <summary>
    /// When true, ValidateHashChecked also validates the certificate chain after the signature
    /// itself checks out.
    /// </summary>
    protected internal bool FDeepValidation;
    
    protected internal bool FAutoCollectRevocationInfo;
    
    /// <summary>
    /// When true, validator exceptions and non-OK chain results no longer raise error 721417, so
    /// collection goes on with whatever the validator used.
    /// </summary>
    protected internal bool FIgnoreChainValidationErrors;
    
    protected internal bool FForceCompleteChainValidation;
    
    /// <summary>
    /// For enhanced signatures this adds the archival signed attribute on sign and reads it on
    /// validation. Under the simple estimate it doubles the reserve.
    /// </summary>
    protected internal bool FIncludeRevocationInfoToAdbeAttribute;
    
    /// <summary>
    /// The moment the chain is validated at. A value equal to EmptyDateTime means the current UTC
    /// time.
    /// </summary>
    protected internal System.DateTime FValidationMoment;
    
    /// <summary>
    /// Set once LoadCMSChecked succeeds. UpdateSignature reloads the CMS only while this is false.
    /// </summary>
    protected internal bool FCMSLoaded;
    
    protected internal SBPKICommon.TSBCMSAdvancedSignatureValidity FValidationDetails;
    
    protected internal string FValidationMessage;
    
    /// <summary>
    /// True for adbe.pkcs7.sha1. That form carries the document digest as the CMS content, so
    /// ValidateHashChecked compares the content instead of the message-digest attribute.
    /// </summary>
    protected internal bool FLegacyNonDetachedSig;
    
    protected internal TSBPAdESSignatureSizeEstimationStrategy FSignatureSizeEstimationStrategy;
    
    protected internal TSBPDFSignEvent FOnBeforeSign;
    
    protected internal TSBPDFSignEvent FOnAfterSign;
    
    protected internal TSBPDFCertValidatorPreparedEvent FOnCertValidatorPrepared;
    
    protected internal TSBPDFCertValidatorFinishedEvent FOnCertValidatorFinished;
    
    protected internal TSBPDFRemoteSignEvent FOnRemoteSign;
    
    /// <summary>
    /// The parsed timestamp token of a document-timestamp signature. Its HashedData is what
    /// validation compares with the document digest.
    /// </summary>
    protected internal SBTSPClient.TElClientTSPInfo FDocTimestamp;
    
    /// <summary>
    /// Bit flags read across the class. Bit 1 adds signing option 128 and a fingerprint algorithm,
    /// 2 forces all collected items into the DSS, 4 writes the per-signature VRI entry, 8 selects
    /// undefined-length encoding, 16 tolerates a bad signing-certificate attribute, and 32
    /// compresses DSS streams. The default is 32.
    /// </summary>
    protected internal int FPAdESOptions;
    
    /// <summary>
    /// Returned as it stands by GetEstimatedSignatureSize under psesPredefined. Its default is 0.
    /// </summary>
    protected internal int FPredefinedSignatureSize;
    
    protected internal bool FRemoteSigningMode;

    /// <summary>
    /// Stays null until GetRemoteSigningParams creates it on first access. FinalizeHandler and
    /// Reset free it.
    /// </summary>
    protected internal SBPublicKeyCrypto.TElRemoteSigningParams FRemoteSigningParams;
    
    protected internal TSBPAdESExtensionIdentifierMode FExtensionIdentifierMode;
    
    /// <summary>
    /// When true, InternalSignHash keeps non-empty collected data, for example data gathered during
    /// size estimation, instead of running the validator again.
    /// </summary>
    protected internal bool FReuseCollectedRevocationInfo;
    
    /// <summary>
    /// Passed to every certificate validator that ValidateSigCertAndCollectCRLs creates.
    /// </summary>
    protected internal bool FOfflineMode;

    /// <summary>
    /// Written by the CMS signature's InitiateAsyncSign during InternalSignHash and handed back to
    /// the caller by InitiateAsyncSign.
    /// </summary>
    protected internal SBDC.TElDCAsyncState FAsyncState;

    protected internal SBDC.TSBDCAsyncSignMethod FAsyncSignMethod;

    /// <summary>
    /// Async parameters stored by reference; FinalizeHandler only drops them and does not free
    /// them.
    /// </summary>
    protected internal SBDCSec.TElDCParameters FAsyncSignPars;

    protected internal byte[] FAsyncSignData;

    #endregion

    #region Protected methods

    /// <summary>
    /// Accepts the four SubFilter strings that LoadCustomSignatureProps can map to a signature
    /// type; any other string gives false.
    /// </summary>
    protected internal override bool IsSignatureFormatSupported(string Format) {
		return ((((Format == "adbe.pkcs7.detached") || (Format == "ETSI.CAdES.detached")) || (Format == "ETSI.RFC3161")) || (Format == "adbe.pkcs7.sha1"));
    }

    /// <summary>
    /// Builds a fresh one-signature CMS and sets the defaults: enhanced type, detached pstPKCS7SHA1
    /// signatures, hash constant 28929, automatic revocation collection, deep validation and option
    /// bit 32.
    /// </summary>
    protected internal override void Initialize() {
		base.Initialize();
		FPAdESSignatureType = TSBPAdESSignatureType.pastEnhanced;
		FCMSStream = new System.IO.MemoryStream();
		FCMSDataStream = new System.IO.MemoryStream();
		FCMS = new SBCMS.TElSignedCMSMessage();
		((SBCMS.TElCMSMessage) FCMS).CreateNew(SBUtils.__Global.EmptyArray(), 0, 0);
		FCMS.AddSignature();
		FCMS.get_Signatures(0).ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;
		// Sets signing-option bits 1 and 32 and clears bit 2, keeping every other bit. Reset
		// repeats this same setup.
		FCMS.get_Signatures(0).SigningOptions = (FCMS.get_Signatures(0).SigningOptions | 1 | 32) & ~2;
		((SBCMS.TElCMSProperty) FCMS.get_Signatures(0).SigningCertificate).Signed = true;
		FCollectedRevocationInfo = new SBPDF.TElPDFPublicKeyRevocationInfo();
		FCustomRevocationInfo = new SBPDF.TElPDFPublicKeyRevocationInfo();
		FDeepValidation = true;
		FAutoCollectRevocationInfo = true;
		FIgnoreChainValidationErrors = false;
		// PreInitializeSigning rejects any type other than pstPKCS7SHA1, so changing this default
		// makes signing fail.
		FSignatureType = SBPDFSecurity.TSBPDFPublicKeySignatureType.pstPKCS7SHA1;
		FDetached = true;
		FHashAlgorithm = 28929;
		FForceCompleteChainValidation = false;
		FIncludeRevocationInfoToAdbeAttribute = true;
		FValidationMoment = SBUtils.__Global.EmptyDateTime();
		FCMSLoaded = false;
		FDocTimestamp = new SBTSPClient.TElClientTSPInfo();
		FValidationDetails = SBPKICommon.TSBCMSAdvancedSignatureValidity.casvUnknown;
		FValidationMessage = SBStrUtils.__Global.EmptyString;
		FLegacyNonDetachedSig = false;
		FPAdESOptions = 32;
		FSignatureSizeEstimationStrategy = TSBPAdESSignatureSizeEstimationStrategy.psesSmart;
		FPredefinedSignatureSize = 0;
		FRemoteSigningMode = false;
		FRemoteSigningParams = null;
		FExtensionIdentifierMode = TSBPAdESExtensionIdentifierMode.peimNoExtensionIdentifier;
		FReuseCollectedRevocationInfo = false;
		FOfflineMode = false;
		FAsyncSignPars = null;
		FAsyncSignData = SBUtils.__Global.EmptyArray();
	}

    /// <summary>
    /// Frees each owned object with FreeAndNil, writing the nil back into its field, and releases
    /// the message string and async data before the base cleanup runs.
    /// </summary>
    protected internal override void FinalizeHandler() {
		object Tmp;

		Tmp = FCMS;
		SBUtils.__Global.FreeAndNil(ref Tmp);
		FCMS = (SBCMS.TElSignedCMSMessage) Tmp;
		Tmp = FCMSStream;
		SBUtils.__Global.FreeAndNil(ref Tmp);
		FCMSStream = (System.IO.MemoryStream) Tmp;
		Tmp = FCMSDataStream;
		SBUtils.__Global.FreeAndNil(ref Tmp);
		FCMSDataStream = (System.IO.MemoryStream) Tmp;
		Tmp = FCustomRevocationInfo;
		SBUtils.__Global.FreeAndNil(ref Tmp);
		FCustomRevocationInfo = (SBPDF.TElPDFPublicKeyRevocationInfo) Tmp;
		Tmp = FCollectedRevocationInfo;
		SBUtils.__Global.FreeAndNil(ref Tmp);
		FCollectedRevocationInfo = (SBPDF.TElPDFPublicKeyRevocationInfo) Tmp;
		Tmp = FDocTimestamp;
		SBUtils.__Global.FreeAndNil(ref Tmp);
		FDocTimestamp = (SBTSPClient.TElClientTSPInfo) Tmp;
		Tmp = FRemoteSigningParams;
		SBUtils.__Global.FreeAndNil(ref Tmp);
		FRemoteSigningParams = (SBPublicKeyCrypto.TElRemoteSigningParams) Tmp;
		SBUtils.__Global.ReleaseString(ref FValidationMessage);
		FAsyncSignPars = null;
		SBUtils.__Global.ReleaseArray(ref FAsyncSignData);
		base.FinalizeHandler();
	}

    /// <summary>
    /// Writes a SubFilter that matches the signature type. Document timestamps also get /Type
    /// /DocTimeStamp. Unless extension identifiers are turned off, ESIC and/or ADBE entries are
    /// recorded in the catalog's Extensions dictionary.
    /// </summary>
    protected internal override void SaveCustomSignatureProps(SBPDFCore.TElPDFDictionary Dict) {
		string SubFilter;
		SBPDFCore.TElPDFDictionary Exts;
		SBPDFCore.TElPDFDictionary Cat;
		SBPDFCore.TElPDFObject Obj = null;

		if (FPAdESSignatureType == TSBPAdESSignatureType.pastBasic) {
			SubFilter = "adbe.pkcs7.detached";
		}
		else if (FPAdESSignatureType == TSBPAdESSignatureType.pastEnhanced) {
			SubFilter = "ETSI.CAdES.detached";
		}
		else if (FPAdESSignatureType == TSBPAdESSignatureType.pastDocumentTimestamp) {
			SubFilter = "ETSI.RFC3161";
			SBPDFCore.__Global.AddNameObjectToDictionary(Dict, "Type", "DocTimeStamp");
		}
		else {
			// An unrecognised type still writes a SubFilter, but IsSignatureFormatSupported does
			// not accept that value.
			SubFilter = "UNKNOWN";
		}
		SBPDFCore.__Global.AddNameObjectToDictionary(Dict, "SubFilter", SubFilter);
		SBUtils.__Global.ReleaseString(ref SubFilter);
		if (FExtensionIdentifierMode != TSBPAdESExtensionIdentifierMode.peimNoExtensionIdentifier) {
			Cat = this.GetDocumentCatalog();
			// The Extensions dictionary is created on first need and stored directly in the
			// catalog. XrefAdd is then called on the catalog's enclosing indirect object, the same
			// step the DSS code takes after changing a dictionary.
			Exts = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Cat, "Extensions", false);
			if (Exts == null) {
				Exts = new SBPDFCore.TElPDFDictionary(FPDFFile);
				((SBPDFCore.TElPDFArray) Exts).Render = true;
				Cat.Add(SBUtils.__Global.BytesOfString("Extensions"), Exts);
				if (Cat.Parent is SBPDFCore.TElPDFIndirect) {
					(Cat.Parent as SBPDFCore.TElPDFIndirect).XrefAdd();
				}
			}
			// Every entry uses base version 1.7, with level 2 for ESIC and 8 for ADBE. ESIC is
			// always written. ADBE is overwritten in peimADBEOnly, but left alone if already
			// present in peimADBEOnlyWithRedundancyCheck and peimESICAndADBE.
			switch (FExtensionIdentifierMode) {
				case TSBPAdESExtensionIdentifierMode.peimESICOnly: {
					AddExtension("ESIC", "1.7", 2, false, Exts, ref Obj);
					break;
				}
				case TSBPAdESExtensionIdentifierMode.peimADBEOnly: {
					AddExtension("ADBE", "1.7", 8, false, Exts, ref Obj);
					break;
				}
				case TSBPAdESExtensionIdentifierMode.peimADBEOnlyWithRedundancyCheck: {
					AddExtension("ADBE", "1.7", 8, true, Exts, ref Obj);
					break;
				}
				case TSBPAdESExtensionIdentifierMode.peimESICAndADBE: {
					AddExtension("ESIC", "1.7", 2, false, Exts, ref Obj);
					AddExtension("ADBE", "1.7", 8, true, Exts, ref Obj);
					break;
				}
			}
		}
	}

    /// <summary>
    /// Returns how many bytes to reserve in the PDF for a signature that does not exist yet. Simple
    /// gives 16384, or 32768 with the archival attribute. Predefined gives the caller's figure and
    /// document timestamps give 8192. Otherwise the total is built from the signing certificate,
    /// the revocation data that will be embedded, and the timestamp.
    /// </summary>
    protected internal override int GetEstimatedSignatureSize(bool AsyncMode) {
		int tmpRes;
		byte[] TsDigest = null;
		byte[] ts = null;
		byte[] Oid, Value, Serial;
		int Len, Cert, i, Count, res, fi, si;

		if (FSignatureSizeEstimationStrategy == TSBPAdESSignatureSizeEstimationStrategy.psesSimple) {
			tmpRes = 16384;
			if (FIncludeRevocationInfoToAdbeAttribute) {
				tmpRes += 16384;
			}
			return tmpRes;
		}
		if (FSignatureSizeEstimationStrategy == TSBPAdESSignatureSizeEstimationStrategy.psesPredefined) {
			tmpRes = FPredefinedSignatureSize;
			return tmpRes;
		}
		if (FPAdESSignatureType == TSBPAdESSignatureType.pastDocumentTimestamp) {
			return 8192;
		}
		// In local signing the signer is the first certificate that has a private key. In async or
		// remote mode the index comes from RemoteSigningParams, or 0 when there are none, and
		// becomes -1 when it is out of range.
		if (!AsyncMode && !FRemoteSigningMode) {
			Cert = -1;
			if (CertStorage != null) {
				// This Count-1 / do-while shape walks indexes 0..Count-1 and skips the body for an
				// empty storage. The same shape recurs throughout the class.
				Count = CertStorage.Count - 1;
				i = 0;
				if (i <= Count) {
					Count += 1;
					do {
						if (CertStorage.get_Certificates(i).PrivateKeyExists) {
							Cert = i;
							break;
						}
						i += 1;
					}
					while (!(i == Count));
				}
			}
		}
		else {
			Cert = (FRemoteSigningParams != null) ? FRemoteSigningParams.CertificateIndex : 0;
			if (Cert < 0 || CertStorage == null || Cert >= CertStorage.Count) {
				Cert = -1;
			}
		}
		// Without a usable certificate, local signing fails with 721201, while async or remote
		// signing falls back to the simple-strategy figure.
		if (Cert == -1) {
			if (!AsyncMode && !FRemoteSigningMode) {
				throw new EElPDFAdvancedPublicKeySecurityHandlerError(721201, "No signing certificate found");
			}
			tmpRes = 16384;
			if (FIncludeRevocationInfoToAdbeAttribute) {
				tmpRes += 16384;
			}
			return tmpRes;
		}
		// Collection fills FCollectedRevocationInfo here, and InternalSignHash can reuse it when
		// ReuseCollectedRevocationInfo is set.
		FCollectedRevocationInfo.Clear();
		if (AutoCollectRevocationInfo) {
			ValidateChainAndCollectRevocationInfo(CertStorage.get_Certificates(Cert));
		}
		tmpRes = 192;
		// Enhanced signatures count revocation data once for the CMS and again for the archival
		// attribute when it is enabled. Basic signatures count it only for the archival attribute.
		if (FPAdESSignatureType == TSBPAdESSignatureType.pastEnhanced) {
			tmpRes += EstimateRevInfoSize(FCollectedRevocationInfo, true, FIncludeRevocationInfoToAdbeAttribute);
			tmpRes += EstimateRevInfoSize(FCustomRevocationInfo, true, FIncludeRevocationInfoToAdbeAttribute);
		}
		else if (FPAdESSignatureType == TSBPAdESSignatureType.pastBasic) {
			tmpRes += EstimateRevInfoSize(FCollectedRevocationInfo, false, true);
			tmpRes += EstimateRevInfoSize(FCustomRevocationInfo, false, true);
		}
		// Adds every CertStorage certificate that neither revocation set already contains.
		tmpRes += EstimateUsedRevInfoSize(FCollectedRevocationInfo, FCustomRevocationInfo);
		tmpRes += 64;
		Len = 0;
		// Each issuer RDN entry costs its OID and value lengths plus 24. For example, three
		// entries with 3-byte OIDs and 10-byte values give Len = 3 × 37 = 111. Len is added here
		// and again with the fixed 420 below.
		Count = CertStorage.get_Certificates(Cert).IssuerRDN.Count - 1;
		i = 0;
		if (i <= Count) {
			Count += 1;
			do {
				Oid = CertStorage.get_Certificates(Cert).IssuerRDN.get_OIDs(i);
				Value = CertStorage.get_Certificates(Cert).IssuerRDN.get_Values(i);
				Len += ((Oid != null) ? Oid.Length : 0) + ((Value != null) ? Value.Length : 0) + 24;
				i += 1;
			}
			while (!(i == Count));
		}
		tmpRes += Len;
		Serial = CertStorage.get_Certificates(Cert).SerialNumber;
		tmpRes += ((Serial != null) ? Serial.Length : 0) + 16;
		// An RSA key adds its modulus size in bytes plus 40, so a 2048-bit key adds 256 + 16 + 24
		// = 296. Any other key type adds a flat 3072.
		if (CertStorage.get_Certificates(Cert).KeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial) {
			tmpRes += (CertStorage.get_Certificates(Cert).GetPublicKeySize() >> 3) + 16;
			tmpRes += 24;
		}
		else {
			tmpRes += 3072;
		}
		tmpRes += 420 + Len;
		// With a TSP client, Smart makes a real timestamp request over a digest-sized buffer and
		// adds the length of the returned token, or 8192 when the request returns non-zero. Other
		// strategies add 8192 without contacting the server. Either way, Smart leaves the client's
		// HashAlgorithm set to FHashAlgorithm.
		if (FTSPClient != null) {
			if (FSignatureSizeEstimationStrategy == TSBPAdESSignatureSizeEstimationStrategy.psesSmart) {
				FTSPClient.HashAlgorithm = FHashAlgorithm;
				SBUtils.__Global.SetLength(ref TsDigest, SBConstants.__Global.GetDigestSizeBits(FHashAlgorithm) >> 3);
				try {
					res = FTSPClient.Timestamp(TsDigest, out si, out fi, out ts);
					if (res == 0) {
						tmpRes += (ts != null) ? ts.Length : 0;
					}
					else {
						tmpRes += 8192;
					}
				}
				finally {
					SBUtils.__Global.ReleaseArray(ref TsDigest);
					SBUtils.__Global.ReleaseArray(ref ts);
				}
			}
			else {
				tmpRes += 8192;
			}
		}
		return tmpRes;
	}
	      	
	/// <summary>
	/// Stores the async method, the parameters and a copy of the extra data, then runs
	/// InternalSignHash in async mode, which fills FAsyncState. The pre-signature it returns is
	/// later passed, together with that state, to CompleteAsyncSign.
	/// </summary>
	protected internal override byte[] InitiateAsyncSign(byte[] Hash, int StartIndex, int Count, 
		SBDC.TSBDCAsyncSignMethod AsyncSignMethod, SBDCSec.TElDCParameters Pars, byte[] AdditionalData, ref SBDC.TElDCAsyncState State) {
		byte[] tmpRes;

		FAsyncSignMethod = AsyncSignMethod;
		FAsyncSignPars = Pars;
		FAsyncSignData = SBUtils.__Global.CloneArray(AdditionalData);
		tmpRes = InternalSignHash(Hash, StartIndex, Count, true);
		State = FAsyncState;
		return tmpRes;
	}

	/// <summary>
	/// Checks the licence key, then delegates.
	/// </summary>
	protected internal override byte[] CompleteAsyncSign(byte[] PreSig, SBDC.TElDCAsyncState State) {
		SBUtils.__Global.CheckLicenseKey();
		return CompleteAsyncSignChecked(PreSig, State);
	}

	/// <summary>What CompleteAsyncSign does once the licence is checked (the PKCS#7 load's check).</summary>
	internal override byte[] CompleteAsyncSignChecked(byte[] PreSig, SBDC.TElDCAsyncState State) {
		SBCMS.TElSignedCMSMessage CMS;
		System.IO.MemoryStream PreSigStream;
		System.IO.MemoryStream OutSigStream;
		SBCMS.TElCMSSignature Sig;
		byte[] tmpRes = null;
		object Tmp;

		// Parses the pre-signature into a new local CMS instead of FCMS, completes signature 0
		// with the async state, adds a timestamp when a TSP client is set, and returns the
		// re-encoded message. The message and both streams are freed even when a step throws.
		PreSigStream = new System.IO.MemoryStream();
		CMS = new SBCMS.TElSignedCMSMessage();
		try {
			PreSigStream.Write(PreSig, 0, (PreSig != null) ? PreSig.Length : 0);
			PreSigStream.Position = 0;
			((SBCMS.TElCMSMessage) CMS).OpenChecked(PreSigStream, null, 0L, 0L);
			// A pre-signature with no signer is rejected with 721409.
			if (CMS.SignatureCount < 1) {
				throw new SBPDF.EElPDFSecurityHandlerError(721409, "Pre-signature is bad");
			}
			Sig = CMS.get_Signatures(0);
			Sig.CompleteAsyncSignChecked(State);
			if (TSPClient != null) {
				Sig.AddTimestamp(TSPClient);
			}
			OutSigStream = new System.IO.MemoryStream();
			try {
				((SBCMS.TElCMSMessage) CMS).Save(OutSigStream);
				SBUtils.__Global.SetLength(ref tmpRes, (int) OutSigStream.Length);
				OutSigStream.Position = 0;
				OutSigStream.Read(tmpRes, 0, (tmpRes != null) ? tmpRes.Length : 0);
			}
			finally {
				Tmp = OutSigStream;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				OutSigStream = (System.IO.MemoryStream) Tmp;
			}
		}
		finally {
			Tmp = CMS;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			CMS = (SBCMS.TElSignedCMSMessage) Tmp;
			Tmp = PreSigStream;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			PreSigStream = (System.IO.MemoryStream) Tmp;
		}
		return tmpRes;
	}

	/// <summary>
	/// Delegates to the CMS signature class to pull the additional data back out of the async
	/// state.
	/// </summary>
	protected internal override byte[] ExtractAsyncData(SBDC.TElDCAsyncState State) {
		return SBCMS.TElCMSSignature.ExtractAdditionalDataFromAsyncState(State);
	}
    
	/// <summary>
	/// Takes the digest slice Hash[StartIndex..StartIndex+Count) and returns the encoded bytes to
	/// place in the PDF. Document timestamps return the raw TSP token. Every other type picks the
	/// signing certificate, refreshes revocation data, embeds it according to the type, and loads
	/// the digest into FCMS as hash content. It then signs locally, remotely or by starting async
	/// signing, optionally timestamps, and saves FCMS.
	/// </summary>
	protected internal byte[] InternalSignHash(byte[] Hash, int StartIndex, int Count, bool AsyncMode) {
		byte[] tmpRes = null;
		System.IO.MemoryStream HashStream;
		byte[] TsDigest = null;
		byte[] TsResult = null;
		int Index;
		int Len, i;
		int res, failureInfo, serverResult;
		bool CertValid;
		SBDC.TSBDCAsyncSignMethod AsyncSignMethod;
		object Tmp;

		try {
			if (FPAdESSignatureType == TSBPAdESSignatureType.pastDocumentTimestamp) {
				if (FTSPClient == null) {
					throw new EElPDFAdvancedPublicKeySecurityHandlerError(721205, "TSP client component not found");
				}
				FTSPClient.HashAlgorithm = FHashAlgorithm;
				// Copies Count bytes of Hash starting at StartIndex.
				SBUtils.__Global.SetLength(ref TsDigest, Count);
				SBUtils.__Global.SBMove(Hash, StartIndex, TsDigest, 0, (TsDigest != null) ? TsDigest.Length : 0);
				res = FTSPClient.Timestamp(TsDigest, out serverResult, out failureInfo, out TsResult);
				// A non-zero result aborts with 721413, and the message carries the server's
				// failure info.
				if (res != 0) {
					throw new EElPDFAdvancedPublicKeySecurityHandlerError(721413, res, 
						"Timestamping failed (failure info is {0})", failureInfo);
				}
				tmpRes = SBUtils.__Global.CloneArray(TsResult);
				return tmpRes;
			}
			// Local signing uses the first certificate with a private key and fails with 721201
			// when there is none.
			if (!AsyncMode && !FRemoteSigningMode) {
				Index = -1;
				if (CertStorage != null) {
					Len = CertStorage.Count - 1;
					i = 0;
					if (i <= Len) {
						Len += 1;
						do {
							if (CertStorage.get_Certificates(i).PrivateKeyExists) {
								Index = i;
								break;
							}
							i += 1;
						}
						while (!(i == Len));
					}
				}
				if (Index == -1) {
					throw new EElPDFAdvancedPublicKeySecurityHandlerError(721201, "No signing certificate found");
				}
				CertValid = true;
			}
			else {
				Index = (FRemoteSigningParams != null) ? FRemoteSigningParams.CertificateIndex : 0;
				// Async mode tolerates an invalid index: CertValid stays false, revocation
				// collection is skipped, and the certificate-less InitiateAsyncSign overload is
				// used.
				CertValid = Index >= 0 && CertStorage != null && Index < CertStorage.Count;
				if (!AsyncMode && FRemoteSigningMode && !CertValid) {
					throw new EElPDFAdvancedPublicKeySecurityHandlerError(721201, "No signing certificate found");
				}
			}
			// Everything below touches only signature 0, so any other signature count is refused
			// with 721411.
			if (FCMS.SignatureCount != 1) {
				throw new EElPDFAdvancedPublicKeySecurityHandlerError(721411, "Exactly one signature is allowed");
			}
			// The Simple strategy collects no revocation data here. Otherwise existing collected
			// data is kept only when ReuseCollectedRevocationInfo is set and the data is
			// non-empty. For example, if a Smart estimate found two CRLs, reuse avoids running the
			// validator a second time.
			if (FSignatureSizeEstimationStrategy != TSBPAdESSignatureSizeEstimationStrategy.psesSimple) {
				if (FCollectedRevocationInfo.IsEmpty() || !FReuseCollectedRevocationInfo) {
					FCollectedRevocationInfo.Clear();
					if (AutoCollectRevocationInfo && CertValid) {
						ValidateChainAndCollectRevocationInfo(CertStorage.get_Certificates(Index));
					}
				}
			}
			// Enhanced puts certificates and CRLs into the CMS sets and OCSP responses into the
			// revocation values, and adds the archival attribute when enabled. Basic uses only the
			// archival attribute.
			if (FPAdESSignatureType == TSBPAdESSignatureType.pastEnhanced) {
				AddRevInfoToCMS(FCollectedRevocationInfo);
				AddRevInfoToCMS(FCustomRevocationInfo);
				if (FIncludeRevocationInfoToAdbeAttribute) {
					AddRevInfoToRevInfoArchival(FCollectedRevocationInfo, FCustomRevocationInfo);
				}
			}
			else if (FPAdESSignatureType == TSBPAdESSignatureType.pastBasic) {
				AddRevInfoToRevInfoArchival(FCollectedRevocationInfo, FCustomRevocationInfo);
			}
			((SBCMS.TElCMSMessage) FCMS).Content.Init(Hash, StartIndex, Count);
			((SBCMS.TElCMSMessage) FCMS).Content.ContentIsHash = true;
			// Just above, the content is set to the digest and flagged ContentIsHash as an already
			// computed hash. The whole signer storage is also attached to the message.
			FCMS.CertStorage = FCertStorage;
			FCMS.get_Signatures(0).DigestAlgorithm = FHashAlgorithm;
			// Option bit 1 sets signing option 128 and fingerprint algorithm 28932.
			if ((1 & FPAdESOptions) == 1) {
				FCMS.get_Signatures(0).SigningOptions = FCMS.get_Signatures(0).SigningOptions | 128;
				FCMS.get_Signatures(0).FingerprintAlgorithm = 28932;
			}
			((SBCMS.TElCMSMessage) FCMS).Detached = true;
			((SBCMS.TElCMSMessage) FCMS).UseUndefSize = (8 & FPAdESOptions) == 8;
			// Local and remote signing finish the signature now, while async mode only prepares
			// it. OnBeforeSign and OnAfterSign fire in both cases, so their handlers see and can
			// adjust FCMS.
			if (!AsyncMode) {
				DoBeforeSign(FCMS);
				if (FRemoteSigningMode) {
					FCMS.get_Signatures(0).SignRemote(
						CertStorage.get_Certificates(Index), 
						RemoteSignCallback, 
						RemoteSigningParams.ExternalHashCalculation, 
						this,
						CertStorage
					);
				}
				else {
					FCMS.get_Signatures(0).Sign(CertStorage.get_Certificates(Index), CertStorage);
				}
				DoAfterSign(FCMS);
			}
			else {
				// Parameters, when given, override the stored async method. Only the PKCS#1 method
				// with a valid certificate passes that certificate; the other overload receives
				// FAsyncSignMethod.
				if (FAsyncSignPars == null) {
					AsyncSignMethod = FAsyncSignMethod;
				}
				else {
					AsyncSignMethod = FAsyncSignPars.AsyncSignMethod;
				}
				DoBeforeSign(FCMS);
				if (CertValid && AsyncSignMethod == SBDC.TSBDCAsyncSignMethod.asmPKCS1) {
					FCMS.get_Signatures(0).InitiateAsyncSign(CertStorage.get_Certificates(Index), CertStorage, 
						FAsyncSignPars, AsyncSignMethod, FAsyncSignData, ref FAsyncState);
				}
				else {
					FCMS.get_Signatures(0).InitiateAsyncSign(FAsyncSignPars, FAsyncSignMethod, 
						FAsyncSignData, ref FAsyncState);
				}
				DoAfterSign(FCMS);
			}
			// A timestamp is added only when signing finished now. A failure is swallowed when
			// FIgnoreTimestampFailure is set, unless DefaultExceptionHandler asks for a rethrow.
			if (!AsyncMode && FTSPClient != null) {
				try {
					FCMS.get_Signatures(0).AddTimestamp(FTSPClient);
				}
				catch (System.Exception S) {
					if (SBUtils.__Global.DefaultExceptionHandler(S)) throw;
					if (!FIgnoreTimestampFailure) {
						throw;
					}
				}
			}
			// Saves the finished CMS, or the async pre-signature, into the buffer that becomes the
			// result.
			HashStream = new System.IO.MemoryStream();
			try {
				((SBCMS.TElCMSMessage) FCMS).Save(HashStream);
				HashStream.Position = 0;
				SBUtils.__Global.SetLength(ref tmpRes, (int) HashStream.Length);
				HashStream.Read(tmpRes, 0, (tmpRes != null) ? tmpRes.Length : 0);
			}
			finally {
				Tmp = HashStream;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				HashStream = (System.IO.MemoryStream) Tmp;
			}
		}
		finally {
			SBUtils.__Global.ReleaseArray(ref TsDigest);
			SBUtils.__Global.ReleaseArray(ref TsResult);
		}
		return tmpRes;
	}
        
	/// <summary>
	/// After the base setup, rejects every signature type other than pstPKCS7SHA1 with 721412.
	/// </summary>
	protected internal override void PreInitializeSigning(SBPDFCore.TElPDFFile F) {
		base.PreInitializeSigning(F);
		if (SignatureType != SBPDFSecurity.TSBPDFPublicKeySignatureType.pstPKCS7SHA1) {
			throw new EElPDFAdvancedPublicKeySecurityHandlerError(721412, 
				"Bad signature type (only PKCS#7/CMS signatures are supported "+
				"by this handler)");
		}
	}
        
	/// <summary>
	/// After the licence checks, remote signing in hash mode bypasses the CMS entirely.
	/// OnRemoteSign receives a copy of the digest, and whatever it writes is returned, or an empty
	/// array when no handler is attached. Every other mode builds the CMS through InternalSignHash.
	/// </summary>
	protected internal override byte[] SignHash(byte[] Hash, int StartIndex, int Count) {
		byte[] tmpRes;

		SBUtils.__Global.CheckLicenseKey(32);
		if (!SBUtils.__Global.SwSPackageIncluded(5)) {
			throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
		}
		SBUtils.__Global.CheckLicenseKey(5);
		if (!SBUtils.__Global.SwSPackageIncluded(1)) {
			throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
		}
		byte[] BufferHash = null;

		if (FRemoteSigningMode && FRemoteSigningParams != null && FRemoteSigningParams.SignatureType == SBPublicKeyCrypto.TSBRemoteSigningMode.smHash) {
			tmpRes = SBUtils.__Global.EmptyArray();
			if (FOnRemoteSign != null) {
				BufferHash = SBUtils.__Global.CloneArray(Hash, StartIndex, Count);
				FOnRemoteSign(this, BufferHash, ref tmpRes);
				SBUtils.__Global.ReleaseArray(ref BufferHash);
			}
		}
		else {
			tmpRes = InternalSignHash(Hash, StartIndex, Count, false);
		}
		return tmpRes;
	}
        
	/// <summary>
	/// Runs the same licence checks as SignHash, then validates.
	/// </summary>
	protected internal override bool ValidateHash(byte[] Hash, int StartIndex, int Count) {
		SBUtils.__Global.CheckLicenseKey(32);
		if (!SBUtils.__Global.SwSPackageIncluded(5)) {
			throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
		}
		SBUtils.__Global.CheckLicenseKey(5);
		if (!SBUtils.__Global.SwSPackageIncluded(1)) {
			throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
		}
		return ValidateHashChecked(Hash, StartIndex, Count);
	}

	/// <summary>What ValidateHash does once the licence is checked.</summary>
	internal bool ValidateHashChecked(byte[] Hash, int StartIndex, int Count) {
		bool tmpRes;
		SBCMS.TElCMSSignature Sig;
		byte[] HashedContent = null;
		byte[] PureHashedContent = null;

		SBPKICommon.TSBCMSSignatureValidity SigValidity;

		try {
			// The result starts as false and the details as unknown, and each early return leaves
			// its reason in FValidationDetails.
			tmpRes = false;
			FValidationDetails = SBPKICommon.TSBCMSAdvancedSignatureValidity.casvUnknown;
			FValidationMessage = "";

			SBUtils.__Global.SetLength(ref HashedContent, 0);
			// Parses FSignature against the digest and records signer IDs and timestamps.
			// FRevocationInfo is then rebuilt from the archival attribute for basic signatures, or
			// from the CMS (plus the attribute when enabled) for the other types.
			LoadCMSChecked(Hash, StartIndex, Count);
			ExtractCertIDs();
			Sig = FCMS.get_Signatures(0);
			FRevocationInfo.Clear();
			if (FPAdESSignatureType == TSBPAdESSignatureType.pastBasic) {
				ExtractRevInfoFromRevInfoArchival(Sig);
			}
			else {
				ExtractRevocationInfoFromCMS();
				if (FIncludeRevocationInfoToAdbeAttribute) {
					ExtractRevInfoFromRevInfoArchival(Sig);
				}
			}
			if (FPAdESSignatureType != TSBPAdESSignatureType.pastDocumentTimestamp) {
				// A bad signing-certificate attribute on an enhanced signature throws 721416
				// unless option bit 16 is set.
				if ((FPAdESSignatureType == TSBPAdESSignatureType.pastEnhanced && !ValidateESSSigningCertificateAttribute()) && (16 & FPAdESOptions) == 0) {
					throw new EElPDFAdvancedPublicKeySecurityHandlerError(721416, 
						"Bad signing certificate attribute");
				}
				// For detached signatures the message-digest attribute must equal the supplied
				// digest; a missing or empty attribute skips the check. Legacy content is compared
				// only below 2048 bytes, and anything larger counts as corrupted.
				if (!FLegacyNonDetachedSig) {
					if (Sig.MessageDigest != null && Sig.MessageDigest.Length > 0) {
						if (!SBUtils.__Global.CompareContent(Sig.MessageDigest, SBUtils.__Global.CloneArray(Hash, StartIndex, Count))) {
							FValidationDetails = SBPKICommon.TSBCMSAdvancedSignatureValidity.casvSignatureCorrupted;
							return tmpRes;
						}
					}
				}
				else if (((SBCMS.TElCMSMessage) FCMS).Content.Size < 2048L) {
					SBUtils.__Global.SetLength(ref PureHashedContent, (int) ((SBCMS.TElCMSMessage) FCMS).Content.Size);
					((SBCMS.TElCMSMessage) FCMS).Content.Read(ref PureHashedContent, 0, (PureHashedContent != null) ? PureHashedContent.Length : 0, 0L);
					if (!SBUtils.__Global.CompareContent(PureHashedContent, SBUtils.__Global.CloneArray(Hash, StartIndex, Count))) {
						FValidationDetails = SBPKICommon.TSBCMSAdvancedSignatureValidity.casvSignatureCorrupted;
						return tmpRes;
					}
				}
				else {
					FValidationDetails = SBPKICommon.TSBCMSAdvancedSignatureValidity.casvSignatureCorrupted;
					return tmpRes;
				}
            }
            else {
                // For document timestamps, the token's hashed data must match the digest in both
                // length and bytes.
                HashedContent = FDocTimestamp.HashedData;
				if (((HashedContent != null) ? HashedContent.Length : 0) != Count || 
					!SBUtils.__Global.CompareMem(HashedContent, 0, Hash, StartIndex, Count)) {
					FValidationDetails = SBPKICommon.TSBCMSAdvancedSignatureValidity.casvSignatureCorrupted;
					return tmpRes;
				}
			}
			// Maps the signature validity to the advanced details. Any other non-valid value
			// leaves the details unknown, and the method still returns false.
			SigValidity = Sig.Validate();
			if (SigValidity != SBPKICommon.TSBCMSSignatureValidity.csvValid) {
				if (SigValidity == SBPKICommon.TSBCMSSignatureValidity.csvSignatureCorrupted) {
					FValidationDetails = SBPKICommon.TSBCMSAdvancedSignatureValidity.casvSignatureCorrupted;
				}
				else if (SigValidity == SBPKICommon.TSBCMSSignatureValidity.csvSignerNotFound) {
					FValidationDetails = SBPKICommon.TSBCMSAdvancedSignatureValidity.casvSignerNotFound;
				}
				else if (SigValidity == SBPKICommon.TSBCMSSignatureValidity.csvGeneralFailure) {
					FValidationDetails = SBPKICommon.TSBCMSAdvancedSignatureValidity.casvFailure;
				}
				return tmpRes;
			}
			// Chain failures do not throw from here. They become casvChainValidationFailed with
			// the exception text as the message, and the result stays false.
			if (FDeepValidation) {
				try {
					ValidateChainAndCollectRevocationInfo(null);
					tmpRes = true;
					FValidationDetails = SBPKICommon.TSBCMSAdvancedSignatureValidity.casvValid;
				}
				catch (System.Exception E) {
					if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
					FValidationDetails = SBPKICommon.TSBCMSAdvancedSignatureValidity.casvChainValidationFailed;
					FValidationMessage = E.Message;
				}
			}
			else {
				tmpRes = true;
				FValidationDetails = SBPKICommon.TSBCMSAdvancedSignatureValidity.casvValid;
			}
		}
		finally {
			SBUtils.__Global.ReleaseArray(ref HashedContent);
			SBUtils.__Global.ReleaseArray(ref PureHashedContent);
		}
		return tmpRes;
	}
        
	/// <summary>
	/// Extends an existing signature without changing its value. It loads the CMS if needed,
	/// reloads DSS data from the document, optionally revalidates to collect fresh data, and
	/// appends whatever is missing to the DSS. It always returns null, and DocumentChanged reports
	/// whether the DSS was written.
	/// </summary>
	protected internal override byte[] UpdateSignature(ref bool SignatureValueChanged, ref bool DocumentChanged) {
		SBPDF.TElPDFPublicKeyRevocationInfo RevInfo;
		object Tmp;

		FPDFFile = FDocument.PDFFile;
		SignatureValueChanged = false;
		DocumentChanged = false;
		if (!FCMSLoaded) {
			// Count 0 opens the CMS without detached content.
			LoadCMS(null, 0, 0);
		}
		FDocument.ReloadRevocationInfoFromDSS();
		if (FAutoCollectRevocationInfo) {
			ValidateChainAndCollectRevocationInfo(null);
		}
		RevInfo = new SBPDF.TElPDFPublicKeyRevocationInfo();
		try {
			PickMissingRevocationInfo(RevInfo);
			if (AppendRevocationInfoToDSS(RevInfo, FCollectedRevocationInfo)) {
				DocumentChanged = true;
			}
		}
		finally {
			Tmp = RevInfo;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			RevInfo = (SBPDF.TElPDFPublicKeyRevocationInfo) Tmp;
		}
		return null;
	}
        
	/// <summary>
	/// After base loading, maps the SubFilter to the type and the legacy flag, then parses the CMS.
	/// An unrecognised SubFilter throws 721197. Document timestamps parse their token first, so
	/// FHashAlgorithm comes from it.
	/// </summary>
	protected internal override void LoadCustomSignatureProps(SBPDFCore.TElPDFDictionary Dict, short SignatureType) {
		base.LoadCustomSignatureProps(Dict, SignatureType);
		if (SBUtils.__Global.CompareStr(FSubfilter, "adbe.pkcs7.detached") == 0) {
			FPAdESSignatureType = TSBPAdESSignatureType.pastBasic;
			FLegacyNonDetachedSig = false;
		}
		else if (SBUtils.__Global.CompareStr(FSubfilter, "adbe.pkcs7.sha1") == 0) {
			FPAdESSignatureType = TSBPAdESSignatureType.pastBasic;
			FLegacyNonDetachedSig = true;
		}
		else if (SBUtils.__Global.CompareStr(FSubfilter, "ETSI.CAdES.detached") == 0) {
			FPAdESSignatureType = TSBPAdESSignatureType.pastEnhanced;
		}
		else if (SBUtils.__Global.CompareStr(FSubfilter, "ETSI.RFC3161") == 0) {
			FPAdESSignatureType = TSBPAdESSignatureType.pastDocumentTimestamp;
			LoadTimestamp();
		}
		else {
			throw new EElPDFAdvancedPublicKeySecurityHandlerError(721197, 
				"Unsupported security handler subfilter ({0})", FSubfilter);
		}
		// reached from Open's body, past its licence check
		LoadCMSChecked(null, 0, 0);
	}
        
	/// <summary>
	/// Only basic and enhanced signatures go through the base handler. Document timestamps get
	/// empty strings and false.
	/// </summary>
	protected internal override bool GetSignatureInfo(ref string Header, ref string SignerInfo, ref string AlgoInfo) {
		bool tmpRes;

		if (PAdESSignatureType == TSBPAdESSignatureType.pastBasic || PAdESSignatureType == TSBPAdESSignatureType.pastEnhanced) {
			tmpRes = base.GetSignatureInfo(ref Header, ref SignerInfo, ref AlgoInfo);
		}
		else {
			Header = "";
			SignerInfo = "";
			AlgoInfo = "";
			tmpRes = false;
		}
		return tmpRes;
	}

	/// <summary>
	/// Checks the licence key, then loads.
	/// </summary>
	protected internal void LoadCMS(byte[] Hash, int StartIndex, int Count) {
		SBUtils.__Global.CheckLicenseKey();
		LoadCMSChecked(Hash, StartIndex, Count);
	}

	/// <summary>What LoadCMS does once the licence is checked (the PKCS#7 load's check).</summary>
	internal void LoadCMSChecked(byte[] Hash, int StartIndex, int Count) {
		SBASN1Tree.TElASN1ConstrainedTag ASN1Tag;
		int Length;
		byte[] Signature = null;
		object Tmp;

		try {
			// LoadFromBufferSingle returns the length of the first ASN.1 element, so the copy
			// drops any bytes that follow it. A result of -1 throws 721415.
			ASN1Tag = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
			try {
				Length = ASN1Tag.LoadFromBufferSingle(FSignature);
				if (Length == -1) {
					throw new SBPDFSecurity.EElPDFPublicKeySecurityHandlerError(721415, "Invalid CMS data");
				}
				SBUtils.__Global.SetLength(ref Signature, Length);
				SBUtils.__Global.SBMove(FSignature, 0, Signature, 0, Length);
			}
			finally {
				Tmp = ASN1Tag;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				ASN1Tag = (SBASN1Tree.TElASN1ConstrainedTag) Tmp;
			}
			MakeStream(Signature, 0, Length, FCMSStream);
			// The digest is given as detached content only when Count > 0 and the signature is
			// neither a document timestamp nor legacy non-detached. LoadCustomSignatureProps
			// passes Count 0, so there the message is opened on its own.
			if (Count > 0 && FPAdESSignatureType != TSBPAdESSignatureType.pastDocumentTimestamp && !(FPAdESSignatureType == TSBPAdESSignatureType.pastBasic && FLegacyNonDetachedSig)) {
				MakeStream(Hash, StartIndex, Count, FCMSDataStream);
				((SBCMS.TElCMSMessage) FCMS).OpenChecked(FCMSStream, FCMSDataStream, 0L, 0L);
				((SBCMS.TElCMSMessage) FCMS).Content.ContentIsHash = true;
			}
			else {
				((SBCMS.TElCMSMessage) FCMS).OpenChecked(FCMSStream, null, 0L, 0L);
			}
			if (FCMS.SignatureCount < 1) {
				throw new EElPDFAdvancedPublicKeySecurityHandlerError(721410, "Signature not found");
			}
			// Document timestamps keep the algorithm set by LoadTimestamp; all other types take it
			// from signature 0.
			if (FPAdESSignatureType != TSBPAdESSignatureType.pastDocumentTimestamp) {
				FHashAlgorithm = FCMS.get_Signatures(0).DigestAlgorithm;
			}
			FCMSLoaded = true;
			// FCMSLoaded is already set when the certificates are copied into FCertificates.
			FCMS.ExtractAllCertificates(FCertificates, true);
		}
		finally {
			SBUtils.__Global.ReleaseArray(ref Signature);
		}
	}
        
	/// <summary>
	/// Trims FSignature to its first ASN.1 element and parses it into FDocTimestamp. Bad ASN.1
	/// throws 721199 and a non-zero parse result throws 721414. FHashAlgorithm is then taken from
	/// the token.
	/// </summary>
	protected internal void LoadTimestamp() {
		SBASN1Tree.TElASN1ConstrainedTag ASN1Tag;
		int Size, res;
		byte[] Result = null;
		object Tmp;

		try {
			ASN1Tag = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
			try {
				Size = ASN1Tag.LoadFromBufferSingle(FSignature);
				if (Size == -1) {
					throw new EElPDFAdvancedPublicKeySecurityHandlerError(721199, "Invalid PKCS#7 data");
				}
			}
			finally {
				Tmp = ASN1Tag;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				ASN1Tag = (SBASN1Tree.TElASN1ConstrainedTag) Tmp;
			}
			SBUtils.__Global.SetLength(ref Result, Size);
			SBUtils.__Global.SBMove(FSignature, 0, Result, 0, Size);
			res = FDocTimestamp.ParseCMSChecked(Result);
            if (res != 0) {
				throw new EElPDFAdvancedPublicKeySecurityHandlerError(721414, res, "Invalid TSP data");
			}
			FHashAlgorithm = FDocTimestamp.HashAlgorithm;
		}
		finally {
		    SBUtils.__Global.ReleaseArray(ref Result);
		}
	}

	/// <summary>
	/// Writes RevInfo's certificates, OCSP responses and CRLs as new indirect streams referenced
	/// from the DSS arrays Certs, OCSPs and CRLs, creating the DSS and the arrays as needed. Option
	/// bit 4 also keeps a VRI entry listing the items found in UsedRevInfo. Returns true whenever
	/// RevInfo is non-empty; otherwise it returns false and leaves the document untouched.
	/// </summary>
	protected internal bool AppendRevocationInfoToDSS(SBPDF.TElPDFPublicKeyRevocationInfo RevInfo,
		SBPDF.TElPDFPublicKeyRevocationInfo UsedRevInfo) {
		SBPDFCore.TElPDFDictionary Cat, DSS, VRI, SigDict;
		SBPDFCore.TElPDFArray Certs = null;
		SBPDFCore.TElPDFArray CRLs = null;
		SBPDFCore.TElPDFArray OCSPs = null;
		SBPDFCore.TElPDFArray Arr;
		SBPDFCore.TElPDFStream Stream;
		int Num = 0;
		int Gen = 0;
		int i, j, Count, Count2;
		int Found;
		byte[] Data = null;
		byte[] OcspData = null;
		bool NeedAdbe;
		bool NewDSS, DSSChanged, NewVRI, AddCert, AddOCSP, AddCRL;
		bool NewArray, AddedNewRefs, UsedRefsAdded;
		string HexHash = null;
		int Bytes;
		SBOCSPClient.TElOCSPResponse Resp;
		object Tmp;
		bool tmpRes;

		NeedAdbe = (4 & FPAdESOptions) == 4;
		try {
			tmpRes = false;
			if (RevInfo.Certificates.Count > 0 || RevInfo.CRLCount > 0 || RevInfo.OCSPResponseCount > 0) {
				Cat = this.GetDocumentCatalog();
				NewDSS = false;
				DSS = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Cat, "DSS", false);
				// A new DSS becomes an indirect object referenced from the catalog, and the
				// catalog's indirect parent is re-registered because its content changed.
				if (DSS == null) {
					DSS = new SBPDFCore.TElPDFDictionary(FPDFFile);
					((SBPDFCore.TElPDFArray) DSS).Render = true;
					NewDSS = true;
					this.CreateIndirectObject(DSS, ref Num, ref Gen);
					Cat.Add(SBUtils.__Global.BytesOfString("DSS"), this.CreateReference(Num, Gen));
					if (Cat.Parent is SBPDFCore.TElPDFIndirect) {
						(Cat.Parent as SBPDFCore.TElPDFIndirect).XrefAdd();
					}
				}
				NewVRI = false;
				AddCert = false;
				AddCRL = false;
				AddOCSP = false;
				if (NeedAdbe) {
					VRI = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(DSS, "VRI", false);
					if (VRI == null) {
						VRI = new SBPDFCore.TElPDFDictionary(FPDFFile);
						((SBPDFCore.TElPDFArray) VRI).Render = true;
						NewVRI = true;
						this.CreateIndirectObject(VRI, ref Num, ref Gen);
						DSS.Add(SBUtils.__Global.BytesOfString("VRI"), this.CreateReference(Num, Gen));
						if (DSS.Parent is SBPDFCore.TElPDFIndirect) {
							(DSS.Parent as SBPDFCore.TElPDFIndirect).XrefAdd();
						}
					}
					// The VRI key is the upper-cased hash string of the raw signature. A newly
					// created signature dictionary is direct, so VRI's indirect parent is
					// re-registered unless VRI itself was just created.
					HexHash = CalculateSigHash();
					SigDict = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(VRI, HexHash, false);
					if (SigDict == null) {
						SigDict = new SBPDFCore.TElPDFDictionary(FPDFFile);
						((SBPDFCore.TElPDFArray) SigDict).Render = true;
						VRI.Add(SBUtils.__Global.BytesOfString(HexHash), SigDict);
						if (VRI.Parent is SBPDFCore.TElPDFIndirect && !NewVRI) {
							(VRI.Parent as SBPDFCore.TElPDFIndirect).XrefAdd();
						}
					}
					// When UsedRevInfo has items of a kind, that array is fetched or created, and
					// AddCert, AddCRL or AddOCSP records the creation. When it has none, the key
					// is removed and the array stays null; references are added only for items
					// found in UsedRevInfo, so a null array is never written to.
					if (UsedRevInfo.Certificates.Count > 0) {
						Certs = SBPDFCore.__Global.GetArrayObjectFromDictionary(SigDict, "Cert", false);
						if (Certs == null) {
							Certs = new SBPDFCore.TElPDFArray(FPDFFile);
							Certs.Render = true;
							SigDict.Add(SBUtils.__Global.BytesOfString("Cert"), Certs);
							if (SigDict.Parent is SBPDFCore.TElPDFIndirect) {
								(SigDict.Parent as SBPDFCore.TElPDFIndirect).XrefAdd();
							}
							AddCert = true;
						}
					}
					else {
						SigDict.RemoveItemByName("Cert");
						Certs = null;
					}
					if (UsedRevInfo.CRLCount > 0) {
						CRLs = SBPDFCore.__Global.GetArrayObjectFromDictionary(SigDict, "CRL", false);
						if (CRLs == null) {
							CRLs = new SBPDFCore.TElPDFArray(FPDFFile);
							CRLs.Render = true;
							SigDict.Add(SBUtils.__Global.BytesOfString("CRL"), CRLs);
							if (SigDict.Parent is SBPDFCore.TElPDFIndirect) {
								(SigDict.Parent as SBPDFCore.TElPDFIndirect).XrefAdd();
							}
							AddCRL = true;
						}
					}
					else {
						SigDict.RemoveItemByName("CRL");
						CRLs = null;
					}
					if (UsedRevInfo.OCSPResponseCount > 0) {
						OCSPs = SBPDFCore.__Global.GetArrayObjectFromDictionary(SigDict, "OCSP", false);
						if (OCSPs == null) {
							OCSPs = new SBPDFCore.TElPDFArray(FPDFFile);
							OCSPs.Render = true;
							SigDict.Add(SBUtils.__Global.BytesOfString("OCSP"), OCSPs);
							if (SigDict.Parent is SBPDFCore.TElPDFIndirect) {
								(SigDict.Parent as SBPDFCore.TElPDFIndirect).XrefAdd();
							}
							AddOCSP = true;
						}
					}
					else {
						SigDict.RemoveItemByName("OCSP");
						OCSPs = null;
					}
				}
				else {
					SigDict = null;
					VRI = null;
				}
				DSSChanged = false;
				if (RevInfo.Certificates.Count > 0) {
					NewArray = false;
					AddedNewRefs = false;
					Arr = SBPDFCore.__Global.GetArrayObjectFromDictionary(DSS, "Certs", false);
					if (Arr == null) {
						Arr = new SBPDFCore.TElPDFArray(FPDFFile);
						Arr.Render = true;
						DSS.Add(SBUtils.__Global.BytesOfString("Certs"), Arr);
						DSSChanged = true;
						NewArray = true;
					}
					UsedRefsAdded = false;
					Count = RevInfo.Certificates.Count - 1;
					i = 0;
					if (i <= Count) {
						Count += 1;
						do {
							Stream = SBPDFCore.__Global.CreateStream(FPDFFile);
							((SBPDFCore.TElPDFArray) Stream.Dict).Render = true;
							Bytes = 0;
							// The first SaveToBuffer call reports the needed size in Bytes, and
							// the second fills the resized buffer.
							RevInfo.Certificates.get_Certificates(i).SaveToBuffer(ref Data, ref Bytes);
							SBUtils.__Global.SetLength(ref Data, Bytes);
							RevInfo.Certificates.get_Certificates(i).SaveToBuffer(ref Data, ref Bytes);
							SBUtils.__Global.SetLength(ref Data, Bytes);
							Stream.Stream = Data;
							// Option bit 32 compresses each new stream.
							if ((32 & FPAdESOptions) == 32) {
								SBPDFCore.__Global.CompressStream(Stream, false);
							}
							this.CreateIndirectObject(Stream, ref Num, ref Gen);
							Arr.Add(this.CreateReference(Num, Gen));
							AddedNewRefs = true;
							if (NeedAdbe) {
								// A reference also goes into the VRI Cert array, but only when the
								// same certificate is in UsedRevInfo.
								Found = UsedRevInfo.Certificates.IndexOf(RevInfo.Certificates.get_Certificates(i));
								if (Found >= 0) {
									Certs.Add(this.CreateReference(Num, Gen));
									UsedRefsAdded = true;
								}
							}
							i += 1;
						}
						while (!(i == Count));
					}
					// An existing array that gained references has its enclosing indirect object
					// re-registered, while new arrays are covered by the DSS update at the end.
					// The VRI array is handled the same way, only when it existed before this
					// call.
					if (!NewArray && AddedNewRefs) {
						UpdateDSSArray(Arr);
					}
					if ((NeedAdbe && !AddCert) && UsedRefsAdded) {
						UpdateDSSArray(Certs);
					}
				}
				if (RevInfo.OCSPResponseCount > 0) {
					NewArray = false;
					AddedNewRefs = false;
					Arr = SBPDFCore.__Global.GetArrayObjectFromDictionary(DSS, "OCSPs", false);
					if (Arr == null) {
						Arr = new SBPDFCore.TElPDFArray(FPDFFile);
						Arr.Render = true;
						DSS.Add(SBUtils.__Global.BytesOfString("OCSPs"), Arr);
						DSSChanged = true;
						NewArray = true;
					}
					UsedRefsAdded = false;
					Count = RevInfo.OCSPResponseCount - 1;
					i = 0;
					if (i <= Count) {
						Count += 1;
						do {
							// Each OCSP response is reparsed and saved in full form. When parsing
							// fails, the original bytes are stored unchanged.
							try {
								Resp = new SBOCSPClient.TElOCSPResponse();
								try {
									Resp.Load(RevInfo.get_OCSPResponses(i), 0, (RevInfo.get_OCSPResponses(i) != null) ? RevInfo.get_OCSPResponses(i).Length : 0);
									Bytes = 0;
									Resp.SaveFull(ref OcspData, 0, ref Bytes);
									SBUtils.__Global.SetLength(ref OcspData, Bytes);
									Resp.SaveFull(ref OcspData, 0, ref Bytes);
									SBUtils.__Global.SetLength(ref OcspData, Bytes);
								}
								finally {
									Tmp = Resp;
									SBUtils.__Global.FreeAndNil(ref Tmp);
									Resp = (SBOCSPClient.TElOCSPResponse) Tmp;
								}
							}
							catch (System.Exception) {
								OcspData = SBUtils.__Global.CloneArray(RevInfo.get_OCSPResponses(i));
							}
							Stream = SBPDFCore.__Global.CreateStream(FPDFFile);
							((SBPDFCore.TElPDFArray) Stream.Dict).Render = true;
							Stream.Stream = OcspData;
							if ((32 & FPAdESOptions) == 32) {
								SBPDFCore.__Global.CompressStream(Stream, false);
							}
							this.CreateIndirectObject(Stream, ref Num, ref Gen);
							Arr.Add(this.CreateReference(Num, Gen));
							AddedNewRefs = true;
							if (NeedAdbe) {
								j = 0;
								Count2 = UsedRevInfo.OCSPResponseCount - 1;
								if (j <= Count2) {
									Count2 += 1;
									do {
										// VRI membership for OCSP responses is an exact byte match
										// against UsedRevInfo; CRLs use SameCRL.
										if (SBUtils.__Global.CompareMem(UsedRevInfo.get_OCSPResponses(j), RevInfo.get_OCSPResponses(i))) {
											OCSPs.Add(this.CreateReference(Num, Gen));
											UsedRefsAdded = true;
											break;
										}
										j += 1;
									}
									while (!(j == Count2));
								}
							}
							i += 1;
						}
						while (!(i == Count));
					}
					if (!NewArray && AddedNewRefs) {
						UpdateDSSArray(Arr);
					}
					if ((NeedAdbe && !AddOCSP) && UsedRefsAdded) {
						UpdateDSSArray(OCSPs);
					}
				}
				if (RevInfo.CRLCount > 0) {
					NewArray = false;
					AddedNewRefs = false;
					Arr = SBPDFCore.__Global.GetArrayObjectFromDictionary(DSS, "CRLs", false);
					if (Arr == null) {
						Arr = new SBPDFCore.TElPDFArray(FPDFFile);
						Arr.Render = true;
						DSS.Add(SBUtils.__Global.BytesOfString("CRLs"), Arr);
						DSSChanged = true;
						NewArray = true;
					}
					UsedRefsAdded = false;
					Count = RevInfo.CRLCount - 1;
					i = 0;
					if (i <= Count) {
						Count += 1;
						do {
							Stream = SBPDFCore.__Global.CreateStream(FPDFFile);
							((SBPDFCore.TElPDFArray) Stream.Dict).Render = true;
							Bytes = 0;
							RevInfo.get_CRLs(i).SaveToBuffer(ref Data, ref Bytes);
							SBUtils.__Global.SetLength(ref Data, Bytes);
							RevInfo.get_CRLs(i).SaveToBuffer(ref Data, ref Bytes);
							SBUtils.__Global.SetLength(ref Data, Bytes);
							Stream.Stream = Data;
							if ((32 & FPAdESOptions) == 32) {
								SBPDFCore.__Global.CompressStream(Stream, false);
							}
							this.CreateIndirectObject(Stream, ref Num, ref Gen);
							Arr.Add(this.CreateReference(Num, Gen));
							AddedNewRefs = true;
							if (NeedAdbe) {
								j = 0;
								Count2 = UsedRevInfo.CRLCount - 1;
								if (j <= Count2) {
									Count2 += 1;
									do {
										if (UsedRevInfo.get_CRLs(j).SameCRL(RevInfo.get_CRLs(i), true)) {
											CRLs.Add(this.CreateReference(Num, Gen));
											UsedRefsAdded = true;
											break;
										}
										j += 1;
									}
									while (!(j == Count2));
								}
							}
							i += 1;
						}
						while (!(i == Count));
					}
					if (!NewArray && AddedNewRefs) {
						UpdateDSSArray(Arr);
					}
					if ((NeedAdbe && !AddCRL) && UsedRefsAdded) {
						UpdateDSSArray(CRLs);
					}
				}
				// New arrays change the DSS itself, so the DSS is re-registered unless it was
				// created in this call.
				if (!NewDSS && DSSChanged && DSS.Parent is SBPDFCore.TElPDFIndirect) {
					(DSS.Parent as SBPDFCore.TElPDFIndirect).XrefAdd();
				}
				tmpRes = true;
			}
		}
		finally {
			SBUtils.__Global.ReleaseArray(ref Data);
			SBUtils.__Global.ReleaseString(ref HexHash);
		}
		return tmpRes;
	}
        
	/// <summary>
	/// Fills DestRevInfo with items not already stored. Collected certificates must be missing from
	/// both the CMS and the DSS. Custom certificates must be missing from the DSS and from
	/// DestRevInfo, and OCSP responses and CRLs are checked the same way against the DSS. Option
	/// bit 2 lets every collected item through. For example, a collected CRL already in the DSS is
	/// skipped unless bit 2 is set.
	/// </summary>
	protected internal void PickMissingRevocationInfo(SBPDF.TElPDFPublicKeyRevocationInfo DestRevInfo) {
		SBPDF.TElPDFPublicKeyRevocationInfo CurInfo = DSSRevocationInfo;
		DestRevInfo.Clear();
		int i, Index, Count;
		bool IncludeAlways = (2 & PAdESOptions) == 2;

		Count = FCollectedRevocationInfo.Certificates.Count - 1;
		i = 0;
		if (i <= Count) {
			Count += 1;
			do {
				if ((FCMS.Certificates.IndexOf(FCollectedRevocationInfo.Certificates.get_Certificates(i)) < 0 && CurInfo.Certificates.IndexOf(FCollectedRevocationInfo.Certificates.get_Certificates(i)) < 0) || IncludeAlways) {
					DestRevInfo.Certificates.Add(FCollectedRevocationInfo.Certificates.get_Certificates(i), true);
				}
				i++;
			} while(!(i == Count));
		}
		Count = FCustomRevocationInfo.Certificates.Count - 1;
		i = 0;
		if (i <= Count) {
			Count += 1;
			do {
				if (CurInfo.Certificates.IndexOf(FCustomRevocationInfo.Certificates.get_Certificates(i)) < 0 && DestRevInfo.Certificates.IndexOf(FCustomRevocationInfo.Certificates.get_Certificates(i)) < 0) {
					DestRevInfo.Certificates.Add(FCustomRevocationInfo.Certificates.get_Certificates(i), true);
				}
				i++;
			} while(!(i == Count));
		}
		Count = FCollectedRevocationInfo.OCSPResponseCount - 1;
		i = 0;
		if (i <= Count) {
			Count += 1;
			do {
				if (!CurInfo.ContainsOCSPResponse(FCollectedRevocationInfo.get_OCSPResponses(i)) || IncludeAlways) {
					Index = DestRevInfo.AddOCSPResponse();
					DestRevInfo.set_OCSPResponses(Index, FCollectedRevocationInfo.get_OCSPResponses(i));
				}
				i++;
			} while(!(i == Count));
		}
		Count = FCustomRevocationInfo.OCSPResponseCount - 1;
		i = 0;
		if (i <= Count) {
			Count += 1;
			do {
				if (!CurInfo.ContainsOCSPResponse(FCustomRevocationInfo.get_OCSPResponses(i)) && !DestRevInfo.ContainsOCSPResponse(FCustomRevocationInfo.get_OCSPResponses(i))) {
					Index = DestRevInfo.AddOCSPResponse();
					DestRevInfo.set_OCSPResponses(Index, FCustomRevocationInfo.get_OCSPResponses(i));
				}
				i++;
			} while(!(i == Count));
		}
		Count = FCollectedRevocationInfo.CRLCount - 1;
		i = 0;
		if (i <= Count) {
			Count += 1;
			do {
				if (!CurInfo.ContainsCRL(FCollectedRevocationInfo.get_CRLs(i)) || IncludeAlways) {
					Index = DestRevInfo.AddCRL();
					DestRevInfo.get_CRLs(Index).Assign(FCollectedRevocationInfo.get_CRLs(i));
				}
				i++;
			} while(!(i == Count));
		}
		Count = FCustomRevocationInfo.CRLCount - 1;
		i = 0;
		if (i <= Count) {
			Count += 1;
			do {
				if (!CurInfo.ContainsCRL(FCustomRevocationInfo.get_CRLs(i)) && !DestRevInfo.ContainsCRL(FCustomRevocationInfo.get_CRLs(i))) {
					Index = DestRevInfo.AddCRL();
					DestRevInfo.get_CRLs(Index).Assign(FCustomRevocationInfo.get_CRLs(i));
				}
				i++;
			} while(!(i == Count));
		}
	}

	/// <summary>
	/// Clears the collected set and validates each relevant certificate, merging what the validator
	/// used. That is the given certificate if any, the CMS signer's certificate, the signer of each
	/// timestamp on signature 0 (found in that timestamp's certificates), and each countersigner.
	/// Nothing happens when FCMS has no signature.
	/// </summary>
	protected internal void ValidateChainAndCollectRevocationInfo(SBX509.TElX509Certificate SigningCert) {
		int i, j;
		SBX509.TElX509Certificate Cert;
		FCollectedRevocationInfo.Clear();
		if (FCMS.SignatureCount < 1) {
			return;
		}
		if (SigningCert != null) {
			ValidateSigCertAndCollectCRLs(FCMS, SigningCert);
		}
		Cert = GetSigningCertificate(FCMS.get_Signatures(0), FCMS.Certificates);
		if (Cert != null) {
			ValidateSigCertAndCollectCRLs(FCMS, Cert);
		}
		i = 0;
		j = FCMS.get_Signatures(0).TimestampCount - 1;
		if (i <= j) {
			j += 1;
			do {
				if (FCMS.get_Signatures(0).get_Timestamps(i).SignatureCount > 0) {
					Cert = GetSigningCertificate(FCMS.get_Signatures(0).get_Timestamps(i)[0], FCMS.get_Signatures(0).get_Timestamps(i).Certificates);
					if (Cert != null) {
						ValidateSigCertAndCollectCRLs(FCMS, Cert);
					}
				}
				i = i + 1;
			}
			while(!(i == j));
		}
		i = 0;
		j = FCMS.get_Signatures(0).CountersignatureCount - 1;
		if (i <= j) {
			j += 1;
			do {
				Cert = GetSigningCertificate(FCMS.get_Signatures(0)[i], FCMS.Certificates);
				if (Cert != null) {
					ValidateSigCertAndCollectCRLs(FCMS, Cert);
				}
				i = i + 1;
			}
			while(!(i == j));
		}
	}
        
	/// <summary>
	/// Raises OnBeforeSign with the message about to be signed, when a handler is attached.
	/// </summary>
	protected internal void DoBeforeSign(SBCMS.TElSignedCMSMessage CMS) {
		if (FOnBeforeSign != null) {
			FOnBeforeSign(this, CMS);
		}
	}

	/// <summary>
	/// Raises OnAfterSign once signing or async preparation has run, when a handler is attached.
	/// </summary>
	protected internal void DoAfterSign(SBCMS.TElSignedCMSMessage CMS) {
		if (FOnAfterSign != null) {
			FOnAfterSign(this, CMS);
		}
	}

	/// <summary>
	/// Lets OnCertValidatorPrepared swap the validator. If the handler returns a different
	/// instance, the original is freed, the new one replaces it, and ReleaseObject turns false so
	/// the caller does not free an object the handler supplied. Otherwise ReleaseObject stays true.
	/// </summary>
	protected internal void DoCertValidatorPrepared(ref SBCertValidator.TElX509CertificateValidator CertValidator,
		SBX509.TElX509Certificate Cert, ref bool ReleaseObject) {
		ReleaseObject = true;
		SBCertValidator.TElX509CertificateValidator CV;
		object Tmp;
		CV = CertValidator;
		if (FOnCertValidatorPrepared != null) {
			FOnCertValidatorPrepared(this, ref CV, Cert);
			if (!object.ReferenceEquals(CV, CertValidator)) {
				Tmp = CertValidator;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				CertValidator = (SBCertValidator.TElX509CertificateValidator) Tmp;
				CertValidator = CV;
				ReleaseObject = false;
			}
		}
	}
        
	/// <summary>
	/// Reports the final validity and reason to OnCertValidatorFinished, when a handler is
	/// attached.
	/// </summary>
	protected internal void DoCertValidatorFinished(SBCertValidator.TElX509CertificateValidator CertValidator,
		SBX509.TElX509Certificate Cert, SBX509.TSBCertificateValidity Validity, int Reason) {
		if (FOnCertValidatorFinished != null) {
			FOnCertValidatorFinished(this, CertValidator, Cert, Validity, Reason);
		}
	}

	/// <summary>
	/// Searches Certs for the certificate matching the signer's issuer name and serial number,
	/// using lookup criteria 1025 and options 3. Returns null when nothing matches. The returned
	/// object still belongs to Certs.
	/// </summary>
	protected internal SBX509.TElX509Certificate GetSigningCertificate(SBCMS.TElCMSSignature Sig, SBCustomCertStorage.TElCustomCertStorage Certs) {
		SBCustomCertStorage.TElCertificateLookup Lookup;
		int Index;
		SBX509.TElX509Certificate tmpRes = null;
		object Tmp;

		Lookup = new SBCustomCertStorage.TElCertificateLookup(null);
		try {
			Lookup.Criteria = 1025;
			Lookup.IssuerRDN.Assign(Sig.Signer.Issuer);
			Lookup.SerialNumber = SBUtils.__Global.CloneArray(Sig.Signer.SerialNumber);
			Lookup.Options = 3;
			Index = Certs.FindFirst(Lookup);
			if (Index >= 0) {
				tmpRes = Certs.get_Certificates(Index);
			}
		}
		finally {
			Tmp = Lookup;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			Lookup = (SBCustomCertStorage.TElCertificateLookup) Tmp;
		}
		return tmpRes;
	}
	
	/// <summary>
	/// Adapter for SignRemote that forwards the hash to OnRemoteSign and always reports success.
	/// With no handler attached, SignedHash stays as it was passed in.
	/// </summary>
	protected internal bool RemoteSignCallback(object Sender, object Param, byte[] Hash, ref byte[] SignedHash) {
		if (FOnRemoteSign != null) {
			FOnRemoteSign(this, Hash, ref SignedHash);
		}
		return true;
	}

	/// <summary>
	/// Creates the parameters object on first access, so callers never get null.
	/// </summary>
	protected internal SBPublicKeyCrypto.TElRemoteSigningParams GetRemoteSigningParams() {
		if (FRemoteSigningParams == null) {
			FRemoteSigningParams = new SBPublicKeyCrypto.TElRemoteSigningParams();
		}
		return FRemoteSigningParams;
	}
	
	/// <summary>
	/// Going through RemoteSigningParams creates the parameters object if it is missing.
	/// </summary>
	protected internal int GetRemoteSigningCertIndex() {
		return RemoteSigningParams.CertificateIndex;
	}
	
	protected internal void SetRemoteSigningCertIndex(int Value) {
		RemoteSigningParams.CertificateIndex = Value;
	}
	#endregion

	#region Local private methods
	
	/// <summary>
	/// Creates or updates the named entry in the Extensions dictionary, storing BaseVersion as a
	/// name and ExtensionLevel as a number. When the entry exists and SkipIfExists is set, nothing
	/// changes. An existing value of the expected object type is overwritten in place, otherwise a
	/// new item is added. Only a newly created entry is inserted into Exts.
	/// </summary>
	private void AddExtension(string ExtName, string BaseVersion, int ExtensionLevel, bool SkipIfExists, SBPDFCore.TElPDFDictionary Exts, ref SBPDFCore.TElPDFObject Obj) {
		SBPDFCore.TElPDFDictionary Ext = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(Exts, ExtName, false);
		if (Ext != null && SkipIfExists)  {
			return;
		}
		bool NewExt = false;
		if (Ext == null)  {
			Ext = new SBPDFCore.TElPDFDictionary(FPDFFile);
			((SBPDFCore.TElPDFArray)Ext).Render = true;
			NewExt = true;
		}
		Obj = Ext.GetItemByName(SBUtils.__Global.BytesOfString("BaseVersion"));
		if (Obj != null && Obj is SBPDFCore.TElPDFName) {
			(Obj as SBPDFCore.TElPDFName).Name = BaseVersion;
		}
		else {
			SBPDFCore.__Global.AddNameObjectToDictionary(Ext, "BaseVersion", BaseVersion);
		}
		Obj = Ext.GetItemByName(SBUtils.__Global.BytesOfString("ExtensionLevel"));
		if (Obj != null && Obj is SBPDFCore.TElPDFReal)  {
			(Obj as SBPDFCore.TElPDFReal).IntValue = ExtensionLevel;
		}
		else  {
			SBPDFCore.__Global.AddIntObjectToDictionary(Ext, "ExtensionLevel", ExtensionLevel);
		}
		if (NewExt)  {
			Exts.Add(ExtName, Ext);
		}
	}

	/// <summary>
	/// Appends certificates to the CMS certificate set, CRLs to its CRL set, and OCSP responses,
	/// loaded into new entries, to signature 0's revocation values. The revocation values are
	/// marked included only when at least one response exists. Called for the collected and the
	/// custom set, so both accumulate.
	/// </summary>
	private void AddRevInfoToCMS(SBPDF.TElPDFPublicKeyRevocationInfo RevInfo) {
		byte[] OcspData = null;
		int i, j, Count;

		try {
			SBUtils.__Global.SetLength(ref OcspData, 0);
			Count = RevInfo.Certificates.Count - 1;
			i = 0;
			if (i <= Count) {
				Count += 1;
				do {
					FCMS.Certificates.Add(RevInfo.Certificates.get_Certificates(i), false);
					i++;
				} while(!(i == Count));
			}
			Count = RevInfo.CRLCount - 1;
			i = 0;
			if (i <= Count) {
				Count += 1;
				do {
					FCMS.CRLs.Add(RevInfo.get_CRLs(i));
					i++;
				} while(!(i == Count));
			}
			if (RevInfo.OCSPResponseCount > 0) {
				((SBCMS.TElCMSProperty) FCMS.get_Signatures(0).RevocationValues).Included = true;
				Count = RevInfo.OCSPResponseCount - 1;
				i = 0;
				if (i <= Count) {
					Count += 1;
					do {
						j = FCMS.get_Signatures(0).RevocationValues.AddOCSPResponse();
						OcspData = RevInfo.get_OCSPResponses(i);
						FCMS.get_Signatures(0).RevocationValues.get_OCSPResponses(j).Load(OcspData, 0, (OcspData != null) ? OcspData.Length : 0);
						i++;
					} while(!(i == Count));
				}
			}
		}
		finally {
			SBUtils.__Global.ReleaseArray(ref OcspData);
		}
	}

	/// <summary>
	/// Returns the response re-encoded by SaveFull after parsing. On any failure it returns a copy
	/// of the input instead, so responses that cannot be parsed are still archived.
	/// </summary>
	private byte[] CleanOcspResponse(byte[] OcspData) {
		SBOCSPClient.TElOCSPResponse Resp;
		int Bytes;
		byte[] tmpRes;
		object Tmp;

		try {
			Resp = new SBOCSPClient.TElOCSPResponse();
			try {
				Resp.Load(OcspData, 0, (OcspData != null) ? OcspData.Length : 0);
				tmpRes = SBUtils.__Global.EmptyArray();
				Bytes = 0;
				Resp.SaveFull(ref tmpRes, 0, ref Bytes);
				SBUtils.__Global.SetLength(ref tmpRes, Bytes);
				Resp.SaveFull(ref tmpRes, 0, ref Bytes);
				SBUtils.__Global.SetLength(ref tmpRes, Bytes);
			}
			finally {
				Tmp = Resp;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				Resp = (SBOCSPClient.TElOCSPResponse) Tmp;
			}
		}
		catch (System.Exception) {
			tmpRes = SBUtils.__Global.CloneArray(OcspData);
		}
		return tmpRes;
	}
	
	/// <summary>
	/// Builds one DER SEQUENCE covering both sets together. Tag [0] holds a SEQUENCE of CRLs, [1] a
	/// SEQUENCE of OCSP responses, and [2] a SEQUENCE of (OID, OCTET STRING) pairs from OtherInfo,
	/// each present only when non-empty. The result is appended to signature 0 as a custom signed
	/// attribute under the archival OID. Certificates alone never produce the attribute.
	/// </summary>
	private void AddRevInfoToRevInfoArchival(SBPDF.TElPDFPublicKeyRevocationInfo RevInfoA, SBPDF.TElPDFPublicKeyRevocationInfo RevInfoB) {
		SBASN1Tree.TElASN1ConstrainedTag Root, RevInfoTag, Tag;
		SBASN1Tree.TElASN1SimpleTag Tag2;
		byte[] CRLs = null;
		int Length, i, Count;
		object Tmp;

		try {
			if (RevInfoA.CRLCount <= 0 && RevInfoA.OCSPResponseCount <= 0 && RevInfoA.OtherInfo.Count <= 0 && RevInfoB.CRLCount <= 0 && RevInfoB.OCSPResponseCount <= 0 && RevInfoB.OtherInfo.Count <= 0) {
				return;
			}
			Root = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
			try {
				Root.TagId = 48;
				if ((RevInfoA.CRLCount > 0 || RevInfoB.CRLCount > 0))
				{
					RevInfoTag = Root.GetField(Root.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
					RevInfoTag.TagId = 0xA0;
					RevInfoTag = RevInfoTag.GetField(RevInfoTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag;
					RevInfoTag.TagId = 48;
					Count = RevInfoA.CRLCount - 1;
					i = 0;
					if (i <= Count) {
						Count += 1;
						do {
							Length = 0;
							RevInfoA.get_CRLs(i).SaveToBuffer(ref CRLs, ref Length);
							SBUtils.__Global.SetLength(ref CRLs, Length);
							// A CRL whose second save returns non-zero is left out. WriteHeader
							// false embeds the already encoded CRL bytes as they are.
							if (RevInfoA.get_CRLs(i).SaveToBuffer(ref CRLs, ref Length) == 0)
							{
								SBUtils.__Global.SetLength(ref CRLs, Length);
								Tag2 = RevInfoTag.GetField(RevInfoTag.AddField(false))  as SBASN1Tree.TElASN1SimpleTag;
								Tag2.WriteHeader = false;
								Tag2.Content = SBUtils.__Global.CloneArray(CRLs);
							}
							i++;
						} while(!(i == Count));
					}
					Count = RevInfoB.CRLCount - 1;
					i = 0;
					if (i <= Count) {
						Count += 1;
						do {
							Length = 0;
							RevInfoB.get_CRLs(i).SaveToBuffer(ref CRLs, ref Length);
							SBUtils.__Global.SetLength(ref CRLs, Length);
							if (RevInfoB.get_CRLs(i).SaveToBuffer(ref CRLs, ref Length) == 0)
							{
								SBUtils.__Global.SetLength(ref CRLs, Length);
								Tag2 = RevInfoTag.GetField(RevInfoTag.AddField(false))  as SBASN1Tree.TElASN1SimpleTag;
								Tag2.WriteHeader = false;
								Tag2.Content = SBUtils.__Global.CloneArray(CRLs);
							}
							i++;
						} while(!(i == Count));
					}
				}
				if ((RevInfoA.OCSPResponseCount > 0 || RevInfoB.OCSPResponseCount > 0))
				{
					RevInfoTag = Root.GetField(Root.AddField(true))  as SBASN1Tree.TElASN1ConstrainedTag;
					RevInfoTag.TagId = 0xA1;
					RevInfoTag = RevInfoTag.GetField(RevInfoTag.AddField(true))  as SBASN1Tree.TElASN1ConstrainedTag;
					RevInfoTag.TagId = 48;
					Count = RevInfoA.OCSPResponseCount - 1;
					i = 0;
					if (i <= Count) {
						Count += 1;
						do {
							Tag2 = RevInfoTag.GetField(RevInfoTag.AddField(false))  as SBASN1Tree.TElASN1SimpleTag;
							Tag2.WriteHeader = false;
							Tag2.Content = CleanOcspResponse(RevInfoA.get_OCSPResponses(i));
							i++;
						} while(!(i == Count));
					}
					Count = RevInfoB.OCSPResponseCount - 1;
					i = 0;
					if (i <= Count) {
						Count += 1;
						do {
							Tag2 = RevInfoTag.GetField(RevInfoTag.AddField(false))  as SBASN1Tree.TElASN1SimpleTag;
							Tag2.WriteHeader = false;
							Tag2.Content = CleanOcspResponse(RevInfoB.get_OCSPResponses(i));
							i++;
						} while(!(i == Count));
					}
				}
				if ((RevInfoA.OtherInfo.Count > 0 || RevInfoB.OtherInfo.Count > 0))
				{
					RevInfoTag = Root.GetField(Root.AddField(true))  as SBASN1Tree.TElASN1ConstrainedTag;
					RevInfoTag.TagId = 0xA2;
					RevInfoTag = RevInfoTag.GetField(RevInfoTag.AddField(true))  as SBASN1Tree.TElASN1ConstrainedTag;
					RevInfoTag.TagId = 48;
					Count = RevInfoA.OtherInfo.Count - 1;
					i = 0;
					if (i <= Count) {
						Count += 1;
						do {
							Tag = RevInfoTag.GetField(RevInfoTag.AddField(true))  as SBASN1Tree.TElASN1ConstrainedTag;
							Tag.TagId = 48;
							Tag2 = Tag.GetField(Tag.AddField(false))  as SBASN1Tree.TElASN1SimpleTag;
							Tag2.TagId = 6;
							Tag2.Content = RevInfoA.OtherInfo.get_OIDs(i);
							Tag2 = Tag.GetField(Tag.AddField(false))  as SBASN1Tree.TElASN1SimpleTag;
							Tag2.TagId = 4;
							Tag2.Content = RevInfoA.OtherInfo.get_Values(i);
							i++;
						} while(!(i == Count));
					}
					Count = RevInfoB.OtherInfo.Count - 1;
					i = 0;
					if (i <= Count) {
						Count += 1;
						do {
							Tag = RevInfoTag.GetField(RevInfoTag.AddField(true))  as SBASN1Tree.TElASN1ConstrainedTag;
							Tag.TagId = 48;
							Tag2 = Tag.GetField(Tag.AddField(false))  as SBASN1Tree.TElASN1SimpleTag;
							Tag2.TagId = 6;
							Tag2.Content = RevInfoB.OtherInfo.get_OIDs(i);
							Tag2 = Tag.GetField(Tag.AddField(false))  as SBASN1Tree.TElASN1SimpleTag;
							Tag2.TagId = 4;
							Tag2.Content = RevInfoB.OtherInfo.get_Values(i);
							i++;
						} while(!(i == Count));
					}
				}
				// The finished tree is encoded into the reused CRLs buffer with the same
				// size-then-fill double save.
				Length = 0;
				Root.SaveToBuffer(ref CRLs, ref Length);
				SBUtils.__Global.SetLength(ref CRLs, Length);
				Root.SaveToBuffer(ref CRLs, ref Length);
				SBUtils.__Global.SetLength(ref CRLs, Length);
			}
			finally {
				Tmp = Root;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				Root = (SBASN1Tree.TElASN1ConstrainedTag) Tmp;
			}
			// Grows the custom signed attribute list by one and fills the new last slot.
			i = FCMS.get_Signatures(0).CustomSignedAttributes.Count;
			FCMS.get_Signatures(0).CustomSignedAttributes.Count = i + 1;
			FCMS.get_Signatures(0).CustomSignedAttributes.set_Attributes(i, SBPDFSecurity.__Global.SB_OID_ADBE_REVOCATION_INFO_ARCHIVAL);
			FCMS.get_Signatures(0).CustomSignedAttributes.get_Values(i).Add(CRLs);
		}
		finally {
			SBUtils.__Global.ReleaseArray(ref CRLs);
		}
	}

	/// <summary>
	/// Replaces the stream's contents with Buffer[StartIndex..StartIndex+Size) and rewinds it so it
	/// can be read.
	/// </summary>
	private void MakeStream(byte[] Buffer, int StartIndex, int Size, System.IO.MemoryStream Stream) {
		Stream.SetLength(0L);
		Stream.Write(Buffer, StartIndex, Size);
		Stream.Position = 0L;
	}
	
	/// <summary>
	/// Checks the first certificate ID in the signing-certificate attribute against the real signer
	/// certificate. If the ID carries issuer data, the serial number and its first directory-name
	/// issuer must match. The certificate's DER is then hashed with the ID's algorithm and compared
	/// with the stored hash. Returns false when the signer certificate is missing or the attribute
	/// has no IDs.
	/// </summary>
	private bool ValidateESSSigningCertificateAttribute() {
		SBX509.TElX509Certificate Cert1;
		SBCMS.TElCMSSignerIdentifier SignIdObject;
		SBHashFunction.TElHashFunction Hash;
		byte[] HashResult = null;
		int Index;
		bool tmpRes;
		object Tmp;

		try {
			tmpRes = false;
			Cert1 = GetSigningCertificate(FCMS.get_Signatures(0), FCMS.Certificates);
			if (Cert1 != null && FCMS.get_Signatures(0).SigningCertificate.CertIDCount > 0) {
				SignIdObject = FCMS.get_Signatures(0).SigningCertificate[0];
				if (SignIdObject.Issuer.Count > 0) {
					if (!SBUtils.__Global.CompareContent(Cert1.SerialNumber, SignIdObject.SerialNumber)) {
						return tmpRes;
					}
					Index = SignIdObject.Issuer.FindNameByType(SBX509Ext.TSBGeneralName.gnDirectoryName, 0);
					if (Index < 0) {
						return tmpRes;
					}
					if (!SBRDN.__Global.CompareRDN(SignIdObject.Issuer[Index].DirectoryName, Cert1.IssuerRDN)) {
						return tmpRes;
					}
				}
				Hash = new SBHashFunction.TElHashFunction(SignIdObject.Hash.HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider) null);
				try {
					Hash.Update(Cert1.CertificateBinary, 0, Cert1.CertificateSize);
					HashResult = Hash.Finish();
				}
				finally {
					Tmp = Hash;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					Hash = (SBHashFunction.TElHashFunction) Tmp;
				}
				tmpRes = SBUtils.__Global.CompareContent(SignIdObject.Hash.HashValue, HashResult);
			}
		}
		finally {
			SBUtils.__Global.ReleaseArray(ref HashResult);
		}
		return tmpRes;
	}
   
    /// <summary>
    /// Rebuilds FCertIDs with a copy of each signature's signer identifier, and FTimestamps with
    /// each parsed timestamp. An item whose copy or parse throws is freed and left out, unless
    /// DefaultExceptionHandler asks for a rethrow.
    /// </summary>
    private void ExtractCertIDs() {
        SBPKCS7Utils.TElPKCS7Issuer Issuer;
        SBTSPClient.TElClientTSPInfo Timestamp;
        int i, j, Count, Count2;
        object Tmp;

        ClearCertIDs();

		Count = FCMS.SignatureCount - 1;
		i = 0;
		if (i <= Count) {
			Count += 1;
			do {
				Issuer = new SBPKCS7Utils.TElPKCS7Issuer();
				try
				{
					Issuer.Assign(FCMS.get_Signatures(i).Signer);
					FCertIDs.Add(Issuer);
				}
				catch (System.Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
					Tmp = Issuer;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					Issuer = (SBPKCS7Utils.TElPKCS7Issuer) Tmp;
				}

				Count2 = FCMS.get_Signatures(i).TimestampCount - 1;
				j = 0;
				if (j <= Count2) {
					Count2 += 1;
					do {
						Timestamp = new SBTSPClient.TElClientTSPInfo();
						try
						{
							Timestamp.ParseCMS(FCMS.get_Signatures(i).get_Timestamps(j).CMS, false);
							FTimestamps.Add(Timestamp);
						}
						catch (System.Exception E)
						{
							if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
							Tmp = Timestamp;
							SBUtils.__Global.FreeAndNil(ref Tmp);
							Timestamp = (SBTSPClient.TElClientTSPInfo) Tmp;
						}

						j++;
					} while(!(j == Count2));
				}
				i++;
			} while(!(i == Count));
		}
    }
	
	/// <summary>
	/// Decodes the first archival attribute that has a value. Signed attributes are searched first,
	/// and unsigned ones only when no signed match was found.
	/// </summary>
	private void ExtractRevInfoFromRevInfoArchival(SBCMS.TElCMSSignature Sig) {
		byte[] Data = null;
        int i, Count;

		try {
			Count = Sig.CustomSignedAttributes.Count - 1;
			i = 0;
			if (i <= Count) {
				Count += 1;
				do {
					if (SBUtils.__Global.CompareContent(Sig.CustomSignedAttributes.get_Attributes(i), 
						SBPDFSecurity.__Global.SB_OID_ADBE_REVOCATION_INFO_ARCHIVAL) && 
						Sig.CustomSignedAttributes.get_Values(i).Count > 0) {
						Data = (byte[]) Sig.CustomSignedAttributes.get_Values(i)[0];
						DecodeRevocationInfo(Data);
						return;
					}
					i++;
				} while(!(i == Count));
			}
			Count = Sig.CustomUnsignedAttributes.Count - 1;
			i = 0;
			if (i <= Count) {
				Count += 1;
				do {
					if (SBUtils.__Global.CompareContent(Sig.CustomUnsignedAttributes.get_Attributes(i), 
						SBPDFSecurity.__Global.SB_OID_ADBE_REVOCATION_INFO_ARCHIVAL) && 
						Sig.CustomUnsignedAttributes.get_Values(i).Count > 0) {
						Data = (byte[]) Sig.CustomUnsignedAttributes.get_Values(i)[0];
						DecodeRevocationInfo(Data);
						break;
					}
					i++;
				} while(!(i == Count));
			}
		}
		finally {
			SBUtils.__Global.ReleaseArray(ref Data);
		}
	}
	
    /// <summary>
    /// Adds to FRevocationInfo every CMS certificate, the CMS CRL set, signature 0's
    /// revocation-value CRLs, and its OCSP responses encoded with the size-then-fill double save.
    /// </summary>
    private void ExtractRevocationInfoFromCMS() {
		byte[] Code = null;
        int i, Size, Index, Count;

		try {
			FCMS.ExtractAllCertificates(FRevocationInfo.Certificates, true);
			Count = FCMS.CRLs.Count - 1;
			i = 0;
			if (i <= Count) {
				Count += 1;
				do {
					Index = FRevocationInfo.AddCRL();
					FRevocationInfo.get_CRLs(Index).Assign(FCMS.CRLs.get_CRLs(i));
					i++;
				} while(!(i == Count));
			}
			Count = FCMS.get_Signatures(0).RevocationValues.CRLCount - 1;
			i = 0;
			if (i <= Count) {
				Count += 1;
				do {
					Index = FRevocationInfo.AddCRL();
					FRevocationInfo.get_CRLs(Index).Assign(FCMS.get_Signatures(0).RevocationValues[i]);
					i++;
				} while(!(i == Count));
			}
			Count = FCMS.get_Signatures(0).RevocationValues.OCSPResponseCount - 1;
			i = 0;
			if (i <= Count) {
				Count += 1;
				do {
					Size = 0;
					CMS.get_Signatures(0).RevocationValues.get_OCSPResponses(i).Save(ref Code, 0, ref Size);
					SBUtils.__Global.SetLength(ref Code, Size);
					CMS.get_Signatures(0).RevocationValues.get_OCSPResponses(i).Save(ref Code, 0, ref Size);
					SBUtils.__Global.SetLength(ref Code, Size);
					Index = FRevocationInfo.AddOCSPResponse();
					FRevocationInfo.set_OCSPResponses(Index, Code);
					i++;
				} while(!(i == Count));
			}
		}
		finally {
			SBUtils.__Global.ReleaseArray(ref Code);
		}
    }
	
    /// <summary>
    /// Validates Cert with a fresh validator seeded with everything known. It uses system storages
    /// while ignoring system trust and checks both CRLs and OCSP. The seeds are the CMS
    /// certificates, CRLs and revocation values, FRevocationInfo, the DSS and CertStorage. After
    /// OnCertValidatorPrepared it validates, then merges every used certificate, CRL and OCSP
    /// response into FCollectedRevocationInfo, skipping duplicates.
    /// </summary>
    private void ValidateSigCertAndCollectCRLs(SBCMS.TElSignedCMSMessage CMS, SBX509.TElX509Certificate Cert) {
		SBCertValidator.TElX509CertificateValidator CV;
		SBX509.TSBCertificateValidity ValidationResult;
		int ValidationReason;
		SBCustomCertStorage.TElMemoryCertStorage CertStorage1;
		SBCRLStorage.TElMemoryCRLStorage CRLStorage;
		SBOCSPClient.TElOCSPResponse Resp;
		SBPDF.TElPDFPublicKeyRevocationInfo RevInfo;
		System.DateTime Moment;
		int i, j, Count, Count2, Size;
		byte[] Code = null;
		bool ReleaseObject, Unique;
		object Tmp;

		try {
			ValidationResult = SBX509.TSBCertificateValidity.cvChainUnvalidated;
			ValidationReason = 0;
			ReleaseObject = true;
			// RevInfo is the document's DSS data, which GetDSSRevocationInfo returns as null when
			// no document is set.
			RevInfo = DSSRevocationInfo;
			CV = new SBCertValidator.TElX509CertificateValidator();
			CertStorage1 = new SBCustomCertStorage.TElMemoryCertStorage();
			CRLStorage = new SBCRLStorage.TElMemoryCRLStorage();
			try {
				CV.UseSystemStorages = true;
				CV.IgnoreSystemTrust = true;
				CV.CheckCRL = true;
				CV.CheckOCSP = true;
				CV.OfflineMode = FOfflineMode;
				if (CMS != null) {
					CMS.ExtractAllCertificates(CertStorage1);
					CV.AddKnownCertificates(CertStorage1);
					CV.AddKnownCRLs(CMS.CRLs);
					Count = CMS.get_Signatures(0).RevocationValues.CRLCount - 1;
					i = 0;
					if (i <= Count) {
						Count += 1;
						do {
							CRLStorage.Add(CMS.get_Signatures(0).RevocationValues[i]);
							i++;
						} while(!(i == Count));
					}
					Count = FRevocationInfo.CRLCount - 1;
					i = 0;
					if (i <= Count) {
						Count += 1;
						do {
							CRLStorage.Add(FRevocationInfo.get_CRLs(i));
							i++;
						} while(!(i == Count));
					}
					Count = RevInfo.CRLCount - 1;
					i = 0;
					if (i <= Count) {
						Count += 1;
						do {
							CRLStorage.Add(RevInfo.get_CRLs(i));
							i++;
						} while(!(i == Count));
					}
					CV.AddKnownCertificates(RevInfo.Certificates);
					CV.AddKnownCRLs(CRLStorage);
					Count = CMS.get_Signatures(0).RevocationValues.OCSPResponseCount - 1;
					i = 0;
					if (i <= Count) {
						Count += 1;
						do {
							CV.AddKnownOCSPResponses(CMS.get_Signatures(0).RevocationValues.get_OCSPResponses(i));
							i++;
						} while(!(i == Count));
					}
					// One response object is reused to load every stored OCSP blob, and blobs that
					// fail to load are skipped.
					Resp = new SBOCSPClient.TElOCSPResponse();
					try {
						Count = FRevocationInfo.OCSPResponseCount - 1;
						i = 0;
						if (i <= Count) {
							Count += 1;
							do {
								Code = FRevocationInfo.get_OCSPResponses(i);
								try {
									Resp.Load(Code, 0, (Code != null) ? Code.Length : 0);
									CV.AddKnownOCSPResponses(Resp);
								}
								catch (System.Exception E) {
									if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
								}
								i++;
							} while(!(i == Count));
						}
						Count = RevInfo.OCSPResponseCount - 1;
						i = 0;
						if (i <= Count) {
							Count += 1;
							do {
								Code = RevInfo.get_OCSPResponses(i);
								try {
									Resp.Load(Code, 0, (Code != null) ? Code.Length : 0);
									CV.AddKnownOCSPResponses(Resp);
								}
								catch (System.Exception E) {
									if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
								}
								i++;
							} while(!(i == Count));
						}
					}
					finally {
						Tmp = Resp;
						SBUtils.__Global.FreeAndNil(ref Tmp);
						Resp = (SBOCSPClient.TElOCSPResponse) Tmp;
					}
				}
				if (CertStorage != null) {
					CV.AddKnownCertificates(CertStorage);
				}
				CV.PromoteLongOCSPResponses = true;
				DoCertValidatorPrepared(ref CV, Cert, ref ReleaseObject);
				try {
					CV.CacheValidationResults = false;
					if (!SBUtils.__Global.DateTimeEquals(FValidationMoment, SBUtils.__Global.EmptyDateTime())) {
						Moment = FValidationMoment;
					}
					else {
						Moment = SBUtils.__Global.UTCNow();
					}
					CV.Validate(Cert, null, FForceCompleteChainValidation, Moment, 
						ref ValidationResult, ref ValidationReason);
				}
				catch (System.Exception E) {
					// With chain errors ignored, a validator exception is swallowed.
					// ValidationResult keeps cvChainUnvalidated, and collection goes on with what
					// the validator recorded.
					if (SBUtils.__Global.DefaultExceptionHandler(E)) throw;
					if (!FIgnoreChainValidationErrors) {
						throw;
					}
				}
				// Without that flag, any result other than cvOk throws 721417, which
				// ValidateHashChecked turns into casvChainValidationFailed.
				if (!FIgnoreChainValidationErrors && ValidationResult != SBX509.TSBCertificateValidity.cvOk) {
					throw new EElPDFAdvancedPublicKeySecurityHandlerError(721417, "Chain validation failed");
				}
				Count = CV.UsedCertificates.Count - 1;
				i = 0;
				if (i <= Count) {
					Count += 1;
					do {
						// Certificates are de-duplicated with IndexOf and CRLs with SameCRL.
						if (FCollectedRevocationInfo.Certificates.IndexOf(CV.UsedCertificates.get_Certificates(i)) < 0) {
							FCollectedRevocationInfo.Certificates.Add(CV.UsedCertificates.get_Certificates(i), false);
						}
						i++;
					} while(!(i == Count));
				}
				Count = CV.UsedCRLs.Count - 1;
				i = 0;
				if (i <= Count) {
					Count += 1;
					do {
						Unique = true;
						Count2 = FCollectedRevocationInfo.CRLCount - 1;
						j = 0;
						if (j <= Count2) {
							Count2 += 1;
							do {
								if (FCollectedRevocationInfo.get_CRLs(j).SameCRL(CV.UsedCRLs.get_CRLs(i), true)) {
									Unique = false;
									break;
								}
								j++;
							} while(!(j == Count2));
						}
						if (Unique) {
							j = FCollectedRevocationInfo.AddCRL();
							FCollectedRevocationInfo.get_CRLs(j).Assign(CV.UsedCRLs.get_CRLs(i));
						}
						i++;
					} while(!(i == Count));
				}
				Count = CV.UsedOCSPResponses.Count - 1;
				i = 0;
				if (i <= Count) {
					Count += 1;
					do {
						// Each used OCSP response is encoded in full and compared by length and
						// bytes with those already collected.
						Size = 0;
						(CV.UsedOCSPResponses[i] as SBOCSPClient.TElOCSPResponse).SaveFull(ref Code, 0, ref Size);
						SBUtils.__Global.SetLength(ref Code, Size);
						(CV.UsedOCSPResponses[i] as SBOCSPClient.TElOCSPResponse).SaveFull(ref Code, 0, ref Size);
						SBUtils.__Global.SetLength(ref Code, Size);
						Unique = true;
						Count2 = FCollectedRevocationInfo.OCSPResponseCount - 1;
						j = 0;
						if (j <= Count2) {
							Count2 += 1;
							do {
								if (Size == ((FCollectedRevocationInfo.get_OCSPResponses(j) != null) ? FCollectedRevocationInfo.get_OCSPResponses(j).Length : 0) && SBUtils.__Global.CompareMem(Code, 0, FCollectedRevocationInfo.get_OCSPResponses(j), 0, Size)) {
									Unique = false;
									break;
								}
								j++;
							} while(!(j == Count2));
						}
						if (Unique) {
							j = FCollectedRevocationInfo.AddOCSPResponse();
							FCollectedRevocationInfo.set_OCSPResponses(j, Code);
						}
						i++;
					} while(!(i == Count));
				}
			}
			finally {
				Tmp = CertStorage1;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				CertStorage1 = (SBCustomCertStorage.TElMemoryCertStorage) Tmp;
				Tmp = CRLStorage;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				CRLStorage = (SBCRLStorage.TElMemoryCRLStorage) Tmp;
				// The finished event fires even after a failure, before the validator is freed. A
				// validator supplied by the prepared hook is not freed here.
				DoCertValidatorFinished(CV, Cert, ValidationResult, ValidationReason);
				if (ReleaseObject) {
					Tmp = CV;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					CV = (SBCertValidator.TElX509CertificateValidator) Tmp;
				}
			}
		}
		finally {
			SBUtils.__Global.ReleaseArray(ref Code);
		}
	}
        
	/// <summary>
	/// Walks up the parent chain from Obj to the nearest indirect object and calls XrefAdd on it.
	/// The walk stops at a null parent or at an object that is its own parent.
	/// </summary>
	private void UpdateDSSArray(SBPDFCore.TElPDFObject Obj) {
		SBPDFCore.TElPDFObject Tmp;
		Tmp = Obj;
		while (Tmp != null)  {
			if (Tmp is SBPDFCore.TElPDFIndirect)  {
				(Tmp as SBPDFCore.TElPDFIndirect).XrefAdd();
				break;
			}
			if (Tmp == Tmp.Parent) {
				break;
			}
			Tmp = Tmp.Parent;
		}
	}

	/// <summary>
	/// Hashes the whole FSignature with algorithm 28929 and returns BinaryToString's form in upper
	/// case, which serves as the VRI dictionary key.
	/// </summary>
	private string CalculateSigHash() {
		byte[] Hash = null;
		SBHashFunction.TElHashFunction Func;
		object Tmp;

		Func = new SBHashFunction.TElHashFunction(28929, (SBCryptoProv.TElCustomCryptoProvider) null);
		try {
			Func.Update(FSignature, 0, (FSignature != null) ? FSignature.Length : 0);
			Hash = Func.Finish();
			return SBStrUtils.__Global.StringToUpperInvariant(SBUtils.__Global.BinaryToString(Hash));
		}
		finally {
			Tmp = Func;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			Func = (SBHashFunction.TElHashFunction) Tmp;
			SBUtils.__Global.ReleaseArray(ref Hash);
		}
	}

	/// <summary>
	/// Each certificate, CRL and OCSP response costs its size plus 32, once per place it is stored,
	/// with j counting the CMS and the archival attribute. The attribute adds 128, CMS OCSP storage
	/// adds 48, and OtherInfo entries cost OID + value + 32 once. For example, a 1000-byte
	/// certificate and a 500-byte CRL stored in both places give 128 + 2064 + 1064 = 3256.
	/// </summary>
	private int EstimateRevInfoSize(SBPDF.TElPDFPublicKeyRevocationInfo RevInfo, bool IncludeToCMS, bool IncludeToRevInfoArchival)  {
		int tmpRes = 0;
		int Count, i, j;
		j = 0;
		if (IncludeToRevInfoArchival)  {
			tmpRes += 128;
			j++;
		}
		if (IncludeToCMS)  {
			j++;
		}
		Count = RevInfo.Certificates.Count - 1;
		i = 0;
		if (i <= Count) {
			Count += 1;
			do {
				tmpRes += (RevInfo.Certificates.get_Certificates(i).CertificateSize + 32) * j;
				i++;
			} while(!(i == Count));
		}
		Count = RevInfo.CRLCount - 1;
		i = 0;
		if (i <= Count) {
			Count += 1;
			do {
				tmpRes += (RevInfo.get_CRLs(i).CRLSize + 32) * j;
				i++;
			} while(!(i == Count));
		}
		if (RevInfo.OCSPResponseCount > 0)
		{
			if (IncludeToCMS)
			{
				tmpRes += 48;
			}
			Count = RevInfo.OCSPResponseCount - 1;
			i = 0;
			if (i <= Count) {
				Count += 1;
				do {
					tmpRes += (((RevInfo.get_OCSPResponses(i) != null) ? RevInfo.get_OCSPResponses(i).Length : 0) + 32) * j;
					i++;
				} while(!(i == Count));
			}
		}
		if (IncludeToRevInfoArchival && RevInfo.OtherInfo.Count > 0)
		{
			Count = RevInfo.OtherInfo.Count - 1;
			i = 0;
			if (i <= Count) {
				Count += 1;
				do {
					tmpRes += (((RevInfo.OtherInfo.get_OIDs(i) != null) ? RevInfo.OtherInfo.get_OIDs(i).Length : 0) + ((RevInfo.OtherInfo.get_Values(i) != null) ? RevInfo.OtherInfo.get_Values(i).Length : 0) + 32);
					i++;
				} while(!(i == Count));
			}
		}
		return tmpRes;
	}

	/// <summary>
	/// Counts each CertStorage certificate missing from both sets at its size plus 32. Returns 0
	/// when there is no storage.
	/// </summary>
	private int EstimateUsedRevInfoSize(SBPDF.TElPDFPublicKeyRevocationInfo RevInfoA, SBPDF.TElPDFPublicKeyRevocationInfo RevInfoB)  {
		int tmpRes = 0;
		int i, Count;
		if (CertStorage == null) {
			return tmpRes;
		}
		Count = CertStorage.Count - 1;
		i = 0;
		if (i <= Count) {
			Count += 1;
			do {
				if (RevInfoA.Certificates.IndexOf(CertStorage.get_Certificates(i)) < 0 && RevInfoB.Certificates.IndexOf(CertStorage.get_Certificates(i)) < 0) {
					tmpRes += (CertStorage.get_Certificates(i).CertificateSize + 32);
				}
				i++;
			} while(!(i == Count));
		}
		return tmpRes;
	}
	#endregion

	#region MetaClass

	public class MetaClass : SBPDFSecurity.TElPDFPublicKeySecurityHandler.MetaClass {
		internal static readonly MetaClass fInstance;

	    public static MetaClass Instance {
	        get{ return fInstance; }
	    }

		public MetaClass(){
		}
            
		static MetaClass(){
			fInstance = new MetaClass();
	    }

		public override System.Type ActualType {
		    get{ return typeof(TElPDFAdvancedPublicKeySecurityHandler); }
		}

		public override object @new() {
			return new TElPDFAdvancedPublicKeySecurityHandler();
		}
	
	}
	#endregion	
	}
}
