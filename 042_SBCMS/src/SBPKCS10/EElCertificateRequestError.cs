using System;

namespace SBPKCS10
{
	/// <summary>
	/// The name the enrolment (CMC) units raise certificate-request errors under; caught as
	/// EElCertificateRequestException.
	/// </summary>
	public class EElCertificateRequestError : EElCertificateRequestException
	{
		public EElCertificateRequestError(string message) : base(message) { }
	}
}
