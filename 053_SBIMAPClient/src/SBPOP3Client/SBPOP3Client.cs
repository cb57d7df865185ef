/*
 * Shared support for a POP3 client: numeric error codes with matching message templates, a scanner
 * that finds the CR LF pair ending a protocol line in a byte buffer, a helper that throws a state
 * error naming the current protocol state, and ordering of SASL mechanisms by client priority
 * filtered by server support. CompareSASLLists drives CompareSASLValues, repeatedly picking and
 * removing the highest-valued client entry. RaiseInvalidStateError looks up StateNames by the
 * numeric value of the state, so that array's order must line up with TSBPOP3State. EElPOP3Error
 * carries the codes and templates, and TSBPOP3MessageID pairs a message index with its server-side
 * ID.
 */
using System;
using SBUtils;
using SBStrUtils;
using SBStringList;

namespace SBPOP3Client
{
	public class __Global
	{
        #region BEGIN USER TYPES
        #endregion END USER TYPES

        #region BEGIN CONSTANTS
        /// <summary>
        /// Each SB_POP3 code below is this facility plus the protocol flag plus a running number,
        /// for example 106496 + 2048 + 1 = 108545 for SB_POP3_ERROR_NOT_CONNECTED.
        /// </summary>
        public const int ERROR_FACILITY_POP3 = 106496;
        /// (const) <summary>
        /// Used internally.
        /// </summary>
        public const int ERROR_POP3_PROTOCOL_ERROR_FLAG = 2048;
        /// (const) <summary>
        /// The client connection is closed.
        /// </summary>
        public const int SB_POP3_ERROR_NOT_CONNECTED = 108545;
        /// (const) <summary>
        /// Connection has already been established.
        /// </summary>
        public const int SB_POP3_ERROR_ALREADY_CONNECTED = 108546;
        /// (const) <summary>
        /// The operation is not allowed in the current state.
        /// </summary>
        public const int SB_POP3_ERROR_INVALID_STATE = 108547;
        /// (const) <summary>
        /// The maximum line length is less than 1000.
        /// </summary>
        public const int SB_POP3_ERROR_INVALID_LENGTH = 108548;
        /// (const) <summary>
        /// Too small buffer size.
        /// </summary>
        public const int SB_POP3_ERROR_SMALL_LENGTH = 108549;
        /// (const) <summary>
        /// Server address is empty.
        /// </summary>
        public const int SB_POP3_ERROR_NO_ADDRESS = 108550;
        /// (const) <summary>
        /// Server reply is empty.
        /// </summary>
        public const int SB_POP3_ERROR_EMPTY_REPLY = 108551;
        /// (const) <summary>
        /// Invalid server response format.
        /// </summary>
        public const int SB_POP3_ERROR_INVALID_REPLY = 108552;
        /// (const) <summary>
        /// Insufficient pre-allocated buffer.
        /// </summary>
        public const int SB_POP3_ERROR_INSUFFICIENT_BUFFER = 108553;
        /// (const) <summary>
        /// The server returned a too long line.
        /// </summary>
        public const int SB_POP3_ERROR_TOO_LONG_LINE = 108554;
        /// (const) <summary>
        /// The authorization failed.
        /// </summary>
        public const int SB_POP3_ERROR_AUTHORIZATION_FAILED = 108555;
        /// (const) <summary>
        /// The message retrieval failed.
        /// </summary>
        public const int SB_POP3_ERROR_MESSAGE_FAILED = 108556;
        /// (const) <summary>
        /// The message deletion failed.
        /// </summary>
        public const int SB_POP3_ERROR_DELETE_FAILED = 108557;
        /// (const) <summary>
        /// Failed to query the mailbox information.
        /// </summary>
        public const int SB_POP3_ERROR_MAILBOX_INFO_FAILED = 108558;
        /// (const) <summary>
        /// Failed to get the server's capabilities.
        /// </summary>
        public const int SB_POP3_ERROR_CAPABILITIES_FAILED = 108559;
        /// (const) <summary>
        /// Failed to start SSL session with the server.
        /// </summary>
        public const int SB_POP3_ERROR_SSL_SESSION_FAILURE = 108560;
        /// (const) <summary>
        /// Failed to retrieve ID of the specified message.
        /// </summary>
        public const int SB_POP3_ERROR_ID_INFO_FAILED = 108561;
        /// (const) <summary>
        /// Failed to retrieve IDs of all the messages.
        /// </summary>
        public const int SB_POP3_ERROR_ALLID_INFO_FAILED = 108562;
        /// (const) <summary>
        /// Failed to retrieve header of the specified message.
        /// </summary>
        public const int SB_POP3_ERROR_TOP_INFO_FAILED = 108563;
        /// (const) <summary>
        /// Failed to retrieve size of the specified message.
        /// </summary>
        public const int SB_POP3_ERROR_SIZE_INFO_FAILED = 108564;
        /// (const) <summary>
        /// Failed to retrieve size of the messages in mailbox.
        /// </summary>
        public const int SB_POP3_ERROR_LIST_INFO_FAILED = 108565;
        /// <summary>
        /// Distinct powers of two, so authorization methods can be combined with bitwise OR;
        /// popUser | popSASL gives 5 and each bit can be tested separately.
        /// </summary>
        public const short popUser = 0x0001;
        public const short popAPOP = 0x0002;
        public const short popSASL = 0x0004;
        /// <summary>
        /// Message templates; the %s and %d placeholders are filled from the Param arguments passed
        /// to the EElPOP3Error constructors alongside the template, in order.
        /// </summary>
        internal const String SPOP3ErrorNotConnected = "Cannot perform this operation on closed connection";
        internal const String SPOP3ErrorAlreadyConnected = "Cannot perform this operation on open connection";
        internal const String SPOP3ErrorInvalidLength = "Line length cannot be lesst then 1000 octets";
        internal const String SPOP3ErrorSmallLength = "Buffer of the specified size cannot hold the already received data";
        internal const String SPOP3ErrorNoServerAddress = "No POP3 server address specified";
        internal const String SPOP3ErrorEmptyReply = "Server reply cannot be empty";
        internal const String SPOP3ErrorInsufficientBuffer = "Insufficient buffer space";
        internal const String SPOP3ErrorTooLongLine = "Server response contains too long line";
        internal const String SPOP3ErrorNoApplicableSaslMechanisms = "No SASL mechanisms supported by both the client and the server";
        internal const String SPOP3ErrorNoAuthEnabled = "No authorization method allowed. At least one authorization method required";
        internal const String SPOP3ErrorMailboxInfoFailed = "Failed to get mailbox information. Server says: %s";
        internal const String SPOP3ErrorInvalidState = "This operation is not allowed in the current state: %s";
        internal const String SPOP3ErrorInvalidReply = "Invalid format of server reply: %s";
        internal const String SPOP3ErrorAuthorizationFailed = "Authorization failed. Server says: %s";
        internal const String SPOP3ErrorMessageFailed = "Failed to retrive the message #%d. Server says: %s";
        internal const String SPOP3ErrorDeleteFailed = "Failed to delete the message #%d. Server says: %s";
        internal const String SPOP3ErrorCapabilitiesFailed = "Failed to get capabilities. Server says: %s";
        internal const String SPOP3ErrorSSLSessionFailure = "Failed to establish SSL session. Server says: %s";
        internal const String SPOP3ErrorIdInfoFailed = "Failed to get ID of message #%d. Server says: %s";
        internal const String SPOP3ErrorAllIdInfoFailed = "Failed to get all IDs. Server says: %s";
        internal const String SPOP3ErrorTOPInfoFailed = "Failed to get header of message #%d. Server says: %s";
        internal const String SPOP3ErrorLISTInfoFailed = "Failed to get size list. Server says: %s";
        internal const int EXPIRE_NEVER = -1;
        #endregion END CONSTANTS

