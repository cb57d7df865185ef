using System.IO;

namespace SBZipEntities
{
	/// <summary>
	/// The Zip64 extended information field (0x0001): the 64-bit forms of the fields that the
	/// record holds as 0xFFFFFFFF (0xFFFF for the disk), in this order and only those.
	/// </summary>
	public class TElZipEntityZip64Extension : TElZipEntityExtension
	{
		protected ulong FOriginalSize;
		protected ulong FCompressedSize;
		protected ulong FRelativeHeaderOffset;
		protected uint FDiskStart;
		/// <summary>Which fields the data holds: 1 original size, 2 compressed size, 4 offset, 8 disk.</summary>
		protected int FFieldMask = 3;

		public TElZipEntityZip64Extension() : base(0x0001)
		{
		}

		public override void LoadData(byte[] Buffer, int Index, int Size)
		{
			base.LoadData(Buffer, Index, Size);
			Resolve(FData.Length >= 16 ? 3 : 1);
		}

		/// <summary>Reads the data again as the fields Mask names (the record knows which it left out).</summary>
		public void Resolve(int Mask)
		{
			int P = 0;
			FFieldMask = 0;
			if ((Mask & 1) != 0 && P + 8 <= FData.Length) { FOriginalSize = __Global.GetUInt64(FData, P); P += 8; FFieldMask |= 1; }
			if ((Mask & 2) != 0 && P + 8 <= FData.Length) { FCompressedSize = __Global.GetUInt64(FData, P); P += 8; FFieldMask |= 2; }
			if ((Mask & 4) != 0 && P + 8 <= FData.Length) { FRelativeHeaderOffset = __Global.GetUInt64(FData, P); P += 8; FFieldMask |= 4; }
			if ((Mask & 8) != 0 && P + 4 <= FData.Length) { FDiskStart = __Global.GetUInt32(FData, P); FFieldMask |= 8; }
		}

		public override byte[] SaveData()
		{
			MemoryStream M = new MemoryStream();
			if ((FFieldMask & 1) != 0) __Global.PutUInt64(M, FOriginalSize);
			if ((FFieldMask & 2) != 0) __Global.PutUInt64(M, FCompressedSize);
			if ((FFieldMask & 4) != 0) __Global.PutUInt64(M, FRelativeHeaderOffset);
			if ((FFieldMask & 8) != 0) __Global.PutUInt32(M, FDiskStart);
			return M.ToArray();
		}

		public override void Assign(TElZipEntityExtension Source)
		{
			TElZipEntityZip64Extension S = Source as TElZipEntityZip64Extension;
			if (S == null)
			{
				base.Assign(Source);
				return;
			}
			FOriginalSize = S.FOriginalSize;
			FCompressedSize = S.FCompressedSize;
			FRelativeHeaderOffset = S.FRelativeHeaderOffset;
			FDiskStart = S.FDiskStart;
			FFieldMask = S.FFieldMask;
		}

		public int FieldMask { get { return FFieldMask; } set { FFieldMask = value; } }

		public ulong OriginalSize { get { return FOriginalSize; } set { FOriginalSize = value; } }

		public ulong CompressedSize { get { return FCompressedSize; } set { FCompressedSize = value; } }

		public ulong RelativeHeaderOffset { get { return FRelativeHeaderOffset; } set { FRelativeHeaderOffset = value; } }

		public uint DiskStart { get { return FDiskStart; } set { FDiskStart = value; } }
	}
}
