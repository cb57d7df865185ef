using System;
using System.Collections;
using SBUtils;
using SBX509;
using SBX509Ext;
using SBCustomCertStorage;
using SBCRLStorage;
using SBOCSPClient;

namespace SBCertValidator
{
	public class TElX509CertificateValidator : TSBDisposableBase
	{
		public bool UseSystemStorages;
		public bool IgnoreSystemTrust;
		public bool CheckCRL;
		public bool CheckOCSP;
		public bool OfflineMode;
		public bool PromoteLongOCSPResponses;
		public bool CacheValidationResults;
		public bool ImplicitlyTrustSelfSignedCertificates;
		public TElMemoryCertStorage UsedCertificates;
		public TElMemoryCRLStorage UsedCRLs;
		public ArrayList UsedOCSPResponses;
		public void AddKnownCertificates(TElCustomCertStorage s) {}
		public void AddKnownCRLs(TElMemoryCRLStorage s) {}
		public void AddKnownOCSPResponses(TElOCSPResponse s) {}
		public void Validate(TElX509Certificate Certificate, TElCustomCertStorage AdditionalCertificates, bool CompleteChainValidation, DateTime ValidityMoment, ref TSBCertificateValidity Validity, ref int Reason) {}
	}
}