        #region BEGIN VARIABLES
        /// <summary>
        /// Counter raised by one on each TickCounter call; nothing in this file reads or resets it.
        /// </summary>
        internal static long G_TickCounter = 0;
        #endregion END VARIABLES

        #region BEGIN METHODS
        internal static void TickCounter()
        {
            G_TickCounter++;
        }
        
        /// <summary>
        /// Returns the index of the CR in the first CR LF pair that lies wholly inside the window
        /// from StartIndex spanning Count bytes, or -1. A null buffer counts as length 0, so any
        /// StartIndex fails the range check and -1 comes back; a Count below 2 cannot hold a pair
        /// and also gives -1.
        /// </summary>
        internal static int CRLFPos(byte[] Buffer, int StartIndex, int Count)
        {
            int
                BufferLen = 0;
            int
                LastPos = 0;
            int
                Result;
            Result = -1;
            BufferLen = (Buffer != null) ? ((System.Array)Buffer).Length : 0;
            if (
                ((StartIndex < 0) || (StartIndex >= BufferLen)) ||
                (Count < 2)
            )
                return Result;
            // The window end is clamped to the buffer length when it runs past it or when
            // StartIndex + Count overflows to a negative number.
            LastPos = StartIndex + Count;
            if (
                (LastPos > BufferLen) ||
                (LastPos < 0)
            )
                LastPos = BufferLen;
            // LastPos becomes the last index in the window and the loop stops one before it, so
            // Buffer[i + 1] never leaves the window. Example: "AB\r\n" with start 0 and count 4
            // gives LastPos 3, i runs 0 to 2 and returns 2; a 10-byte buffer with start 8 and
            // count 5 clamps to 10, then 9, and checks only the pair at 8 and 9.
            LastPos --;
            int _for_to_ = LastPos - 1;
            for (int i = StartIndex; i <= _for_to_; i++)
                if (
                    (Buffer[i] == 13) &&
                    (Buffer[i + 1] == 10)
                )
                    return i;
            return -1;
        }
        
