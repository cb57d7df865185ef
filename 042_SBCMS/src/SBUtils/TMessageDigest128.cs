using System;

namespace SBUtils
{
	/// <summary>
	/// A 128-bit digest value (16 bytes).
	/// </summary>
	public struct TMessageDigest128
	{
		byte[] FData;

		public TMessageDigest128(byte[] Data)
		{
			FData = new byte[16];
			if (Data != null)
				Buffer.BlockCopy(Data, 0, FData, 0, Math.Min(Data.Length, 16));
		}

		/// <summary>
		/// The digest bytes (zeros for a digest not yet set).
		/// </summary>
		public byte[] Value
		{
			get { return FData == null ? new byte[16] : (byte[])FData.Clone(); }
		}
	}
}
