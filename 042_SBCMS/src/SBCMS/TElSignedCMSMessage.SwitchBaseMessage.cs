namespace SBCMS
{
	/// <summary>
	/// Taking another PKCS#7 message as this message's base, as a signature completed by a DC
	/// server that built the whole message does.
	/// </summary>
	public partial class TElSignedCMSMessage
	{
		protected internal void SwitchBaseMessage(SBPKCS7.TElPKCS7Message Message)
		{
			FSignatures.Clear();
			FMessage.Dispose();
			FMessage = Message;
			AfterLoad();
		}
	}
}
