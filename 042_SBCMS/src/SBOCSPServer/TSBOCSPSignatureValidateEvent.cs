namespace SBOCSPServer
{
	/// <summary>
	/// Lets the host confirm or override the check of a signed request.
	/// </summary>
	public delegate void TSBOCSPSignatureValidateEvent(object Sender, ref bool Valid);
}
