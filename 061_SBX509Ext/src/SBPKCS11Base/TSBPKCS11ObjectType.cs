namespace SBPKCS11Base
{
	/// <summary>
	/// The class of a PKCS#11 object, in CKO_ order, then the certificate kinds.
	/// </summary>
	public enum TSBPKCS11ObjectType
	{
		otData,
		otCertificate,
		otPublicKey,
		otPrivateKey,
		otSecretKey,
		otHardwareFeature,
		otDomainParameters,
		otMechanism,
		otOTPKey,
		otX509Certificate,
		otAttributeCertificate,
		otWTLSCertificate
	}
}
