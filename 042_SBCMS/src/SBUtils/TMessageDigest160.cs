using System;

namespace SBUtils
{
	/// <summary>
	/// A 160-bit digest value (20 bytes).
	/// </summary>
	public struct TMessageDigest160
	{
		byte[] FData;

		public TMessageDigest160(byte[] Data)
		{
			FData = new byte[20];
			if (Data != null)
				Buffer.BlockCopy(Data, 0, FData, 0, Math.Min(Data.Length, 20));
		}

		/// <summary>
		/// The digest bytes (zeros for a digest not yet set).
		/// </summary>
		public byte[] Value
		{
			get { return FData == null ? new byte[20] : (byte[])FData.Clone(); }
		}
	}
}
