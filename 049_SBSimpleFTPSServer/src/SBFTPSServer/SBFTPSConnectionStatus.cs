/*
 * Declares the shared FTPS server types: a three-state public connection status, a six-state
 * internal status, the kinds of file-list entries, and the callback signatures that server events
 * use. Most callbacks take `ref` parameters (Allow, Success, Ignore, ErrorCode, Port, Reply and
 * others) so that a handler reports its decision or result back through the same argument it was
 * given. Two internal static classes each hold one process-wide static int, shared by every caller
 * and left at 0 unless something assigns it.
 */
using System;
using System.IO;
using SBUtils;
using SBConstants;
using SBSocket;
using SBX509;
using SBSSLCommon;
using SBCustomCertStorage;
using SBRandom;
using SBCryptoProv;
using SBThreading;
using SBSHA2;
using SBUsers;
using SBFTPSServer;
using SBSSLServer;
using SBHTTPSConstants;
using SBHTTPSClient;
using SBASN1Tree;
using SBPKCS7;
using SBPEM;
using SBEncoding;
using SBPKCS7Utils;
using SBPKCS12;
using SBOCSPClient;
using SBASN1;
using SBCRLStorage;
using SBSSHCommon;
using SBRSA;
using SBDSA;
using SBSSLConstants;
using SBXMLUtils;
using SBXMLDefs;
using SBRC4;
using SBHMAC;
using SBHashFunction;
using SBSharedResource;
using SBEncoding;
using SBASN1Tree;
using SBPKCS11;
using SBConstants;
using SBDSA;
using SBHMAC;
using SBHashFunction;
using SBSSHCommon;
using SBRC4;
using SBSHA2;
using SBDSA;
using SBRSA;

namespace SBFTPSServer
{
	/// <summary>
	/// Coarse status passed by `ref` to TSBFTPSServerDataConnectionNeededEvent; with no explicit
	/// values the members are 0, 1 and 2 in the order listed.
	/// </summary>
	public enum TSBFTPSConnectionStatus : int
	{
		fcsDisconnected,
		fcsPending,
		fcsConnected
	}

	/// <summary>
	/// Finer status with separate values for the TLS handshake and TLS shutdown, which the public
	/// enum has no states for; members are numbered 0 through 5 in order.
	/// </summary>
	public enum TSBFTPSInternalConnectionStatus : int
	{
		fcisNotConnected,
		fcisPending,
		fcisEstablishingSSL,
		fcisConnected,
		fcisShuttingDownSSL,
		fcisDisconnected
	}

	/// <summary>
	/// Code and Reply are `ref`, so a handler can change the reply before it is sent; Command is
	/// read-only context.
	/// </summary>
	public delegate void TSBFTPSServerBeforeSendReplyEvent(System.Object Sender, ref int Code, ref String Reply, String Command);
	public delegate void TSBFTPSServerCommandProcessedEvent(System.Object Sender, String Command, int ReplyCode);
	/// <summary>
	/// Setting Ignore to true through the `ref` argument is how a handler signals that the command
	/// should be skipped.
	/// </summary>
	public delegate void TSBFTPSServerCommandReceivedEvent(System.Object Sender, String Command, String Parameters, ref bool Ignore);
	public delegate void TSBFTPSServerCommandUnhandledEvent(System.Object Sender, String Command, String Parameters, ref bool Ignore);
	public delegate void TSBFTPSServerDataConnectionCloseEvent(System.Object Sender);
	/// <summary>
	/// The handler writes the resulting data connection status back into Status.
	/// </summary>
	public delegate void TSBFTPSServerDataConnectionNeededEvent(System.Object Sender, ref TSBFTPSConnectionStatus Status);
	public delegate void TSBFTPSServerDataPortChangeEvent(System.Object Sender, String Address, int Port, ref bool Success);
	/// <summary>
	/// A handler can replace Directory and report failure through ErrorCode, both by `ref`.
	/// </summary>
	public delegate void TSBFTPSServerDirectoryRequestEvent(System.Object Sender, ref String Directory, ref int ErrorCode);
	public delegate void TSBFTPSServerEstablishSecureConnectionEvent(System.Object Sender, SBSSLServer.TElSSLServer Server);
	/// <summary>
	/// The handler returns the chosen Port and whether it succeeded, both by `ref`.
	/// </summary>
	public delegate void TSBFTPSServerExtPassiveModeRequestEvent(System.Object Sender, String Protocol, ref int Port, ref bool Success);
	public delegate void TSBFTPSServerFileAllocateEvent(System.Object Sender, long Size, ref bool Success);
	public delegate void TSBFTPSServerFileInfoNeededEvent(System.Object Sender, String Path, TElFTPSServerFileInfo Info, ref int ErrorCode);
	public delegate void TSBFTPSServerFileListItemRequestEvent(System.Object Sender, TElFTPSServerFileInfo Item, ref int ErrorCode);
	public delegate void TSBFTPSServerFileRenameRequestEvent(System.Object Sender, String OldName, String NewName, ref int ErrorCode);
	public delegate void TSBFTPSServerFileRequestEvent(System.Object Sender, String Path, ref int ErrorCode);

	public enum TSBFTPSServerFileType : int
	{
		fstFile,
		fstDirectory,
		fstCurrentDirectory
	}
	#pragma warning disable 0649

	/// <summary>
	/// Holds one static int in place of an attribute type; since it is static, a change is seen by
	/// every user of the class.
	/// </summary>
	internal static class TSBFTPSServerFileAttribute
	{
		public static int Value;	
	}
	/// <summary>
	/// Same single shared static int pattern as TSBFTPSServerFileAttribute.
	/// </summary>
	internal static class TSBFTPSServerFileAttributes
	{
		public static int Value;	
	}
	public delegate void TSBFTPSServerHostRequestEvent(System.Object Sender, String Host, ref int ErrorCode);
	public delegate void TSBFTPSServerInformationRequestEvent(System.Object Sender, ref String Information);
	/// <summary>
	/// Both Address and Port are `ref`, so the handler supplies the passive endpoint.
	/// </summary>
	public delegate void TSBFTPSServerPassiveModeRequestEvent(System.Object Sender, ref String Address, ref int Port, ref bool Success);
	public delegate void TSBFTPSServerPasswordAuthEvent(System.Object Sender, String Login, String Password, ref bool Allow);
	public delegate void TSBFTPSServerRestartTransferRequestEvent(System.Object Sender, long Offset, ref bool Success);
	public delegate void TSBFTPSServerSiteCommandEvent(System.Object Sender, String Parameters, ref int ErrorCode, ref String Response);
	public delegate void TSBFTPSServerTransferProgressEvent(System.Object Sender, long Progress, long Total, ref bool Abort);
	/// <summary>
	/// Allow and NeedsPassword are separate outputs, so a handler can accept a login without asking
	/// for a password.
	/// </summary>
	public delegate void TSBFTPSServerUsernameReceivedEvent(System.Object Sender, String Login, ref bool Allow, ref bool NeedsPassword);

    #pragma warning restore 0649
}
