/*
 * CmdSSL Client Component definitions
 */


namespace SBCmdSSLClient
{
	public static class __Global
	{
		/*
		 * Constants
		 */
		
	    public const int ERROR_FACILITY_CMDSSL = 0x28000;
		/// <summary>
		/// The flag bit 0x0800 lies outside the bits set in the facility value 0x28000, so OR-ing
		/// them keeps both bits intact.
		/// </summary>
		public const int ERROR_CMDSSL_ERROR_FLAG = 0x0800;

		/// <summary>
		/// Works out to 0x28000 | 0x0800 | 0x0001 = 0x28801.
		/// </summary>
		public const int SB_CMDSSL_ERROR_INVALID_REPLY = ERROR_FACILITY_CMDSSL | ERROR_CMDSSL_ERROR_FLAG | 0x0001;

        internal const string SInvalidReply = "Invalid server reply";
        internal const string SUnacceptedReplyForCmd = "Unaccepted server reply for command %s";
        internal const string SConnNotPresent = "Connection not present";
    }
}
