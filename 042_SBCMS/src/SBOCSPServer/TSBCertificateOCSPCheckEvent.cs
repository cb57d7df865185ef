namespace SBOCSPServer
{
	/// <summary>
	/// Asks the host for the status of the certificate a request names: CertStatus 0 good, 1 revoked, 2 unknown, with the reason and times.
	/// </summary>
	public delegate void TSBCertificateOCSPCheckEvent(object Sender, byte[] HashAlgOID, byte[] IssuerNameHash, byte[] IssuerKeyHash, byte[] CertificateSerial, ref short CertStatus, ref int Reason, ref System.DateTime RevocationTime, ref System.DateTime ThisUpdate, ref System.DateTime NextUpdate);
}