        /// <summary>
        /// Searches from StartIndex to the end of the buffer; a StartIndex at or past the end
        /// yields -1 through the range check in the three-argument overload.
        /// </summary>
        internal static int CRLFPos(byte[] Buffer, int StartIndex)
        {
            return CRLFPos(Buffer, StartIndex, ((Buffer != null) ? ((System.Array)Buffer).Length : 0) - StartIndex);
        }
        
        /// <summary>
        /// Searches the whole buffer from index 0.
        /// </summary>
        internal static int CRLFPos(byte[] Buffer)
        {
            return CRLFPos(Buffer, 0, (Buffer != null) ? ((System.Array)Buffer).Length : 0);
        }
        
        /// <summary>
        /// Always throws; the state's name is inserted into the %s of SPOP3ErrorInvalidState, so a
        /// transaction-state call reads "...current state: TRANSACTION".
        /// </summary>
        internal static void RaiseInvalidStateError(TSBPOP3State State)
        {
            throw new EElPOP3Error(
                SB_POP3_ERROR_INVALID_STATE, 
                SPOP3ErrorInvalidState,
                __Global.StateNames[(int)State]
            );
        }
        
        internal static bool CompareSASLValues(TElStringList CompareList, int I, int K)
        {
            String
                s1 = null;
            String
                s2 = null;
            int
                p = 0;
            int
                nMax1 = 0;
            int
                nMax2 = 0;
            bool
                Result;
            Result = false;
            s1 = CompareList.get_Strings(I);
            s2 = CompareList.get_Strings(K);
            p = SBStrUtils.__Global.StringIndexOf(s1, (char)61);
            // nMax1 first holds the position of '=' in s2 and is reused two lines below for s1's
            // parsed number.
            nMax1 = SBStrUtils.__Global.StringIndexOf(s2, (char)61);
            s1 = SBStrUtils.__Global.StringSubstring(s1, p + 1);
            s2 = SBStrUtils.__Global.StringSubstring(s2, nMax1 + 1);
            nMax1 = SBStrUtils.__Global.StrToIntDef(s1, -1);
            nMax2 = SBStrUtils.__Global.StrToIntDef(s2, -1);
            if (
                (nMax1 != -1) &&
                (nMax2 != -1) &&
                (nMax1 > nMax2)
            )
                Result = true;
            SBUtils.__Global.ReleaseString(ref s1);
            SBUtils.__Global.ReleaseString(ref s2);
            return Result;
        }
        
