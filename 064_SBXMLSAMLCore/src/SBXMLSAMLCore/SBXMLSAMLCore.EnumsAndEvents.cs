/*
 * Declares enums for the authentication-context choice and authorization decisions, plus delegates
 * that pass a certificate validator, XML decryptor, encryptor, signer or verifier by ref, so a
 * handler can replace the object.
 */
using SBCertValidator;
using SBX509;
using SBXMLEnc;
using SBXMLSig;

namespace SBXMLSAMLCore
{
	public enum TSBSAMLAuthnContextChoice
	{
		sacV1,
		sacV2
	}

	public delegate void TSBSAMLCertValidatorPreparedEvent(object Sender, ref TElX509CertificateValidator CertValidator, TElX509Certificate Cert);

	public enum TSBSAMLDecision
	{
		sadnPermit,
		sadnDeny,
		sadnIndeterminate
	}

	public delegate void TSBSAMLXMLDecryptorPreparedEvent(object Sender, ref TElXMLDecryptor Decryptor);
	public delegate void TSBSAMLXMLEncryptorPreparedEvent(object Sender, ref TElXMLEncryptor Encryptor);
	public delegate void TSBSAMLXMLSignerPreparedEvent(object Sender, ref TElXMLSigner Signer);
	public delegate void TSBSAMLXMLVerifierPreparedEvent(object Sender, ref TElXMLVerifier Verifier);
}
