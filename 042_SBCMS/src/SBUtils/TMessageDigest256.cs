using System;

namespace SBUtils
{
	/// <summary>
	/// A 256-bit digest value (32 bytes).
	/// </summary>
	public struct TMessageDigest256
	{
		byte[] FData;

		public TMessageDigest256(byte[] Data)
		{
			FData = new byte[32];
			if (Data != null)
				Buffer.BlockCopy(Data, 0, FData, 0, Math.Min(Data.Length, 32));
		}

		/// <summary>
		/// The digest bytes (zeros for a digest not yet set).
		/// </summary>
		public byte[] Value
		{
			get { return FData == null ? new byte[32] : (byte[])FData.Clone(); }
		}
	}
}
