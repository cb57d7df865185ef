using System.IO;

namespace SBArcTar
{
	/// <summary>Processed/Total count the current entry, OverallProcessed/OverallTotal the whole run.</summary>
	public delegate void TSBTarProgressEvent(object Sender, ulong Processed, ulong Total, ulong OverallProcessed, ulong OverallTotal, ref bool Cancel);
	public delegate void TSBTarExtractionStreamNeededEvent(object Sender, TElTarArchiveDirectoryEntry Entry, ref Stream Stream);
	public delegate void TSBTarExtractionStartEvent(object Sender, TElTarArchiveDirectoryEntry Entry, ref bool ExtractEntry);
	public delegate void TSBTarExtractionFinishedEvent(object Sender, TElTarArchiveDirectoryEntry Entry);
	public delegate void TSBTarExtractionMakeDirectoryEvent(object Sender, TElTarArchiveDirectoryEntry Entry);
	public delegate void TSBTarCompressionStreamNeededEvent(object Sender, TElTarArchiveDirectoryEntry Entry, ref Stream Stream);
	public delegate void TSBTarCompressionStartEvent(object Sender, TElTarArchiveDirectoryEntry Entry, ref bool Compress);
	public delegate void TSBTarCompressionFinishedEvent(object Sender, TElTarArchiveDirectoryEntry Entry);
	/// <summary>Param is the entry the question is about, or null.</summary>
	public delegate void TSBTarUserActionNeededEvent(object Sender, int ForEvent, string Description, object Param, ref int UserAction);
	public delegate void TSBTarUnCompressionTarFromGZipStartEvent(object Sender, ref bool DoUnCompress);
	public delegate void TSBTarUnCompressionTarFromGZipFinishedEvent(object Sender);
	public delegate void TSBTarUnCompressionTarFromBZip2StartEvent(object Sender, ref bool DoUnCompress);
	public delegate void TSBTarUnCompressionTarFromBZip2FinishedEvent(object Sender);
	public delegate void TSBTarCompressionTarToGZipStartEvent(object Sender, ref bool DoCompress);
	public delegate void TSBTarCompressionTarToGZipFinishedEvent(object Sender);
	public delegate void TSBTarCompressionTarToBZip2StartEvent(object Sender, ref bool DoCompress);
	public delegate void TSBTarCompressionTarToBZip2FinishedEvent(object Sender);
}
