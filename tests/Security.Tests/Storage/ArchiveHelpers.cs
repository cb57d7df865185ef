using System.IO;
using SBArcBZip2;
using SBArcGZip;
using SBArcTar;

namespace Security.Tests.Storage
{
	/// <summary>
	/// Drives the archive classes from behind their licence checks: each helper does what the
	/// public entry does after its check (there is no licence key).
	/// </summary>
	static class ArchiveHelpers
	{
		public static byte[] WriteTar(TElTarWriter W)
		{
			MemoryStream Out = new MemoryStream();
			W.FOutputStream = Out;
			W.FSameArchive = false;
			W.FCompressing = true;
			W.FOutputTempStream = new MemoryStream();
			W.FBuffer = new byte[10240];
			W.FOutputStreamBeginOffset = 0;
			W.FOverallTotal = W.CalculateTotalCompressionSize();
			W.CompressEntries();
			W.InternalFinishCompression();
			return Out.ToArray();
		}

		public static TElTarWriter NewTar()
		{
			TElTarWriter W = new TElTarWriter();
			W.FNewArchive = true;
			W.FOpened = true;
			return W;
		}

		public static TElTarReader OpenTar(byte[] Data, bool IgnoreArchiveErrors = true)
		{
			TElTarReader R = new TElTarReader();
			R.IgnoreArchiveErrors = IgnoreArchiveErrors;
			R.FInputStream = new MemoryStream(Data);
			R.InternalOpen();
			R.FOpened = true;
			return R;
		}

		public static byte[] ExtractTar(TElTarReader R, TElTarArchiveDirectoryEntry Entry)
		{
			MemoryStream Out = new MemoryStream();
			R.OnExtractionStreamNeeded += (object Sender, TElTarArchiveDirectoryEntry E, ref Stream S) => { S = Out; };
			R.InternalBeginExtraction(Entry, false);
			while (R.FProcessed < Entry.FileSize)
				R.InternalUpdateExtraction(Entry);
			R.InternalFinishExtraction(Entry);
			return Out.ToArray();
		}

		public static byte[] WriteGZip(byte[] Data, string Name, bool HeaderCRC = false)
		{
			TElGZipWriter W = new TElGZipWriter();
			W.FNewArchive = true;
			W.FOpened = true;
			W.FAttributes = new TElGZipFileAttributes();
			W.Add(new MemoryStream(Data), Name);
			W.FAttributes.HasCRC = HeaderCRC;
			MemoryStream Out = new MemoryStream();
			W.FOutputStream = Out;
			W.FBuffer = new byte[65536];
			W.InternalBeginCompression();
			while (W.FProcessed < (ulong)W.FFileSize)
				W.InternalUpdateCompression();
			W.InternalFinishCompression();
			return Out.ToArray();
		}

		public static TElGZipReader OpenGZip(byte[] Data)
		{
			TElGZipReader R = new TElGZipReader();
			R.FWorkStream = new MemoryStream(Data);
			R.InternalOpen();
			R.FOpened = true;
			return R;
		}

		public static byte[] WriteBZip2(byte[] Data)
		{
			TElBZip2Writer W = new TElBZip2Writer();
			W.FNewArchive = true;
			W.FOpened = true;
			W.Add(new MemoryStream(Data));
			MemoryStream Out = new MemoryStream();
			W.FOutputStream = Out;
			W.FBuffer = new byte[65536];
			W.InternalBeginCompression();
			while (W.FProcessed < (ulong)W.FFileSize)
				W.InternalUpdateCompression();
			W.InternalFinishCompression();
			return Out.ToArray();
		}
	}
}
