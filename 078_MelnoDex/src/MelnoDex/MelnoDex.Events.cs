using System.IO;

namespace MelnoDex
{
	/// <summary>Asks for the password of Param (an entry); Cancel ends the asking.</summary>
	public delegate void TSBZipPasswordNeededEvent(object Sender, object Param, ref string Passphrase, ref bool Cancel);
	/// <summary>Certificate is the recipient whose private key decrypts Param; the handler gives it its key.</summary>
	public delegate void TSBZipPrivateKeyNeededEvent(object Sender, object Param, SBX509.TElX509Certificate Certificate);
	public delegate void TSBZipProgressEvent(object Sender, ulong Processed, ulong Total, ulong OverallProcessed, ulong OverallTotal, ref bool Cancel);
	/// <summary>A conflict or an error (ForEvent) on Param; UserAction answers continue, abort, retry or skip.</summary>
	public delegate void TSBZipUserActionNeededEvent(object Sender, int ForEvent, string Description, TElZipArchiveDirectoryEntry Param, ref int UserAction);
	public delegate void TSBZipExtractionStreamNeededEvent(object Sender, TElZipArchiveDirectoryEntry Entry, ref Stream Stream);
	public delegate void TSBZipExtractionStartEvent(object Sender, TElZipArchiveDirectoryEntry Entry, ref bool ExtractEntry);
	public delegate void TSBZipExtractionFinishedEvent(object Sender, TElZipArchiveDirectoryEntry Entry);
	public delegate void TSBZipExtractionMakeDirectoryEvent(object Sender, TElZipArchiveDirectoryEntry Entry);
	public delegate void TSBZipCompressionStreamNeededEvent(object Sender, TElZipArchiveDirectoryEntry Entry, ref Stream Stream);
	public delegate void TSBZipCompressionStartEvent(object Sender, TElZipArchiveDirectoryEntry Entry, ref bool CompressEntry);
	public delegate void TSBZipCompressionFinishedEvent(object Sender, TElZipArchiveDirectoryEntry Entry);
}
