/*
 * Declares the event delegate types and the priority, socket state and channel state enums used by
 * SSH port forwarding, plus its error codes, message texts, default buffer and cache sizes, and
 * its own tick counter. Several delegates pass ref parameters, so a handler answers by setting
 * them (chosen auth method, cancel, accept, allow, reject).
 */
using System;
using SBUtils;
using SBConstants;

namespace SBSSHForwarding
{
	#region Types

	public delegate void TSBSSHBeforeConnectingEvent(Object Sender, SBSSHClient.TElSSHClient Client, SBSocket.TElSocket Socket);

	public delegate void TSBSSHLPFAcceptEvent(Object Sender, SBSocket.TElSocket Socket);

	public delegate void TSBSSHConnectionErrorEvent(Object Sender, TElSSHForwardedConnection Conn, int ErrorCode);

	public delegate void TSBSSHConnectionEvent(Object Sender, TElSSHForwardedConnection Conn);

	/// <summary>
	/// AuthMethods lists the methods on offer; the handler writes its pick to AuthMethod, or sets
	/// Cancel.
	/// </summary>
	public delegate void TSBSSHSocksAuthMethodChooseEvent(Object Sender, TElSSHForwardedConnection Conn, int[] AuthMethods, ref int AuthMethod, ref bool Cancel);

	public delegate void TSBSSHSocksAuthPasswordEvent(Object Sender, TElSSHForwardedConnection Conn, string Username, string Password, ref bool Accept);

	public delegate void TSBSSHSocksConnectEvent(Object Sender, TElSSHForwardedConnection Conn, string DestHost, int DestPort, ref bool Allow);

	public delegate void TSBSSHTunnelEvent(Object Sender, TElSSHForwardingTunnel Tunnel);

	/// <summary>
	/// Setting Reject in the handler tells the caller to refuse the accepted socket.
	/// </summary>
	public delegate void TSBSSHSocketAcceptEvent(Object Sender, SBSocket.TElSocket Socket, ref bool Reject);

	public enum TSBSSHForwardingPriority
	{
		sfpLow,
		sfpNormal,
		sfpHigh
	}

	/// <summary>
	/// Members are listed in lifecycle order, from establishing through active and closing to
	/// closed.
	/// </summary>
	public enum TSBSSHForwardingSocketState
	{
		fssEstablishing,
		fssActive,
		fssClosing,
		fssClosed
	}

	public enum TSBSSHForwardingChannelState
	{
		fcsEstablishing,
		fcsActive,
		fcsClosing,
		fcsClosed
	}

	#endregion

	#region Global

	public static class __Global
	{
		#region Const

		/// <summary>
		/// The two codes sit next to each other at 0x6001 and 0x6002.
		/// </summary>
		public const int ERROR_SSH_TCP_CONNECTION_FAILED = 0x6001;

		public const int ERROR_SSH_TCP_BIND_FAILED = 0x6002;

		/// <summary>
		/// {0} is a composite-format slot for the error code when passed to string.Format.
		/// </summary>
		internal const string SConnError = "SSH connection error ({0})";

		internal const string SIndexOutOfBounds = "Index out of bounds ({0})";
		internal const string SFailedToBindServerSocket = "Failed to bind server socket";
		internal const string SAlreadyOpened = "Component is already connected";
		internal const string SConnFailed2 = "SSH connection failed";
		internal const string SOnKeyValidateNotAssigned = "OnKeyValidate event handler is not assigned to the event";
		internal const string SAbstractError = "Abstract error";
		internal const string SListenError = "Listen error";
		internal const string SSSHConnectionNotFound = "SSH connection not found";
		internal const string SUnassignedValidationHandler = "Key validation handler is not assigned. Please handle the OnKeyValidate event and implement proper certificate key code there.";

		/// <summary>
		/// 1024 * 512 = 524288 bytes (512 KiB), the same default as the write buffer.
		/// </summary>
		internal const int SB_DEF_SOCKET_READ_BUFFER_SIZE = 1024 * 512;

		internal const int SB_DEF_SOCKET_WRITE_BUFFER_SIZE = 1024 * 512;

		/// <summary>
		/// 1048576 bytes is 1 MiB.
		/// </summary>
		internal const int SB_DEF_MAX_CACHE_SIZE = 1048576;

		#endregion

		#region internal methods

		internal static long G_TickCounter = 0;

		/// <summary>
		/// Always returns true after counting; the full qualified name below picks this class's
		/// counter, not the one in SBSSHClient.
		/// </summary>
		internal static bool TickCounter()
		{
			bool result;
			SBSSHForwarding.__Global.G_TickCounter++;
			result = true;
			return result;
		}

		#endregion

	}

	#endregion

}
