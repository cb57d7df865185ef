using System.IO;
using MelnoDex;

namespace Security.Tests.Storage
{
	/// <summary>
	/// Drives the ZIP reader and writer from behind their licence checks: each helper does what
	/// the public entry (CreateArchive, Compress, Open, Extract) does after its check.
	/// </summary>
	static class ZipHelpers
	{
		public static TElZipWriter NewZip()
		{
			TElZipWriter W = new TElZipWriter();
			W.FNewArchive = true;
			W.FOpened = true;
			return W;
		}

		/// <summary>Compress(Stream) after the check in InternalBeginCompression.</summary>
		public static byte[] WriteZip(TElZipWriter W)
		{
			MemoryStream Out = new MemoryStream();
			W.FOutputStream = Out;
			W.FSameArchive = false;
			W.FCompressing = true;
			W.FEntryCounter = 0;
			W.FOverallTotal = W.CalculateTotalCompressionSize();
			W.FOverallProcessed = 0;
			W.FBuffer = new byte[65536];
			W.FOutputStreamBeginOffset = 0;
			if (!W.NewArchive)
				W.CopyCompressedEntries();
			W.CompressEntries();
			W.InternalFinishCompression();
			W.FCompressing = false;
			return Out.ToArray();
		}

		/// <summary>Open(Stream) after its check.</summary>
		public static TElZipReader OpenZip(byte[] Data, TElZipReader R = null)
		{
			R = R ?? new TElZipReader();
			R.FWorkStream = new MemoryStream(Data);
			R.FIsReadOnly = false;
			R.FOwnStream = false;
			R.InternalOpen();
			return R;
		}

		/// <summary>ExtractContents after its check.</summary>
		public static byte[] Extract(TElZipReader R, string Path)
		{
			TElZipArchiveDirectoryEntry Entry = R.Directory.EntryWithPath(Path);
			MemoryStream M = new MemoryStream();
			Entry.ExtractionStream = M;
			R.FExtractingToPath = false;
			R.FOverallProcessed = 0;
			R.FOverallTotal = R.CalculateTotalExtractionSize(Entry);
			R.InternalExtract(Entry);
			Entry.ExtractionStream = null;
			return M.ToArray();
		}

		/// <summary>Extract("*", Path) after its check.</summary>
		public static void ExtractAll(TElZipReader R, string Path)
		{
			R.FExtractingToPath = true;
			R.FExtractionPath = Path;
			R.Directory.ExtractionPath = Path;
			R.FOverallProcessed = 0;
			R.FOverallTotal = R.CalculateTotalExtractionSize(R.Directory);
			R.InternalExtract(R.Directory);
		}
	}
}
