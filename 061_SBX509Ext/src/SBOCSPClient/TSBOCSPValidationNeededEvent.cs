namespace SBOCSPClient
{
	/// <summary>
	/// Asks the host to send the request in RequestStream to the responder and put the reply in ReplyStream.
	/// </summary>
	public delegate void TSBOCSPValidationNeededEvent(object Sender, System.IO.Stream RequestStream, System.IO.Stream ReplyStream, ref bool Continue);
}
