using System;

namespace SBUtils
{
	/// <summary>
	/// A 384-bit digest value (48 bytes).
	/// </summary>
	public struct TMessageDigest384
	{
		byte[] FData;

		public TMessageDigest384(byte[] Data)
		{
			FData = new byte[48];
			if (Data != null)
				Buffer.BlockCopy(Data, 0, FData, 0, Math.Min(Data.Length, 48));
		}

		/// <summary>
		/// The digest bytes (zeros for a digest not yet set).
		/// </summary>
		public byte[] Value
		{
			get { return FData == null ? new byte[48] : (byte[])FData.Clone(); }
		}
	}
}
