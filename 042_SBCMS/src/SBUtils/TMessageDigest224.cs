using System;

namespace SBUtils
{
	/// <summary>
	/// A 224-bit digest value (28 bytes).
	/// </summary>
	public struct TMessageDigest224
	{
		byte[] FData;

		public TMessageDigest224(byte[] Data)
		{
			FData = new byte[28];
			if (Data != null)
				Buffer.BlockCopy(Data, 0, FData, 0, Math.Min(Data.Length, 28));
		}

		/// <summary>
		/// The digest bytes (zeros for a digest not yet set).
		/// </summary>
		public byte[] Value
		{
			get { return FData == null ? new byte[28] : (byte[])FData.Clone(); }
		}
	}
}
