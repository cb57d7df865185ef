namespace SBU2FCommon
{
	/// <summary>
	/// The instruction (INS) of a raw U2F request message.
	/// </summary>
	public enum TElU2FCommand
	{
		cmdAppRegister = __Global.U2F_CMD_REGISTER,
		cmdAppAuthenticate = __Global.U2F_CMD_AUTHENTICATE,
		cmdAppVersion = __Global.U2F_CMD_VERSION
	}
}
