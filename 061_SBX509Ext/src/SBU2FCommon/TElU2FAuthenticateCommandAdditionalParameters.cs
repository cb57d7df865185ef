namespace SBU2FCommon
{
	/// <summary>
	/// The control byte (P1) of an authentication request: only check the key handle, or sign
	/// once the user has shown presence.
	/// </summary>
	public enum TElU2FAuthenticateCommandAdditionalParameters
	{
		U2FAUTH_CONTROL_ENFORCE = __Global.U2F_AUTH_ENFORCE,
		U2FAUTH_CONTROL_CHECKONLY = __Global.U2F_AUTH_CHECK_ONLY
	}
}
