using SBX509;

namespace SBCustomCertStorage
{
	public partial class TElCustomCertStorage
	{
		/// <summary>Frees the storage (the LDAP storage releases its cache first).</summary>
		public virtual void Destroy()
		{
			Dispose();
		}

		/// <summary>
		/// As the three-argument form; with CheckCACertDates the issuer found in the storage must
		/// be valid at ValidityMoment too (vrNotYetValid, vrExpired).
		/// </summary>
		public virtual TSBCertificateValidity Validate(TElX509Certificate Certificate, ref int Reason, bool CheckCACertDates, System.DateTime ValidityMoment)
		{
			TSBCertificateValidity Result = Validate(Certificate, ref Reason, ValidityMoment);
			int i = (CheckCACertDates && Result == TSBCertificateValidity.cvOk) ? GetIssuerCertificate(Certificate) : -1;
			System.DateTime Moment = ValidityMoment.ToOADate() == 0 ? System.DateTime.UtcNow : ValidityMoment;
			if (i >= 0 && GetCertificates(i).ValidFrom > Moment)
				Reason |= SBX509.__Global.vrNotYetValid;
			if (i >= 0 && GetCertificates(i).ValidTo < Moment)
				Reason |= SBX509.__Global.vrExpired;
			return (Reason & 12) != 0 ? TSBCertificateValidity.cvInvalid : Result;
		}
	}
}