        /// <summary>
        /// Orders the client's name=value SASL entries by descending value and keeps only names the
        /// server list also holds. Example: client {PLAIN=1, CRAM-MD5=5, LOGIN=3} and server
        /// {PLAIN, CRAM-MD5} give [CRAM-MD5, PLAIN]. If nothing matches, Result is never assigned
        /// and null is returned, not an empty array.
        /// </summary>
        internal static String[] CompareSASLLists(TElStringList ClientList, TElStringList ServerList)
        {
            int
                nMax = 0;
            int
                k = 0;
            String
                s1 = null;
            TElStringList
                s = null;
            String[]
                Result = null;
            s = new TElStringList();
            try {
                // All removals below happen on the separate list s, so entries are never removed
                // from ClientList.
                s.Assign((TElStringList)ClientList);
                k = 1;
                while (true)
                {
                    // Each pass removes exactly one entry from s, so the loop runs once per client
                    // entry and then stops.
                    if (((System.Collections.ArrayList)s).Count <= 0)
                        break;
                    // Starting the candidate at 0 and replacing it only on a strictly greater
                    // value means ties keep the earlier entry, and entries whose value does not
                    // parse are picked only when no parsed value beats them.
                    nMax = 0;
                    int _for_to_ = ((System.Collections.ArrayList)s).Count - 1;
                    for (int i = 0; i <= _for_to_; i++)
                        if (CompareSASLValues(s, i, nMax))
                            nMax = i;
                    // Only the name part before '=' is taken, and the server list is searched for
                    // an entry equal to that name.
                    s1 = s.Name(nMax);
                    if (ServerList.IndexOf(s1) >= 0)
                    {
                        // Result grows by one slot per match; k starts at 1, so the new name goes
                        // in slot k - 1 and the order of selection is kept.
                        SBUtils.__Global.SetLength(ref Result, k);
                        Result[k - 1] = s1;
                        k ++;
                    }
                    SBUtils.__Global.ReleaseString(ref s1);
                    s.RemoveAt(nMax);
                }
            }
            finally
            {
                // The finally block frees the working list even when a comparison or list call
                // throws.
                object tmps_freeandnil_obj;
                tmps_freeandnil_obj = s;
                SBUtils.__Global.FreeAndNil(ref tmps_freeandnil_obj);
                s = (TElStringList)tmps_freeandnil_obj;
            }
            return Result;
        }
        
        /// <summary>
        /// Indexed by the integer value of TSBPOP3State in RaiseInvalidStateError, so the entries
        /// must follow the enum's order: AUTHORIZATION at 0, TRANSACTION at 1, UPDATE at 2.
        /// </summary>
        private static readonly String[] StateNames = 
        { 
            "AUTHORIZATION", 
            "TRANSACTION", 
            "UPDATE"
        };
        #endregion END METHODS
    }

	/// <summary>
	/// Declares no members of its own; it exposes everything in __Global through inheritance.
	/// </summary>
	public class Unit : __Global
	{
        #region BEGIN USER TYPES
        #endregion END USER TYPES

        #region BEGIN CONSTANTS
        #endregion END CONSTANTS

        #region BEGIN VARIABLES
        #endregion END VARIABLES

        #region BEGIN METHODS
        #endregion END METHODS
    }

	

	#region SBClasses unit

	#region EElPOP3Error

	/// <summary>
	/// POP3-specific exception; every constructor passes its arguments unchanged to
	/// ESecureBlackboxError, and the template plus Param overloads fill the placeholders of the
	/// SPOP3Error strings.
	/// </summary>
	public class EElPOP3Error : ESecureBlackboxError
	{
		#region Construction

		/// <summary>
		/// Overloads taking ASupplErrorCode carry a second code next to the main SB_POP3 error
		/// code, along with the template and its parameters.
		/// </summary>
		public EElPOP3Error(int AErrorCode, int ASupplErrorCode, String AMessageFormat, String Param1, String Param2)
			: 		base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) 
			{ }

