/*
 * Declares the enums, callback delegate types and small static holder classes used across the FTPS
 * client code. Each holder class has a single public mutable static Value field, set to 0 or null;
 * TFTPCodeSet's array is left null.
 */
using System.Security.Cryptography;
using SBASN1;
using SBConstants;
using SBUtils;
using SBPublicKeyCrypto;

namespace SBSimpleFTPS
{
	/// <summary>
	/// Chunks start as tcsPrepared, become tcsActive in Run and end as tcsSucceeded or tcsFailed
	/// when their thread finishes; Execute moves a failed chunk to tcsSucceeded after retrying its
	/// range.
	/// </summary>
	public enum TSBFTPSTransferChunkState {tcsPrepared, tcsActive, tcsSucceeded, tcsFailed};

	internal static class TSBFTPSSLState {
		public static short Value = 0;
	}
	
	internal static class TSBFTPTransferType {
		public static short Value = 0;
	}
	
	internal static class TSBFTPAuthCmd {
		public static short Value = 0;
	}
	
	internal static class TSBFTPProxyType {
		public static short Value = 0;
	}
	
	internal static class TSBFileEntryFormat {
		public static short Value = 0;
	}
	
	internal static class TSBFileEntryType {
		public static short Value = 0;
	}
	
	internal static class TSBFTPState {
		public static short Value = 0;
	}
	
	internal static class TSBFTPCheckMethod {
		public static short Value = 0;
	}

    /// <summary>
    /// SignedHash is passed by reference so the handler can return its result through it.
    /// </summary>
    public delegate void TSBFTPSRemoteSignEvent(object Sender, bool DataChannel,
		TElPublicKeyMaterial KeyMaterial, TElPublicKeyCrypto Crypto,
		byte[] Hash, ref byte[] SignedHash);
		
	internal static class TSBFTPOption {
		public static int Value = 0;
	}
	
	internal static class TSBFTPOptions {
		public static int Value = 0;
	}
	
	internal static class TFTPCodeSet {
		public static short[] Value;
	}
	
	internal static class TSBFTPProxySettings {
		public static TElFTPProxySettings Value = null;
	}

	public delegate void TSBFTPSRenegotiationRequestEvent(object Sender, bool DataChannel, ref bool Allow);

	public delegate void TSBFTPSBinaryDataEvent(object Sender, byte[] Data);

	public delegate void TSBFTPSTextDataEvent(object Sender, byte[] TextLine);

	public delegate void TSBFTPSTextDataAsStringEvent(object Sender, string TextLine);

	/// <summary>
	/// FileName and Force are passed by reference so the handler can hand back new values.
	/// </summary>
	public delegate void TSBFTPSFileNameChangeNeededEvent(object Sender, ref string FileName, ref bool Force);

	/// <summary>
	/// Handled is passed by reference so the handler can report back to the caller; Success below
	/// works the same way.
	/// </summary>
	public delegate void TSBFTPSBeforeParseFileListEntry(object Sender, string Entry, TElFTPFileInfo FileInfo, ref bool Handled);

	public delegate void TSBFTPSAfterParseFileListEntry(object Sender, string Entry, TElFTPFileInfo FileInfo, ref bool Success);

	public enum TSBFtpFileOperation {ffoDownloadFile, ffoUploadFile, ffoDeleteFile, ffoMakeDir};
}
