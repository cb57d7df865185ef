/*
 * Holds the handler's public surface: DSS access, name and description, signer-certificate lookup,
 * Reset, the properties over the fields the signing and validation code reads, and the event
 * accessors. Reset rebuilds the one-signature CMS the same way Initialize does, restores most
 * defaults and frees the remote-signing parameters.
 */
using System;
using SBX509;
using SBCMS;
using SBPDF;
using SBTSPClient;
using SBPKICommon;
using SBPublicKeyCrypto;
using SBCustomCertStorage;
using SBUtils;
using SBPDFSecurity;

namespace SBPAdES {
	public partial class TElPDFAdvancedPublicKeySecurityHandler : TElPDFPublicKeySecurityHandler {

		/// <summary>
		/// Returns the document's DSS revocation data, or null when no document is attached.
		/// </summary>
		protected internal SBPDF.TElPDFPublicKeyRevocationInfo GetDSSRevocationInfo() {
			SBPDF.TElPDFPublicKeyRevocationInfo tmpRes;
			if (FDocument != null) {
				tmpRes = FDocument.DSSRevocationInfo;
			}
			else {
				tmpRes = null;
			}
			return tmpRes;
		}

		public override string GetName() {
			return "MivaZo.SecureBlackbox.PAdES";
		}

		public override string GetDescription() {
			return "PAdES signature handler";
		}

		/// <summary>
		/// Looks up signature 0's signer in the CMS certificate set. Returns null before any
		/// signature exists or when no certificate matches.
		/// </summary>
		public override SBX509.TElX509Certificate GetSignerCertificate() {
			SBCustomCertStorage.TElCustomCertStorage Certs;
			SBX509.TElX509Certificate tmpRes;

			Certs = FCMS.Certificates;
			if (FCMS.SignatureCount > 0 && Certs != null) {
				tmpRes = GetSigningCertificate(FCMS.get_Signatures(0), Certs);
			}
			else {
				tmpRes = null;
			}
			return tmpRes;
		}

		public override void Reset() {
			object Tmp;

			base.Reset();

			// Clearing the signatures before CreateNew leaves exactly the single signature that
			// InternalSignHash requires.
			FCMS.ClearSignatures();
			((SBCMS.TElCMSMessage) FCMS).CreateNew(SBUtils.__Global.EmptyArray(), 0, 0);
			FCMS.AddSignature();
			FCMS.get_Signatures(0).ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;
			FCMS.get_Signatures(0).SigningOptions = (FCMS.get_Signatures(0).SigningOptions | 1 | 32) & ~2;
			((SBCMS.TElCMSProperty) FCMS.get_Signatures(0).SigningCertificate).Signed = true;

			// Emptying both streams drops the previously loaded signature and content bytes.
			FCMSStream.SetLength(0L);
			FCMSDataStream.SetLength(0L);

			FPAdESSignatureType = TSBPAdESSignatureType.pastEnhanced;
			FCustomRevocationInfo.Clear();
			FCollectedRevocationInfo.Clear();
			FDeepValidation = true;
			FAutoCollectRevocationInfo = true;
			FIgnoreChainValidationErrors = false;
			FForceCompleteChainValidation = false;
			FIncludeRevocationInfoToAdbeAttribute = true;
			FValidationMoment = System.DateTime.FromOADate(0.0);
			FCMSLoaded = false;
			FDocTimestamp.Reset();
			FValidationDetails = SBPKICommon.TSBCMSAdvancedSignatureValidity.casvUnknown;
			FValidationMessage = "";
			FLegacyNonDetachedSig = false;
			FPAdESOptions = 32;
			FSignatureSizeEstimationStrategy = TSBPAdESSignatureSizeEstimationStrategy.psesSmart;
			FPredefinedSignatureSize = 0;
			FRemoteSigningMode = false;
			// The parameters object is freed here, and RemoteSigningParams recreates it on next
			// access.
			Tmp = FRemoteSigningParams;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FRemoteSigningParams = (SBPublicKeyCrypto.TElRemoteSigningParams) Tmp;
			FExtensionIdentifierMode = TSBPAdESExtensionIdentifierMode.peimNoExtensionIdentifier;
			FOfflineMode = false;
		}

		/// <summary>
		/// Reads through GetDSSRevocationInfo, so it is null without an attached document.
		/// </summary>
		public SBPDF.TElPDFPublicKeyRevocationInfo DSSRevocationInfo {
			get{ return GetDSSRevocationInfo(); }
		}

		public SBPDF.TElPDFPublicKeyRevocationInfo CustomRevocationInfo {
			get{ return FCustomRevocationInfo; }
		}

