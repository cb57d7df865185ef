using System;
using System.IO;
using System.Text;
using SBUtils;

namespace SBDataStorageUtils
{
	/// <summary>
	/// Gives out an object with its metadata embedded (the layout TElProtectedObjectReader reads):
	/// the header, ObjectSize bytes of data read from the source (OnObjectWrite for each piece),
	/// then the trailer that OnTrailerNeeded gives, in the space kept for it. Its length is known
	/// before the data is read, as uploads need.
	/// </summary>
	public class TElProtectedObjectUploadStream : Stream
	{
		protected Stream FSource;
		protected bool FOwnSource;
		protected byte[] FHeader;
		protected long FObjectSize;
		protected int FMaxTrailerSize;
		protected byte[] FTrailerArea;
		protected long FPosition;
		protected object FTag;
		protected TNotifyEvent FOnObjectWriteBegin;
		protected TNotifyEvent FOnObjectWriteEnd;
		protected TSBProtectedObjectWriteEvent FOnObjectWrite;
		protected TSBProtectedObjectMetadataNeededEvent FOnTrailerNeeded;

		/// <summary>Flags: none are defined (0). MetadataSize must match Metadata's length.</summary>
		public TElProtectedObjectUploadStream(Stream Source, TSBProtectedObjectMetadataLocation Location, int MetadataSize, long ObjectSize, int MaxTrailerSize, byte[] Metadata, string MetadataObjectName, int Flags, bool OwnSource)
		{
			Metadata = Metadata ?? new byte[0];
			if (MetadataSize != Metadata.Length)
				throw new SBDataStorage.EElDataStorageError(SBDataStorage.__Global.SB_CLOUD_ERROR_BAD_PARAMETERS, "Bad parameters");
			FSource = Source;
			FOwnSource = OwnSource;
			FObjectSize = ObjectSize;
			FMaxTrailerSize = MaxTrailerSize;
			byte[] Name = Encoding.UTF8.GetBytes(MetadataObjectName ?? "");
			MemoryStream H = new MemoryStream();
			H.Write(TElProtectedObjectReader.Signature, 0, 4);
			H.WriteByte(1);
			H.WriteByte((byte)Location);
			H.Write(BitConverter.GetBytes(Metadata.Length), 0, 4);
			H.Write(BitConverter.GetBytes(ObjectSize), 0, 8);
			H.Write(BitConverter.GetBytes(MaxTrailerSize), 0, 4);
			H.Write(new byte[2], 0, 2);
			H.Write(BitConverter.GetBytes((ushort)Name.Length), 0, 2);
			H.Write(Name, 0, Name.Length);
			H.Write(Metadata, 0, Metadata.Length);
			FHeader = H.ToArray();
		}

		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			int Done = 0;
			while (Done < Count)
			{
				int N;
				long Body = FPosition - FHeader.Length;
				if (FPosition < FHeader.Length)
				{
					N = (int)Math.Min(Count - Done, FHeader.Length - FPosition);
					Array.Copy(FHeader, FPosition, Buffer, Offset + Done, N);
				}
				else if (Body < FObjectSize)
				{
					if (Body == 0 && FOnObjectWriteBegin != null)
						FOnObjectWriteBegin(this);
					N = FSource.Read(Buffer, Offset + Done, (int)Math.Min(Count - Done, FObjectSize - Body));
					if (N <= 0)
						throw new SBDataStorage.EElDataStorageError(SBDataStorage.__Global.SB_CLOUD_ERROR_BAD_STREAM, "Stream object is bad");
					if (FOnObjectWrite != null)
						FOnObjectWrite(this, Buffer, Offset + Done, N);
				}
				else
				{
					if (FTrailerArea == null)
						MakeTrailer();
					long At = Body - FObjectSize;
					if (At >= FTrailerArea.Length)
						break;
					N = (int)Math.Min(Count - Done, FTrailerArea.Length - At);
					Array.Copy(FTrailerArea, At, Buffer, Offset + Done, N);
				}
				FPosition += N;
				Done += N;
			}
			return Done;
		}

		void MakeTrailer()
		{
			if (FOnObjectWriteEnd != null)
				FOnObjectWriteEnd(this);
			byte[] Trailer = new byte[0];
			if (FOnTrailerNeeded != null)
				FOnTrailerNeeded(this, ref Trailer);
			Trailer = Trailer ?? new byte[0];
			if (Trailer.Length > FMaxTrailerSize)
				throw new SBDataStorage.EElDataStorageError(SBDataStorage.__Global.SB_CLOUD_ERROR_INTERNAL_ERROR, "Internal error");
			FTrailerArea = new byte[4 + FMaxTrailerSize];
			BitConverter.GetBytes(Trailer.Length).CopyTo(FTrailerArea, 0);
			Trailer.CopyTo(FTrailerArea, 4);
		}

		public override void Write(byte[] Buffer, int Offset, int Count)
		{
			throw new NotSupportedException();
		}

		public override bool CanRead { get { return true; } }

		public override bool CanSeek { get { return false; } }

		public override bool CanWrite { get { return false; } }

		public override long Length { get { return FHeader.Length + FObjectSize + 4 + FMaxTrailerSize; } }

		public override long Position { get { return FPosition; } set { throw new NotSupportedException(); } }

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
			if (Disposing && FOwnSource && FSource != null)
				FSource.Dispose();
			base.Dispose(Disposing);
		}

		public object Tag { get { return FTag; } set { FTag = value; } }

		public event TNotifyEvent OnObjectWriteBegin { add { FOnObjectWriteBegin += value; } remove { FOnObjectWriteBegin -= value; } }

		public event TNotifyEvent OnObjectWriteEnd { add { FOnObjectWriteEnd += value; } remove { FOnObjectWriteEnd -= value; } }

		public event TSBProtectedObjectWriteEvent OnObjectWrite { add { FOnObjectWrite += value; } remove { FOnObjectWrite -= value; } }

		/// <summary>Asks for the trailer once the data is out, as OnMetadataNeeded asks for metadata.</summary>
		public event TSBProtectedObjectMetadataNeededEvent OnTrailerNeeded { add { FOnTrailerNeeded += value; } remove { FOnTrailerNeeded -= value; } }
	}
}
