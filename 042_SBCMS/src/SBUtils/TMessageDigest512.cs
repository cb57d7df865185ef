using System;

namespace SBUtils
{
	/// <summary>
	/// A 512-bit digest value (64 bytes).
	/// </summary>
	public struct TMessageDigest512
	{
		byte[] FData;

		public TMessageDigest512(byte[] Data)
		{
			FData = new byte[64];
			if (Data != null)
				Buffer.BlockCopy(Data, 0, FData, 0, Math.Min(Data.Length, 64));
		}

		/// <summary>
		/// The digest bytes (zeros for a digest not yet set).
		/// </summary>
		public byte[] Value
		{
			get { return FData == null ? new byte[64] : (byte[])FData.Clone(); }
		}
	}
}
