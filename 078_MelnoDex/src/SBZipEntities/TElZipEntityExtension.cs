using System;
using SBUtils;

namespace SBZipEntities
{
	/// <summary>
	/// One extra field of a ZIP record: its type (header id) and data. Kinds the archive reads are
	/// subclasses that decode the data; other kinds keep it as it is.
	/// </summary>
	public class TElZipEntityExtension : TSBDisposableBase
	{
		protected uint FExtensionType;
		protected byte[] FData = new byte[0];

		public TElZipEntityExtension(uint ExtensionType) : base()
		{
			FExtensionType = ExtensionType;
		}

		public uint ExtensionType
		{
			get { return FExtensionType; }
		}

		public virtual void LoadData(byte[] Buffer, int Index, int Size)
		{
			FData = __Global.Copy(Buffer, Index, Size);
		}

		public virtual byte[] SaveData()
		{
			return FData;
		}

		public virtual void Assign(TElZipEntityExtension Source)
		{
			byte[] D = Source.SaveData();
			LoadData(D, 0, D.Length);
		}

		/// <summary>The extension class of a header id.</summary>
		public static TElZipEntityExtension CreateExtension(uint ExtensionType)
		{
			switch (ExtensionType)
			{
				case 0x0001: return new TElZipEntityZip64Extension();
				case 0x000A: return new TElZipEntityNTFSExtension();
				case 0x0014: return new TElZipEntityCertificateStoreExtension(ExtensionType);
				case 0x0015:
				case 0x0016: return new TElZipEntitySignatureExtension(ExtensionType);
				case 0x0017: return new TElZipEntityStrongEncryptionHeaderExtension();
				case 0x5455: return new TElZipEntityExtendedTimestampExtension();
				case 0x5855: return new TElZipEntityUnix1Extension();
				case 0x7075: return new TElZipEntityUTF8FileNameExtension();
				case 0x7855: return new TElZipEntityUnix2Extension();
				case 0x7875: return new TElZipEntityUIDAndGIDExtension();
				case 0x9901: return new TElZipEntityWinZipAesExtension();
				default: return new TElZipEntityExtension(ExtensionType);
			}
		}
	}
}
