namespace SBU2FCommon
{
	/// <summary>
	/// The status word that ends a raw U2F response message.
	/// </summary>
	public enum TElU2FResultCode
	{
		rcNoError = __Global.U2F_SW_NO_ERROR,
		rcWrongData = __Global.U2F_SW_WRONG_DATA,
		rcConditionNotSatisfied = __Global.U2F_SW_CONDITIONS_NOT_SATISFIED,
		rcCommandNotAllowed = __Global.U2F_SW_COMMAND_NOT_ALLOWED,
		rcInsNotSupported = __Global.U2F_SW_INS_NOT_SUPPORTED
	}
}
