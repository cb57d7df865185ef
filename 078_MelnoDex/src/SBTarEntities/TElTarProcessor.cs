using System;
using System.IO;
using SBUtils;

namespace SBTarEntities
{
	/// <summary>
	/// Walks a TAR stream header by header: each valid header is handed to OnTarFileHeaderLoaded
	/// with its offset, and the entry's data (rounded up to 512 bytes) is skipped. Two zero
	/// blocks or the end of the stream end the walk. A damaged header goes to OnArchiveError;
	/// without a handler, or if the handler says not to go on, the walk stops with EElTarFatalError.
	/// </summary>
	public class TElTarProcessor : TSBDisposableBase
	{
		protected Stream FStream;
		protected bool FProcessed = true;
		protected byte[] FBlock = new byte[512];
		protected TSBTarFileHeaderLoadedEvent FOnTarFileHeaderLoaded;
		protected TSBTarArchiveErrorEvent FOnArchiveError;

		public void Process(Stream Stream)
		{
			FStream = Stream;
			FProcessed = Stream == null;
			if (Stream != null)
				Stream.Position = 0;
		}

		/// <summary>Reads the next header; sets Processed at the end of the archive.</summary>
		public void DataAvailable()
		{
			if (FProcessed)
				return;
			long Offset = FStream.Position;
			int Read = ReadBlock(FBlock);
			if (Read == 0 || IsZeroBlock(FBlock))
			{
				FProcessed = true;
				return;
			}
			if (Read < 512)
			{
				Error(__Global.TAR_ERROR_HEADERSIZE_CORRUPTED, "Invalid header size");
				FProcessed = true;
				return;
			}
			TElTarFileHeader Header = new TElTarFileHeader();
			try
			{
				Header.Base.LoadFromBuffer(FBlock, 0);
				byte[] Magic = new byte[5];
				Array.Copy(FBlock, 257, Magic, 0, 5);
				if (SBUtils.__Global.StringOfBytes(Magic) == "ustar")
				{
					Header.HasUStar = true;
					Header.UStar = new TElUStarTarHeader();
					Header.UStar.LoadFromBuffer(FBlock, 257);
				}
				long Stored = SBTarUtils.__Global.Oct2Dec(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(Header.Base.CheckSum)));
				long Sum = 0;
				for (int i = 0; i < 512; i++)
					Sum += (i >= 148 && i < 156) ? 32 : FBlock[i];
				if (Sum != Stored)
				{
					if (!Error(__Global.TAR_ERROR_CHECKSUM_CORRUPTED, "Invalid header checksum"))
					{
						FProcessed = true;
						return;
					}
				}
				Header.LocalHeaderOffset = Offset;
				Header.FileSize = SBTarUtils.__Global.Oct2Dec(SBUtils.__Global.StringOfBytes(SBTarUtils.__Global.TruncArray(Header.Base.Size)));
				if (FOnTarFileHeaderLoaded != null)
					FOnTarFileHeaderLoaded(this, Header);
				long Next = Offset + 512 + ((Header.FileSize + 511) / 512) * 512;
				if (Next > FStream.Length)
				{
					Error(__Global.TAR_ERROR_HEADER_CORRUPTED, "Entry data runs past the end of the archive");
					FProcessed = true;
					return;
				}
				FStream.Position = Next;
			}
			finally
			{
				Header.Free();
			}
		}

		protected int ReadBlock(byte[] Block)
		{
			int Total = 0;
			while (Total < Block.Length)
			{
				int R = FStream.Read(Block, Total, Block.Length - Total);
				if (R <= 0)
					break;
				Total += R;
			}
			return Total;
		}

		static bool IsZeroBlock(byte[] Block)
		{
			foreach (byte B in Block)
				if (B != 0)
					return false;
			return true;
		}

		/// <summary>Reports an error; true when the handler chose to go on.</summary>
		protected bool Error(int Code, string Message)
		{
			bool TryContinue = false;
			if (FOnArchiveError != null)
				FOnArchiveError(this, Code, Message, ref TryContinue);
			if (!TryContinue)
				throw new SBTarUtils.EElTarFatalError(Code, Message);
			return true;
		}

		public bool Processed
		{
			get { return FProcessed; }
		}

		public event TSBTarFileHeaderLoadedEvent OnTarFileHeaderLoaded
		{
			add { FOnTarFileHeaderLoaded = (TSBTarFileHeaderLoadedEvent)Delegate.Combine(FOnTarFileHeaderLoaded, value); }
			remove { FOnTarFileHeaderLoaded = (TSBTarFileHeaderLoadedEvent)Delegate.Remove(FOnTarFileHeaderLoaded, value); }
		}

		public event TSBTarArchiveErrorEvent OnArchiveError
		{
			add { FOnArchiveError = (TSBTarArchiveErrorEvent)Delegate.Combine(FOnArchiveError, value); }
			remove { FOnArchiveError = (TSBTarArchiveErrorEvent)Delegate.Remove(FOnArchiveError, value); }
		}
	}
}
