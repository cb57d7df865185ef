namespace SBZipEntities
{
	/// <summary>The fields the local and the central header of an entry share.</summary>
	public abstract class TElZipFileHeader : TElZipEntity
	{
		public uint VersionToExtract = 10;
		public uint GeneralBitFlag;
		public uint CompressionMethod;
		public uint LastModFileTime;
		public uint LastModFileDate = 0x21;
		public uint CRC32;
		public uint CompressedSize;
		public uint OriginalSize;
		protected byte[] FFileName = new byte[0];
		protected TElZipEntityExtensionsList FExtensions = new TElZipEntityExtensionsList();

		protected void AssignFileHeader(TElZipFileHeader Source)
		{
			VersionToExtract = Source.VersionToExtract;
			GeneralBitFlag = Source.GeneralBitFlag;
			CompressionMethod = Source.CompressionMethod;
			LastModFileTime = Source.LastModFileTime;
			LastModFileDate = Source.LastModFileDate;
			CRC32 = Source.CRC32;
			CompressedSize = Source.CompressedSize;
			OriginalSize = Source.OriginalSize;
			FFileName = Source.FFileName;
			FExtensions.Assign(Source.FExtensions);
		}

		/// <summary>Tells the Zip64 and Unicode path fields what the fixed fields hold, after loading.</summary>
		protected void ResolveExtensions(int Zip64Mask)
		{
			if (FExtensions.Zip64Info != null)
				FExtensions.Zip64Info.Resolve(Zip64Mask);
			TElZipEntityUTF8FileNameExtension Name = FExtensions.ExtensionByType(0x7075, 0) as TElZipEntityUTF8FileNameExtension;
			if (Name != null)
				Name.CheckCRC32(FFileName);
		}

		public byte[] FileName
		{
			get { return FFileName; }
			set { FFileName = value ?? new byte[0]; }
		}

		public TElZipEntityExtensionsList Extensions
		{
			get { return FExtensions; }
		}
	}
}
