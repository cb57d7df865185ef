using System;

namespace SBPOP3Client
{
	using SBUtils;
	using SBSimpleSSL;
	using SBMIME;
	using SBStringList;
	using SBStrUtils;

	public delegate void TSBPOP3LogEvent(object Sender, TSBPOP3LogDirection Direction, string Info);

	/// <summary>
	/// Pairs a message index with its size; the size is a long.
	/// </summary>
	public struct TSBPOP3MessageSize
	{
		public int Index;
		public long Size;
	}

	public delegate void TSBPOP3MessageSizeEvent(object Sender, int Index, long Size);

	public delegate void TSBPOP3MessageIdEvent(object Sender, int Index, string ID);

	public delegate void TSBPOP3TextLineEvent(object Sender, string Info);

    /// <summary>
    /// Tells a log handler whether the text went to the server or came from it.
    /// </summary>
    public enum TSBPOP3LogDirection 
    {
		/// <summary>
        /// the data was sent through the wire
        /// </summary>
		popSent,
        /// <summary>
        /// the data was received from the wire
        /// </summary>
		popReceived
    }

    /// <summary>
    /// The session states of a POP3 connection, from login through transaction to update.
    /// </summary>
    public enum TSBPOP3State 
    {
		/// <summary>
        /// the current state of the POP3 connection: authorization
        /// </summary>
		popAuthorization,
        /// <summary>
		/// the current state of the POP3 connection: transaction
        /// </summary>
		popTransaction,
		///<summary>
		/// the current state of the POP3 connection: update
		///</summary>
		popUpdate
    }

    /// <summary>
    /// Controls when the client sends CAPA on its own; capaBoth covers both connect and login.
    /// </summary>
    public enum TSBPOP3AutoCAPAMode
    {
		///<summary>
		/// don't issue CAPA command automatically
		///</summary>
		capaNone,
		///<summary>
		/// issue CAPA cmd upon connect to the server
		///</summary>
		capaOnConnect,
		///<summary>
		/// issue CAPA command upon successful login procedure
		///</summary>
		capaOnLogin,
		///<summary>
		/// issue CAPA command in both cases
		///</summary>
		capaBoth
    } // TSBPOP3AutoCAPAMode


} // namespace SBPOP3Client
