using System;
using System.IO;
using SBUtils;

namespace SBDataStorageUtils
{
	/// <summary>
	/// Takes an object as it downloads and splits it: the header goes to Reader (then
	/// OnHeaderProcessed and OnMetadataReceived fire), the data to the stream OnOutputStreamNeeded
	/// gives (OnObjectRead for each piece), the trailer to OnTrailerReceived. An object without the
	/// header passes on whole as unprotected data. FlushCachedData ends the download.
	/// </summary>
	public class TElProtectedObjectDownloadStream : Stream
	{
		protected TElProtectedObjectReader FReader = new TElProtectedObjectReader();
		protected Stream FDestStream;
		protected bool FOwnDest;
		protected MemoryStream FCache = new MemoryStream();
		protected int FState;
		protected long FDataLeft;
		protected long FWritten;
		protected object FTag;
		protected TNotifyEvent FOnHeaderProcessed;
		protected TNotifyEvent FOnObjectReadBegin;
		protected TNotifyEvent FOnObjectReadEnd;
		protected TSBProtectedObjectReadEvent FOnObjectRead;
		protected TSBProtectedObjectMetadataReceivedEvent FOnMetadataReceived;
		protected TSBProtectedObjectMetadataReceivedEvent FOnTrailerReceived;
		protected TSBProtectedObjectOutputStreamNeededEvent FOnOutputStreamNeeded;

		public TElProtectedObjectDownloadStream(Stream DestStream, bool OwnDest)
		{
			FDestStream = DestStream;
			FOwnDest = OwnDest;
		}

		/// <summary>The header is in (or the object proved unprotected): the data starts.</summary>
		void BeginData(int State)
		{
			FState = State;
			if (FOnHeaderProcessed != null)
				FOnHeaderProcessed(this);
			if (FOnMetadataReceived != null)
				FOnMetadataReceived(this, FReader.Metadata);
			if (FOnOutputStreamNeeded != null)
			{
				Stream S = FDestStream;
				FOnOutputStreamNeeded(this, ref S);
				FDestStream = S;
			}
			FReader.DestStream = FDestStream;
			FDataLeft = State > 0 ? FReader.ObjectSize : long.MaxValue;
			if (FOnObjectReadBegin != null)
				FOnObjectReadBegin(this);
			byte[] Rest = SBUtils.__Global.Copy(FCache.GetBuffer(), FReader.HeaderSize, (int)FCache.Length - FReader.HeaderSize);
			FCache = new MemoryStream();
			Write(Rest, 0, Rest.Length);
		}

		public override void Write(byte[] Buffer, int Offset, int Count)
		{
			FWritten += Count;
			if (FState == 0)
			{
				FCache.Write(Buffer, Offset, Count);
				int State = FReader.ParseHeader(FCache.GetBuffer(), (int)FCache.Length);
				if (State != 0)
					BeginData(State);
				return;
			}
			int Data = (int)Math.Min(Count, FDataLeft);
			if (Data > 0)
			{
				if (FDestStream != null)
					FDestStream.Write(Buffer, Offset, Data);
				if (FOnObjectRead != null)
					FOnObjectRead(this, Buffer, Offset, Data);
				FDataLeft -= Data;
			}
			FCache.Write(Buffer, Offset + Data, Count - Data);
		}

		/// <summary>Ends the object: cached bytes go out and the trailer is handed on.</summary>
		public void FlushCachedData()
		{
			if (FState == 0)
			{
				if (FCache.Length > 0 && FReader.ParseHeader(FCache.GetBuffer(), (int)FCache.Length) == 0)
					throw new SBDataStorage.EElDataStorageError(SBDataStorage.__Global.SB_CLOUD_ERROR_BAD_STREAM, "Stream object is bad");
				BeginData(-1);
			}
			if (FState > 0)
			{
				byte[] Area = FCache.ToArray();
				int Size = Area.Length >= 4 ? BitConverter.ToInt32(Area, 0) : -1;
				if (FDataLeft > 0 || Size < 0 || Size > Area.Length - 4)
					throw new SBDataStorage.EElDataStorageError(SBDataStorage.__Global.SB_CLOUD_ERROR_BAD_STREAM, "Stream object is bad");
				if (FOnTrailerReceived != null)
					FOnTrailerReceived(this, SBUtils.__Global.Copy(Area, 4, Size));
			}
			FState = 2;
			if (FOnObjectReadEnd != null)
				FOnObjectReadEnd(this);
		}

		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			throw new NotSupportedException();
		}

		public override bool CanRead { get { return false; } }

		public override bool CanSeek { get { return false; } }

		public override bool CanWrite { get { return true; } }

		public override long Length { get { return FWritten; } }

		public override long Position { get { return FWritten; } set { throw new NotSupportedException(); } }

		public override void Flush()
		{
		}

		public override long Seek(long Offset, SeekOrigin Origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long Value)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool Disposing)
		{
			if (Disposing && FOwnDest && FDestStream != null)
				FDestStream.Dispose();
			base.Dispose(Disposing);
		}

		public TElProtectedObjectReader Reader { get { return FReader; } }

		public Stream DestStream { get { return FDestStream; } }

		public object Tag { get { return FTag; } set { FTag = value; } }

		public event TNotifyEvent OnHeaderProcessed { add { FOnHeaderProcessed += value; } remove { FOnHeaderProcessed -= value; } }

		public event TNotifyEvent OnObjectReadBegin { add { FOnObjectReadBegin += value; } remove { FOnObjectReadBegin -= value; } }

		public event TNotifyEvent OnObjectReadEnd { add { FOnObjectReadEnd += value; } remove { FOnObjectReadEnd -= value; } }

		public event TSBProtectedObjectReadEvent OnObjectRead { add { FOnObjectRead += value; } remove { FOnObjectRead -= value; } }

		public event TSBProtectedObjectMetadataReceivedEvent OnMetadataReceived { add { FOnMetadataReceived += value; } remove { FOnMetadataReceived -= value; } }

		/// <summary>The trailer bytes, as OnMetadataReceived hands the metadata.</summary>
		public event TSBProtectedObjectMetadataReceivedEvent OnTrailerReceived { add { FOnTrailerReceived += value; } remove { FOnTrailerReceived -= value; } }

		public event TSBProtectedObjectOutputStreamNeededEvent OnOutputStreamNeeded { add { FOnOutputStreamNeeded += value; } remove { FOnOutputStreamNeeded -= value; } }
	}
}
