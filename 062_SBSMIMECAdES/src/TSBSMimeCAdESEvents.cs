using SBCAdES;

namespace SBSMIMECAdES
{
	/// <summary>
	/// Raised for each signature the handler adds: the handler signs it through the processor
	/// (Processor.Sign with the signer's certificate).
	/// </summary>
	public delegate void TSBSMimeCAdESSign(object Sender, TElCAdESSignatureProcessor Processor);

	/// <summary>
	/// Raised before a signature is validated: the handler may hand the processor revocation data
	/// (CustomRevocationInfo) or switch its revocation check off.
	/// </summary>
	public delegate void TSBSMimeCAdESValidate(object Sender, TElCAdESSignatureProcessor Processor);
}
