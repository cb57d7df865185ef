using System;

namespace SBIMAPClient
{
	using SBUtils;
	using SBSimpleSSL;
	using SBMIME;
	using SBMIMEClasses;
	using SBStringList;
	using SBStrUtils;
	using SBIMAPUtils;
	using SBCustomCertStorage;

    #region Reduced TElIMAPClient

    /// <summary>
    /// Controls when the client sends CAPABILITY on its own; capaBoth covers both connect and
    /// login.
    /// </summary>
    public enum TSBIMAPAutoCAPAMode 
    {
		///<summary>
		/// don't issue CAPABILITY command automatically
		///</summary>
		capaNone,
		///<summary>
		/// issue CAPABILITY cmd upon connect to the server
		///</summary>
		capaOnConnect,
		///<summary>
		/// issue CAPABILITY command upon successful login procedure
		///</summary>
		capaOnLogin,
		///<summary>
		/// issue CAPABILITY command in both cases
		///</summary>
		capaBoth
    } // TSBIMAPAutoCAPAMode

    /// <summary>
    /// Tells a log handler whether the text went to the server or came from it.
    /// </summary>
    public enum TSBIMAPLogDirection 
    {
		/// <summary>
        /// the data was sent through the wire
        /// </summary>
		imapSent,
        /// <summary>
        /// the data was received from the wire
        /// </summary>
		imapReceived
    }

    /// <summary>
    /// IMAP session states in order: after connect, after login, and after a mailbox is selected.
    /// </summary>
    public enum TSBIMAPState 
    {
		/// <summary>
        /// the current state of the IMAP connection: not authenticated
        /// </summary>
		imapNotAuthenticated,
        /// <summary>
        /// the current state of the IMAP connection: authenticated
        /// </summary>
		imapAuthenticated,
		///<summary>
		/// the current state of the IMAP connection: selected
		///</summary>
		imapSelected
    }
    
    #endregion Reduced TElIMAPClient

    #region Delegates

    #region TSBIMAPLogEvent

	/// <summary>
    /// Write log to this event
    /// </summary>
    public delegate void TSBIMAPLogEvent(Object Sender, TSBIMAPLogDirection Direction, string Info);

	#endregion

	#region TSBIMAPIdleEvent

    /// <summary>
    /// Called with an update object for changes reported while idling.
    /// </summary>
    public delegate void TSBIMAPIdleEvent(Object Sender, TElIMAPIdleUpdate Update);
    
    #endregion

    #region TSBIMAPTextLineEvent

    /// <summary>
    /// Receives a single line of text.
    /// </summary>
    public delegate void TSBIMAPTextLineEvent(Object Sender, string Info);

	#endregion

    #endregion

    #region Enums

    /// <summary>
    /// Kinds of IMAP response tokens. The "final" values are the tagged completion forms of OK, NO
    /// and BAD, as opposed to the untagged ones. Values are declared in order, so inserting a
    /// member renumbers all later ones.
    /// </summary>
    public enum TSBIMAPToken 
    {
        /// <summary>
        /// unknown token type
        /// </summary>
		imapUnknownToken,
        /// <summary>
        /// OK token
        /// </summary>
		imapOkToken,
        /// <summary>
        /// OK! token (final)
        /// </summary>
		imapOkFinalToken,
        /// <summary>
        /// BAD token
        /// </summary>
		imapBadToken,
        /// <summary>
        /// BAD! token (final)
        /// </summary>
		imapBadFinalToken,
        /// <summary>
        /// NO token
        /// </summary>
		imapNoToken,
        /// <summary>
        /// NO! token (final)
        /// </summary>
		imapNoFinalToken,
        /// <summary>
        /// PREAUTH token
        /// </summary>
		imapPreAuthToken,
        /// <summary>
        /// BYE! token
        /// </summary>
		imapByeToken,
        /// <summary>
        /// '+' token
        /// </summary>
		imapContinueToken,
		///<summary>
		/// CAPABILITIES token
		///</summary>
		imapCapabilityToken,
		///<summary>
		/// LIST token
		///</summary>
		imapListToken,
		///<summary>
		/// LSUB token
		///</summary>
		imapLSubToken,
		///<summary>
		/// STATUS token
		///</summary>
		imapStatusToken,
        /// <summary>
        /// SEARCH token
        /// </summary>
		imapSearchToken,
        /// <summary>
        /// FLAGS token
        /// </summary>
		imapFlagsToken,
        /// <summary>
        /// EXISTS token
        /// </summary>
		imapExistsToken,
        /// <summary>
        /// RECENT token
        /// </summary>
		imapRecentToken,
        /// <summary>
        /// EXPUNGE token
        /// </summary>
		imapExpungeToken,
        /// <summary>
        /// FETCH token
        /// </summary>
		imapFetchToken,
        /// <summary>
        /// UIDNEXT token
        /// </summary>
		imapUidNextToken,
        /// <summary>
        /// UIDNOTSTICKY token
        /// </summary>
		imapUidNotSticky,
        /// <summary>
        /// UIDVALIDITY token
        /// </summary>
		imapUidValidToken,
        /// <summary>
        /// UNSEEN token
        /// </summary>
		imapUnseenToken,
        /// <summary>
        /// the mailbox is selected READ-ONLY
        /// </summary>
		imapReadOnlyToken,
        /// <summary>
        /// the mailbox is selected READ-WRITE
        /// </summary>
		imapReadWriteToken,
        /// <summary>
        /// the mailbox PERMANENTFLAGS
        /// </summary>
		imapPermanentFlagsToken,
        /// <summary>
        /// TRYCREATE
        /// </summary>
		imapTrycreateToken,
        /// <summary>
        /// APPENDUID token
        /// </summary>
		imapAppendUidToken,
        /// <summary>
        /// COPYUID token
        /// </summary>
		imapCopyUidToken,
        /// <summary>
        /// ALERT token
        /// </summary>
		imapAlertToken,
        /// <summary>
        /// BADCHARSET token
        /// </summary>
		imapBadcharsetToken,
        /// <summary>
        /// PARSE token
        /// </summary>
		imapParseToken
    }

    /// <summary>
    /// Whether a flag store replaces the message's flags, adds to them or removes from them.
    /// </summary>
    public enum TSBIMAPStoreFlagsOperation 
    {
        /// <summary>
        /// replace the flag list with the specified flags
        /// </summary>
		imapReplaceFlags,
        /// <summary>
        /// add the flags to the flag list
        /// </summary>
		imapAddFlags,
        /// <summary>
        /// remove the specified flags from the flag list
        /// </summary>
		imapRemoveFlags
    }
         
    /// <summary>
    /// Kinds of data items in a FETCH response; the first value stands for an item of no known
    /// kind.
    /// </summary>
    public enum TElIMAPFetchResponseItemType 
    {
		imapFetchUunknown,
        /// <summary>
        /// message UID
        /// </summary>
		imapFetchUid,
        /// <summary>
        /// envelope
        /// </summary>
		imapFetchEnvelope,
        /// <summary>
        /// message flags
        /// </summary>
		imapFetchFlags,
        /// <summary>
        /// internal date
        /// </summary>
		imapFetchInternaldate,
        /// <summary>
        /// message contents
        /// </summary>
		imapFetchRfc822,
        /// <summary>
        /// message header
        /// </summary>
		imapFetchRfc822Header,
        /// <summary>
        /// message size
        /// </summary>
		imapFetchRfc822Size,
        /// <summary>
        /// message contents without the header
        /// </summary>
		imapFetchRfc822Text
    }
    #endregion

} // namespace SBIMAPClient
