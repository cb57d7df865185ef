using System.IO;

namespace SBZipEntities
{
	/// <summary>The digital signature record that ends a signed central directory.</summary>
	public class TElZipCentralDirectorySignature : SBUtils.TSBDisposableBase
	{
		public byte[] CentralSignature = new byte[0];

		public int LoadFromBuffer(byte[] B, int Index, int Size)
		{
			if (Size < 6 || __Global.GetUInt32(B, Index) != __Global.SB_ZIP_DIGITAL_SIGNATURE_SIGNATURE)
				return 0;
			int Len = (int)__Global.GetUInt16(B, Index + 4);
			if (6 + Len > Size)
				return 0;
			CentralSignature = __Global.Copy(B, Index + 6, Len);
			return 6 + Len;
		}
	}
}
