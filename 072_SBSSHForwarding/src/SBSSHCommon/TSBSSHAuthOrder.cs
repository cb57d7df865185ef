namespace SBSSHCommon
{
	/// <summary>
	/// The order in which a side offers or tries the authentication methods.
	/// </summary>
	public enum TSBSSHAuthOrder
	{
		aoDefault,
		aoKbdIntLast
	}

	/// <summary>
	/// The peer's KEXINIT has come; Algorithms lists its key-exchange methods.
	/// </summary>
	public delegate void TSSHKexInitReceivedEvent(System.Object Sender, SBStringList.TElStringList Algorithms);
}
