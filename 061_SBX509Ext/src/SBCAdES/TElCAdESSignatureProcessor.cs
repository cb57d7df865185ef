using System;
using SBUtils;
using SBX509;
using SBCMS;
using SBPKICommon;
using SBCertValidator;
using SBCustomCertStorage;

namespace SBCAdES
{
	/// <summary>
	/// CAdES (ETSI EN 319 122-1) over one CMS signature. Sign makes it a basic signature: signed
	/// attributes with the signing time, the content type and the signing-certificate attribute,
	/// and the signer's certificate in the message unless SigningOptions leave it out. Validate checks the signature over the content,
	/// then validates the signer's certificate chain with a TElX509CertificateValidator at the
	/// current time, revocation (unless PerformRevocationCheck is off) against the CRLs and OCSP
	/// responses of CustomRevocationInfo and what the validator's CRL retrievers fetch. The chain's
	/// verdict goes to OnCertValidatorFinished; Validate's result is the signature's.
	/// </summary>
	public class TElCAdESSignatureProcessor : TSBDisposableBase
	{
		protected internal TElCMSSignature FSignature;
		protected internal bool FPerformRevocationCheck = true;
		protected internal TElCAdESRevocationInfo FCustomRevocationInfo = new TElCAdESRevocationInfo();
		protected internal TSBCAdESCertValidatorPreparedEvent FOnCertValidatorPrepared;
		protected internal TSBCAdESCertValidatorFinishedEvent FOnCertValidatorFinished;

		public TElCAdESSignatureProcessor()
		{
		}

		public TElCAdESSignatureProcessor(TElCMSSignature Signature)
		{
			FSignature = Signature;
		}

		/// <summary>
		/// Signs Signature with Certificate's private key; Chain's certificates go into the message
		/// too, and the signed attributes hold the signing time and the signing-certificate attribute
		/// naming Certificate. The signing time is now unless Signature has one; the other SigningOptions
		/// (by default: the certificate in the message) stand.
		/// </summary>
		public void Sign(TElX509Certificate Certificate, TElCustomCertStorage Chain)
		{
			FSignature.SigningOptions = FSignature.SigningOptions | 1 | 2 | 32;
			FSignature.SigningCertificate.Included = true;
			if (SBUtils.__Global.IsEmptyDateTime(FSignature.SigningTime))
				FSignature.SigningTime = DateTime.UtcNow;
			FSignature.Sign(Certificate, Chain);
		}

		public TSBCAdESSignatureValidity Validate()
		{
			switch (FSignature.Validate())
			{
				case TSBCMSSignatureValidity.csvValid:
					break;
				case TSBCMSSignatureValidity.csvInvalid:
					return TSBCAdESSignatureValidity.cadesSigCorrupted;
				case TSBCMSSignatureValidity.csvSignerNotFound:
					return TSBCAdESSignatureValidity.cadesSigSignerNotFound;
				default:
					return TSBCAdESSignatureValidity.cadesSigFailure;
			}
			TElX509Certificate Cert = FSignature.FindSigningCertificate(FSignature.FOnCertificateNeeded);
			TElX509CertificateValidator Validator = new TElX509CertificateValidator();
			try
			{
				Validator.CheckCRL = FPerformRevocationCheck;
				Validator.CheckOCSP = FPerformRevocationCheck;
				TElSignedCMSMessage Message = FSignature.GetMessage();
				if (Message != null)
					Validator.AddKnownCertificates(Message.Certificates);
				Validator.AddKnownCertificates(FCustomRevocationInfo.Certificates);
				Validator.AddKnownCRLs(FCustomRevocationInfo.CRLs);
				for (int i = 0; i < FCustomRevocationInfo.OCSPResponseCount; i++)
					Validator.AddKnownOCSPResponses(FCustomRevocationInfo[i]);
				if (FOnCertValidatorPrepared != null)
					FOnCertValidatorPrepared(this, ref Validator, Cert);
				TSBCertificateValidity Validity = TSBCertificateValidity.cvInvalid;
				int Reason = 0;
				Validator.Validate(Cert, null, true, DateTime.UtcNow, ref Validity, ref Reason);
				if (FOnCertValidatorFinished != null)
					FOnCertValidatorFinished(this, Validator, Cert, Validity, Reason);
			}
			finally
			{
				Validator.Dispose();
			}
			return TSBCAdESSignatureValidity.cadesSigValid;
		}

		public override void Destroy()
		{
			FCustomRevocationInfo.Dispose();
			base.Destroy();
		}

		public TElCMSSignature Signature
		{
			get { return FSignature; }
			set { FSignature = value; }
		}

		public bool PerformRevocationCheck
		{
			get { return FPerformRevocationCheck; }
			set { FPerformRevocationCheck = value; }
		}

		/// <summary>
		/// Certificates, CRLs and OCSP responses that Validate uses beside those of the message.
		/// </summary>
		public TElCAdESRevocationInfo CustomRevocationInfo
		{
			get { return FCustomRevocationInfo; }
		}

		public event TSBCAdESCertValidatorPreparedEvent OnCertValidatorPrepared
		{
			add { FOnCertValidatorPrepared += value; }
			remove { FOnCertValidatorPrepared -= value; }
		}

		public event TSBCAdESCertValidatorFinishedEvent OnCertValidatorFinished
		{
			add { FOnCertValidatorFinished += value; }
			remove { FOnCertValidatorFinished -= value; }
		}
	}
}
