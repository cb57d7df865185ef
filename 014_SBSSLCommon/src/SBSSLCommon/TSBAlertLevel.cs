namespace SBSSLCommon
{
	/// <summary>
	/// The level of an alert sent; alDefault takes warning for close_notify, no_renegotiation and
	/// user_canceled and fatal for the others.
	/// </summary>
	public enum TSBAlertLevel
	{
		alDefault = 0,
		alWarning = 1,
		alFatal = 2
	}
}