		public EElPOP3Error(int AErrorCode, int ASupplErrorCode, String AMessageFormat, int Param1, String Param2)
			: 		base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) 
			{ }

		public EElPOP3Error(int AErrorCode, int ASupplErrorCode, String AMessageFormat, int Param1, int Param2)
			: 		base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) 
			{ }

		public EElPOP3Error(int AErrorCode, int ASupplErrorCode, String AMessageFormat, int Param1)
			: 		base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) 
			{ }

		public EElPOP3Error(int AErrorCode, int ASupplErrorCode, String AMessageFormat, String Param1)
			: 		base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) 
			{ }

		public EElPOP3Error(int AErrorCode, String AMessageFormat, int Param1, int Param2, int Param3, int Param4)
			: 		base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) 
			{ }

		public EElPOP3Error(int AErrorCode, String AMessageFormat, int Param1, int Param2, int Param3)
			: 		base(AErrorCode, AMessageFormat, Param1, Param2, Param3) 
			{ }

		public EElPOP3Error(int AErrorCode, String AMessageFormat, String Param1, int Param2, int Param3)
			: 		base(AErrorCode, AMessageFormat, Param1, Param2, Param3) 
			{ }

		public EElPOP3Error(int AErrorCode, String AMessageFormat, String Param1, String Param2)
			: 		base(AErrorCode, AMessageFormat, Param1, Param2) 
			{ }

		public EElPOP3Error(int AErrorCode, String AMessageFormat, int Param1, int Param2)
			: 		base(AErrorCode, AMessageFormat, Param1, Param2) 
			{ }

		public EElPOP3Error(int AErrorCode, String AMessageFormat, int Param1, String Param2)
			: 		base(AErrorCode, AMessageFormat, Param1, Param2) 
			{ }

		public EElPOP3Error(int AErrorCode, String AMessageFormat, String Param1, int Param2)
			: 		base(AErrorCode, AMessageFormat, Param1, Param2) 
			{ }

		public EElPOP3Error(int AErrorCode, String AMessageFormat, int Param1)
			: 		base(AErrorCode, AMessageFormat, Param1) 
			{ }

		public EElPOP3Error(int AErrorCode, String AMessageFormat, String Param1)
			: 		base(AErrorCode, AMessageFormat, Param1) 
			{ }

		/// <summary>
		/// Passes AInsertErrorCodeToMessage to the base, which decides whether the numeric code is
		/// added to the message text.
		/// </summary>
		public EElPOP3Error(int AErrorCode, String AMessage, bool AInsertErrorCodeToMessage)
			: 		base(AErrorCode, AMessage, AInsertErrorCodeToMessage) 
			{ }

		/// <summary>
		/// Keeps the causing exception as InnerException, so the lower-level failure stays
		/// available to the caller.
		/// </summary>
		public EElPOP3Error(int AErrorCode, String AMessage, Exception InnerException)
			: 		base(AErrorCode, AMessage, InnerException) 
			{ }

		public EElPOP3Error(int AErrorCode, int ASupplErrorCode, String AMessage)
			: 		base(AErrorCode, ASupplErrorCode, AMessage) 
			{ }

		public EElPOP3Error(int AErrorCode, String AMessage)
			: 		base(AErrorCode, AMessage) 
			{ }

		public EElPOP3Error(String AMessage)
			: 		base(AMessage) 
			{ }

		#endregion Construction
	}
	#endregion EElPOP3Error

	#region TSBPOP3MessageID

	/// <summary>
	/// Because this is a struct, each copy holds its own ID reference; Dispose works only on the
	/// copy it is called on, and other copies keep their ID.
	/// </summary>
	public struct TSBPOP3MessageID : IDisposable
	{
		/// <summary>
		/// Message index.
		/// </summary>		
		public int Index;
		
		/// <summary>
		/// Message ID.
		/// </summary>		
		public String ID;

        #region IDisposable implementation
        public void Dispose()
        {
            // ReleaseString takes the field by ref, so it acts on this instance's own ID field and
            // on no other copy.
            SBUtils.__Global.ReleaseString(ref ID);
        }
        #endregion
    }
    #endregion TSBPOP3MessageID
    #endregion SBClasses unit
}
