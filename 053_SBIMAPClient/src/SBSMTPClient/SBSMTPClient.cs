namespace SBSMTPClient
{
	using SBUtils;
	using SBSimpleSSL;
	using SBStrUtils;
	using SBMIME;
	using SBStringList;
	using SBX509;
	using SBCustomCertStorage;

    /// <summary>
    /// Options is passed by ref so the handler can set the DSN options for the given recipient.
    /// </summary>
    public delegate void TSBSMTPDSNOptionsEvent(object Sender, string RcptTo, ref short Options);

    /// <summary>
    /// EnvID is passed by ref so the handler can supply the envelope id for the listed recipients.
    /// </summary>
    public delegate void TSBSMTPDSNEnvIDGenerateEvent(object Sender, TElStringList RcptTo, ref string EnvID);

    /// <summary>
    /// Whether SMTP traffic currently goes in plain text or through SSL or TLS.
    /// </summary>
    public enum TSBSMTPState 
    {
        /// <summary>
        /// data are transferred in plain text
        /// </summary>
		ssPlain,
        /// <summary>
        /// data are encrypted with SSL or TLS
        /// </summary>
		ssEncrypted
    }

} // namespace SBSMTPClient
