namespace SBMessages
{
	/// <summary>
	/// Hands the host the recipient identifiers of an enveloped message before decryption.
	/// </summary>
	public delegate void TSBCertIDsEvent(object Sender, System.Collections.ArrayList CertIDs);
}
