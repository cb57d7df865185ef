using System;
using SBCertValidator;
using SBX509;
using Xunit;

namespace Security.Tests.X509.Messages
{
	/// <summary>The certificate validator that signature formats hand their chains to.</summary>
	public class ValidatorTests
	{
		static TSBCertificateValidity Validate(TElX509CertificateValidator V, TElX509Certificate Cert, DateTime Moment, out int Reason, bool Complete = true)
		{
			TSBCertificateValidity Validity = TSBCertificateValidity.cvInvalid;
			Reason = 0;
			V.Validate(Cert, null, Complete, Moment, ref Validity, ref Reason);
			return Validity;
		}

		[Fact]
		public void Chain_is_built_from_known_certificates_and_checked_for_trust_time_and_completeness()
		{
			TElX509Certificate Signer = Pki.Cert("signer", false), CA = Pki.Cert("ca", false);
			int Reason;
			TElX509CertificateValidator V = new TElX509CertificateValidator { CheckCRL = false, CheckOCSP = false, CacheValidationResults = false };
			Assert.Equal(TSBCertificateValidity.cvChainUnvalidated, Validate(V, Signer, DateTime.UtcNow, out Reason));
			Assert.Equal(SBX509.__Global.vrUnknownCA, Reason);
			V.AddKnownCertificates(CmsTests.Storage(CA));
			Assert.Equal(TSBCertificateValidity.cvInvalid, Validate(V, Signer, DateTime.UtcNow, out Reason));
			Assert.Equal(SBX509.__Global.vrUnknownCA, Reason);
			V.ImplicitlyTrustSelfSignedCertificates = true;
			Assert.Equal(TSBCertificateValidity.cvOk, Validate(V, Signer, DateTime.UtcNow, out Reason));
			Assert.Equal(2, V.UsedCertificates.Count);
			Assert.Equal(TSBCertificateValidity.cvInvalid, Validate(V, Signer, DateTime.UtcNow.AddYears(2), out Reason));
			Assert.Equal(SBX509.__Global.vrExpired, Reason & SBX509.__Global.vrExpired);
			// revocation asked for, offline and with no CRL known: not verified
			V.CheckCRL = true;
			V.OfflineMode = true;
			Assert.Equal(TSBCertificateValidity.cvInvalid, Validate(V, Signer, DateTime.UtcNow, out Reason));
			Assert.Equal(TElX509CertificateValidator.vrCRLNotVerified, Reason);
		}

		[Fact]
		public void Storage_finds_the_issuer_and_still_reports_an_expired_certificate_invalid()
		{
			int Reason = 0;
			SBCustomCertStorage.TElMemoryCertStorage S = CmsTests.Storage(Pki.Cert("ca", false));
			Assert.Equal(TSBCertificateValidity.cvOk, S.ValidateChecked(Pki.Cert("signer", false), ref Reason, DateTime.UtcNow));
			Assert.Equal(TSBCertificateValidity.cvInvalid, S.ValidateChecked(Pki.Cert("signer", false), ref Reason, DateTime.UtcNow.AddYears(2)));
			Assert.Equal(SBX509.__Global.vrExpired, Reason);
		}
	}
}