		public SBCMS.TElSignedCMSMessage CMS {
			get{ return FCMS; }
		}

		public SBPKICommon.TSBCMSAdvancedSignatureValidity ValidationDetails {
			get{ return FValidationDetails; }
		}

		public string ValidationMessage {
			get{ return FValidationMessage; }
		}

		public SBTSPClient.TElClientTSPInfo DocumentTimestamp {
			get{ return FDocTimestamp; }
		}

		public TSBPAdESSignatureType PAdESSignatureType {
			get{ return FPAdESSignatureType; }
			set{ FPAdESSignatureType = value; }
		}

		public bool DeepValidation {
			get{ return FDeepValidation; }
			set{ FDeepValidation = value; }
		}

		public bool AutoCollectRevocationInfo {
			get{ return FAutoCollectRevocationInfo; }
			set{ FAutoCollectRevocationInfo = value; }
		}

		public bool IgnoreChainValidationErrors {
			get{ return FIgnoreChainValidationErrors; }
			set{ FIgnoreChainValidationErrors = value; }
		}

		public bool ForceCompleteChainValidation {
			get{ return FForceCompleteChainValidation; }
			set{ FForceCompleteChainValidation = value; }
		}

		public bool IncludeRevocationInfoToAdbeAttribute {
			get{ return FIncludeRevocationInfoToAdbeAttribute; }
			set{ FIncludeRevocationInfoToAdbeAttribute = value; }
		}

		public System.DateTime ValidationMoment {
			get{ return FValidationMoment; }
			set{ FValidationMoment = value; }
		}

		/// <summary>
		/// Bit flags consumed by signing, validation and DSS writing, with a default of 32.
		/// </summary>
		public int PAdESOptions {
			get{ return FPAdESOptions; }
			set{ FPAdESOptions = value; }
		}

		public TSBPAdESSignatureSizeEstimationStrategy SignatureSizeEstimationStrategy {
			get{ return FSignatureSizeEstimationStrategy; }
			set{ FSignatureSizeEstimationStrategy = value; }
		}

		/// <summary>
		/// Used only when SignatureSizeEstimationStrategy is psesPredefined.
		/// </summary>
		public int PredefinedSignatureSize {
			get{ return FPredefinedSignatureSize; }
			set{ FPredefinedSignatureSize = value; }
		}

		public bool RemoteSigningMode {
			get{ return FRemoteSigningMode; }
			set{ FRemoteSigningMode = value; }
		}

		/// <summary>
		/// Never null, because the getter creates the object on first use.
		/// </summary>
		public SBPublicKeyCrypto.TElRemoteSigningParams RemoteSigningParams {
			get{ return GetRemoteSigningParams(); }
		}

		public int RemoteSigningCertIndex {
			get{ return GetRemoteSigningCertIndex(); }
			set{ SetRemoteSigningCertIndex(value); }
		}

		public TSBPAdESExtensionIdentifierMode ExtensionIdentifierMode {
			get{ return FExtensionIdentifierMode; }
			set{ FExtensionIdentifierMode = value; }
		}

		public bool ReuseCollectedRevocationInfo {
			get{ return FReuseCollectedRevocationInfo; }
			set{ FReuseCollectedRevocationInfo = value; }
		}

		public bool OfflineMode {
			get{ return FOfflineMode; }
			set{ FOfflineMode = value; }
		}

		#region Events

		public event TSBPDFSignEvent OnBeforeSign{
			add{ FOnBeforeSign += value; }
			remove{ FOnBeforeSign -= value; }
		}

		public event TSBPDFSignEvent OnAfterSign{
			add{ FOnAfterSign += value; }
			remove{ FOnAfterSign -= value; }
		}

		public event TSBPDFCertValidatorPreparedEvent OnCertValidatorPrepared{
			add{ FOnCertValidatorPrepared += value; }
			remove{ FOnCertValidatorPrepared -= value; }
		}

		public event TSBPDFCertValidatorFinishedEvent OnCertValidatorFinished{
			add{ FOnCertValidatorFinished += value; }
			remove{ FOnCertValidatorFinished -= value; }
		}

		public event TSBPDFRemoteSignEvent OnRemoteSign{
			add{ FOnRemoteSign += value; }
			remove{ FOnRemoteSign -= value; }
		}

		#endregion

		/// <summary>
		/// Returns the shared metaclass instance that the static constructor registered.
		/// </summary>
		public override SBPDF.TElPDFSecurityHandler.MetaClass GetMetaClass() {
			return MetaClass.fInstance;
		}

	}
}
