using System;
using System.IO;
using SBUtils;

namespace SBDataStorageUtils
{
	/// <summary>
	/// The header of an object stored with its metadata embedded. The object starts with the
	/// signature "SBPO", version 1, the metadata location, the metadata size (4 bytes), the
	/// protected data size (8), the space kept for the trailer (4), the name of an external
	/// metadata object (2-byte size and UTF-8 bytes) and the metadata; the data follows, then
	/// the trailer (4-byte size, bytes, zeros up to the space kept). Little-endian throughout.
	/// An object that doesn't start with the signature is unprotected. ReadObjectInfo reads the
	/// header through OnReadBlock.
	/// </summary>
	public class TElProtectedObjectReader : TSBDisposableBase
	{
		public const int FixedHeaderSize = 24;
		internal static readonly byte[] Signature = { (byte)'S', (byte)'B', (byte)'P', (byte)'O' };

		protected TSBProtectedObjectMetadataLocation FMetadataLocation;
		protected byte[] FMetadata = new byte[0];
		protected string FMetadataObjectName = "";
		protected long FObjectSize = -1;
		protected int FMaxTrailerSize;
		protected int FHeaderSize;
		protected Stream FDestStream;
		protected object FTag;
		protected TSBProtectedObjectBlockReadEvent FOnReadBlock;

		/// <summary>
		/// Reads the header from Data (Count bytes): 1 when it is whole, 0 when more bytes are
		/// needed, -1 when the object is unprotected.
		/// </summary>
		public int ParseHeader(byte[] Data, int Count)
		{
			for (int i = 0; i < Math.Min(Count, Signature.Length); i++)
				if (Data[i] != Signature[i])
					return Unprotected();
			if (Count < FixedHeaderSize + 2)
				return 0;
			if (Data[4] != 1)
				throw new SBDataStorage.EElDataStorageError(SBDataStorage.__Global.SB_CLOUD_ERROR_BAD_STREAM, "Stream object is bad");
			FMetadataLocation = (TSBProtectedObjectMetadataLocation)Data[5];
			int MetadataSize = BitConverter.ToInt32(Data, 6);
			FObjectSize = BitConverter.ToInt64(Data, 10);
			FMaxTrailerSize = BitConverter.ToInt32(Data, 18);
			int NameSize = BitConverter.ToUInt16(Data, FixedHeaderSize);
			if (MetadataSize < 0 || FObjectSize < 0 || FMaxTrailerSize < 0)
				throw new SBDataStorage.EElDataStorageError(SBDataStorage.__Global.SB_CLOUD_ERROR_BAD_STREAM, "Stream object is bad");
			FHeaderSize = FixedHeaderSize + 2 + NameSize + MetadataSize;
			if (Count < FHeaderSize)
				return 0;
			FMetadataObjectName = System.Text.Encoding.UTF8.GetString(Data, FixedHeaderSize + 2, NameSize);
			FMetadata = SBUtils.__Global.Copy(Data, FixedHeaderSize + 2 + NameSize, MetadataSize);
			return 1;
		}

		int Unprotected()
		{
			FMetadataLocation = TSBProtectedObjectMetadataLocation.omlUnprotectedObject;
			FMetadata = new byte[0];
			FHeaderSize = 0;
			return -1;
		}

		/// <summary>
		/// Reads the header: one large first block (orsMinimizeBlockReads) or just what the header
		/// needs (orsMinimizeTraffic). An unprotected object's size is known once its last block is read.
		/// </summary>
		public void ReadObjectInfo(TSBProtectedObjectReadStrategy Strategy)
		{
			if (FOnReadBlock == null)
				throw new SBDataStorage.EElDataStorageError(SBDataStorage.__Global.SB_CLOUD_ERROR_INTERNAL_ERROR, "Internal error");
			MemoryStream Got = new MemoryStream();
			int Want = Strategy == TSBProtectedObjectReadStrategy.orsMinimizeBlockReads ? 65536 : FixedHeaderSize + 2;
			bool Last = false;
			int State;
			while (true)
			{
				byte[] Block = new byte[Want];
				int Read = 0;
				FOnReadBlock(this, Got.Length, Block, 0, Want, ref Read, ref Last);
				Got.Write(Block, 0, Read);
				State = ParseHeader(Got.GetBuffer(), (int)Got.Length);
				if (State != 0)
					break;
				if (Last || Read == 0)
					throw new SBDataStorage.EElDataStorageError(SBDataStorage.__Global.SB_CLOUD_ERROR_BAD_STREAM, "Stream object is bad");
				Want = Math.Max(FHeaderSize - (int)Got.Length, FixedHeaderSize + 2);
			}
			if (State < 0)
				FObjectSize = Last ? Got.Length : -1;
		}

		public TSBProtectedObjectMetadataLocation MetadataLocation { get { return FMetadataLocation; } }

		public byte[] Metadata { get { return FMetadata; } }

		public string MetadataObjectName { get { return FMetadataObjectName; } }

		/// <summary>The size of the protected data (of the whole object when it is unprotected; -1 when not known).</summary>
		public long ObjectSize { get { return FObjectSize; } }

		public int MaxTrailerSize { get { return FMaxTrailerSize; } }

		/// <summary>The bytes before the data.</summary>
		public int HeaderSize { get { return FHeaderSize; } }

		/// <summary>Where the data read goes.</summary>
		public Stream DestStream { get { return FDestStream; } set { FDestStream = value; } }

		public object Tag { get { return FTag; } set { FTag = value; } }

		public event TSBProtectedObjectBlockReadEvent OnReadBlock { add { FOnReadBlock += value; } remove { FOnReadBlock -= value; } }
	}
}
