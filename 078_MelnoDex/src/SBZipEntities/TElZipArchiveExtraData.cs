using System.IO;

namespace SBZipEntities
{
	/// <summary>The archive extra data record before a processed central directory: extra fields of the whole archive.</summary>
	public class TElZipArchiveExtraData : SBUtils.TSBDisposableBase
	{
		protected TElZipEntityExtensionsList FExtensions = new TElZipEntityExtensionsList();
		protected byte[] FBody = new byte[0];

		public bool LoadFromStream(Stream Stream)
		{
			byte[] B = __Global.ReadBytes(Stream, 8);
			if (B.Length < 8 || __Global.GetUInt32(B, 0) != __Global.SB_ZIP_ARCHIVE_EXTRA_DATA_SIGNATURE)
				return false;
			int Len = (int)__Global.GetUInt32(B, 4);
			byte[] Data = __Global.ReadBytes(Stream, Len);
			FExtensions.LoadFromBuffer(Data, 0, Data.Length);
			FBody = new byte[4 + Data.Length];
			System.Array.Copy(B, 4, FBody, 0, 4);
			System.Array.Copy(Data, 0, FBody, 4, Data.Length);
			return true;
		}

		public TElZipEntityExtensionsList Extensions { get { return FExtensions; } }

		/// <summary>The record's bytes after its signature.</summary>
		public byte[] Body { get { return FBody; } }
	}
}
