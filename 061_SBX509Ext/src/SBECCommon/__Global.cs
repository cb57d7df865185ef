namespace SBECCommon
{
	public class __Global
	{
		/// <summary>
		/// Splits an encoded curve point (format byte 4, 6 or 7, then X and Y of equal length) into
		/// its coordinates. XSize and YSize receive the coordinate lengths; X and Y are filled only
		/// when they are large enough, so a first call with null buffers asks for the sizes. A
		/// compressed point (format 2 or 3) or a malformed buffer gives sizes of zero.
		/// </summary>
		public static void BufferToPoint(byte[] Buffer, TElECDomainParameters DomainParams, ref byte[] X, ref int XSize, ref byte[] Y, ref int YSize)
		{
			int Len = (Buffer != null) ? Buffer.Length : 0;
			if ((Len < 3) || ((Len - 1) % 2 != 0) || ((Buffer[0] != 4) && (Buffer[0] != 6) && (Buffer[0] != 7)))
			{
				XSize = 0;
				YSize = 0;
				return;
			}
			int n = (Len - 1) / 2;
			if ((X != null) && (X.Length >= n) && (Y != null) && (Y.Length >= n))
			{
				System.Array.Copy(Buffer, 1, X, 0, n);
				System.Array.Copy(Buffer, 1 + n, Y, 0, n);
			}
			XSize = n;
			YSize = n;
		}
	}
}
