/*
 * Shared constants and helpers for the IMAP client: error codes and message texts, bit masks for
 * mailbox attributes, message flags and STATUS items, and small routines that find CRLF in a byte
 * buffer, test for ASCII, reshape date strings and build STATUS item lists. Unit derives from
 * __Global, so the members are reachable through either name.
 */
using System;

using SBStrUtils;
using SBSocket;
using SBUtils;
using SBX509;


using SBMessages;

using SBIMAPUtils;

namespace SBIMAPClient
{
public class __Global
{
	/// <summary>
	/// Each SB_IMAP_ERROR_* code equals this facility plus the protocol flag plus a small index:
	/// 90112 + 2048 + 1 = 92161 for NOT_CONNECTED, up to + 14 = 92174.
	/// </summary>
	public const int ERROR_FACILITY_IMAP = 90112;
	public const int ERROR_IMAP_PROTOCOL_ERROR_FLAG = 0x00000800;
	
	public const int SB_IMAP_ERROR_NOT_CONNECTED = 92161;
	public const int SB_IMAP_ERROR_ALREADY_CONNECTED = 92162;
	public const int SB_IMAP_ERROR_NO_ADDRESS = 92163;
	public const int SB_IMAP_ERROR_FAILURE = 92164;
	public const int SB_IMAP_ERROR_PROTOCOL = 92165;
	public const int SB_IMAP_ERROR_NO_REPLY = 92166;
	public const int SB_IMAP_ERROR_BAD_REPLY = 92167;
	public const int SB_IMAP_ERROR_INVALID_LENGTH = 92168;
	public const int SB_IMAP_ERROR_SMALL_LENGTH = 92169;
	public const int SB_IMAP_ERROR_TOO_LONG_LINE = 92170;
	public const int SB_IMAP_ERROR_TLSNOTSUPPORTED = 92171;
	public const int SB_IMAP_ERROR_INVALID_STATE = 92172;
	public const int SB_IMAP_ERROR_NO_SALS_MECHANISM = 92173;
	public const int SB_IMAP_ERROR_AUTHORIZATION_FAILED = 92174;
	
	public const short imapLOGIN = 1;
	public const short imapSASL = 2;
	
	public const short imapNoSelect = 0x0001;
	public const short imapNoInferiors = 0x0002;
	public const short imapMarked = 0x0004;
	public const short imapUnmarked = 0x0008;
	public const short imapHasChildren = 0x0010;
	public const short imapHasNoChildren = 0x0020;
	
	public const short imapUnknownFlag = 0x0000;
	public const short imapAnsweredFlag = 0x0001;
	public const short imapFlaggedFlag = 0x0002;
	public const short imapDeletedFlag = 0x0004;
	public const short imapSeenFlag = 0x0008;
	public const short imapDraftFlag = 0x0010;
	public const short imapSpecialFlag = 0x0020;
	public const short imapRecentFlag = 0x0040;
	
	public const short imapStatusMessages = 0x0001;
	public const short imapStatusUnseen = 0x0002;
	public const short imapStatusRecent = 0x0004;
	public const short imapStatusUidNext = 0x0008;
	public const short imapStatusUidValidity = 0x0010;
	
	/// <summary>
	/// Equals int.MaxValue, the largest value an int message number can hold.
	/// </summary>
	public const int imapLastMessage = 0x7FFFFFFF;
	public const int imapSendBufferSize = 0x0010000;
	
	/// <summary>
	/// A single static counter shared by every client in the process; TickCounter only increments
	/// it.
	/// </summary>
	internal static long G_TickCounter = 0;
	internal static void TickCounter()
	{
		G_TickCounter++;
	}
	
	/// <summary>
	/// Returns the index of the CR in the first CR LF pair lying wholly within
	/// StartIndex..StartIndex+Count-1, or -1. An out-of-range start or a Count below 2 gives -1 at
	/// once. An end past the buffer, or one that wrapped negative, is clamped to the buffer length.
	/// The last index tried is end-2, so Buffer[I+1] stays inside the window. For "AB\r\n" with
	/// start 0 and count 4, Z becomes 2 and the match is at 2.
	/// </summary>
	internal static int CRLFPos(byte[] Buffer, int StartIndex, int Count)
	{
		int I, Z;
		int Result = -1;
		if ((StartIndex < 0 || StartIndex >= (Buffer == null ? 0 : Buffer.Length)) || Count < 2)
		{
			return Result;
		}
		Z = StartIndex + Count;
		if (Z > (Buffer == null ? 0 : Buffer.Length) || Z < 0)
			Z = Buffer == null ? 0 : Buffer.Length;
		Z -= 2;
		int stop = Z;
		I = StartIndex;
		if (I <= stop)
		{
			// Turns the inclusive bound into the exclusive one that the do-while compares against.
			stop++;
			do 
			{
				if (((byte)Buffer[I]) == (byte)0x0D && ((byte)Buffer[I+1]) == (byte)0x0A)
				{
					return I;
				}
				I++;
			} while (I != stop);
		}
		return -1;
	}
	
	internal static int CRLFPos(byte[] Buffer, int StartIndex)
	{
		return CRLFPos(Buffer, StartIndex, (Buffer == null ? 0 : Buffer.Length) - StartIndex);
	}
	
	internal static int CRLFPos(byte[] Buffer)
	{
		return CRLFPos(Buffer, 0, Buffer == null ? 0 : Buffer.Length);
	}
	
	/// <summary>
	/// Indexes the state-name table by the enum's ordinal; only three names exist, so an ordinal
	/// above 2 would throw IndexOutOfRangeException instead.
	/// </summary>
	internal static void RaiseInvalidStateError(TSBIMAPState State)
	{
		throw new EElIMAPError(SB_IMAP_ERROR_INVALID_STATE, SIMAPErrorInvalidState, SIMAPStateNames[(int)State]);
	}
	
	/// <summary>
	/// Stops at the first character with code 127 or above, so DEL also counts as non-ASCII; a null
	/// or empty string gives true.
	/// </summary>
	internal static bool StringIsASCII(string Str)
	{
		int I, Z;
		bool Result = true;
		Z = (Str == null ? 0 : Str.Length) - 1;
		for (I = 0; I <= Z; I++)
		{
			if (Str[I] >= 127)
			{
				Result = false;
				break;
			}
		}
		return Result;
	}
	
	/// <summary>
	/// Acts only on strings longer than 10 characters whose characters at 2 and 6 are both
	/// CharFrom. It replaces just those two characters with CharTo and returns anything else
	/// unchanged.
	/// </summary>
	internal static string ChangeTimeString(string Value, char CharFrom, char CharTo)
	{
		string result;
		if ((Value == null ? 0 : Value.Length) > 10 && Value[2] == CharFrom && Value[6] == CharFrom)
			result = SBStrUtils.__Global.StringSubstring(Value, 0, 2) + new string(CharTo, 1) + SBStrUtils.__Global.StringSubstring(Value, 3, 3) + new string(CharTo, 1) + SBStrUtils.__Global.StringSubstring(Value, 7);
		else
			result = Value;
		return result;
	}
	
	/// <summary>
	/// Appends a space-prefixed keyword for each set bit, in a fixed order; Items = 0x0003 gives "
	/// MESSAGES UNSEEN". Zero gives the empty string, and bits above 0x0010 are ignored.
	/// </summary>
	internal static string FormatStatusItems(short Items)
	{
		System.Text.StringBuilder Str;
		string Result = SBStrUtils.__Global.EmptyString;
		if (Items == 0)
			return Result;
		Str = new System.Text.StringBuilder();
		if ((Items & imapStatusMessages) != 0)
			Str.Append(" MESSAGES");
		if ((Items & imapStatusUnseen) != 0)
			Str.Append(" UNSEEN");
		if ((Items & imapStatusRecent) != 0)
			Str.Append(" RECENT");
		if ((Items & imapStatusUidNext) != 0)
			Str.Append(" UIDNEXT");
		if ((Items & imapStatusUidValidity) != 0)
			Str.Append(" UIDVALIDITY");
		return Str.ToString();
	}

	private static readonly string[] SIMAPStateNames = new string[]{"Not Authenticated", "Authenticated", "Selected"};
	
	/// <summary>
	/// The %s and %d placeholders are filled from the Param arguments passed to the EElIMAPError
	/// constructors.
	/// </summary>
	internal const string
		SIMAPErrorNotConnected = "Cannot perform this operation on closed connection",
		SIMAPErrorAlreadyConnected = "Cannot perform this operation on open connection",
		SIMAPErrorInvalidLength = "Line length cannot be lesst then 1000 octets",
		SIMAPErrorSmallLength = "Buffer of the specified size cannot hold the already received data",
		SIMAPErrorNoServerAddress = "No IMAP server address specified",
		SIMAPErrorEmptyReply = "Server reply cannot be empty",
		SIMAPErrorInsufficientBuffer = "Insufficient buffer space",
		SIMAPErrorTooLongLine = "Server response contains too long line",
		SIMAPErrorNoApplicableSaslMechanisms = "No SASL mechanisms supported by both the client and the server",
		SIMAPErrorMailAssemblyFailed = "Mail message assembly failed",
		SIMAPErrorInvalidState = "This operation is not allowed in the current state: %s",
		SIMAPErrorInvalidReply = "Invalid format of server reply: %s",
		SIMAPErrorAuthorizationFailed = "Authorization failed. %sServer says: %s",
		SIMAPErrorAuthorizationProtocolError = "Protocol %s error: %s. ",
		SIMAPErrorMessageFailed = "Failed to retrive the message #%d. Server says: %s",
		SIMAPErrorDeleteFailed = "Failed to delete the message #%d. Server says: %s",
		SIMAPErrorMailboxInfoFailed = "Failed to get mailbox information. Server says: %s",
		SIMAPErrorCapabilitiesFailed = "Failed to get capabilities. Server says: %s",
		SIMAPErrorSSLSessionFailure = "Failed to establish SSL session. Server says: %s",
		SIMAPServerError = "Server has reported the error: %s",
		SIMAPServerOperationalError = "Server has reported operational error: %s";

	internal const int EXPIRE_NEVER = -1;
}

public class Unit : __Global
{
}
}
