namespace SBRC4
{
	/// <summary>
	/// The RC4 stream cipher; encryption and decryption are the same key-stream XOR.
	/// </summary>
	public class __Global
	{
		public static void Initialize(ref TRC4Context Context, byte[] Key)
		{
			if ((Key == null) || (Key.Length == 0))
				throw new SBSymmetricCrypto.EElSymmetricCryptoError(SBSymmetricCrypto.__Global.SInvalidKeyFormat);
			Context.S = new byte[256];
			for (int i = 0; i < 256; i++)
				Context.S[i] = (byte)i;
			int J = 0;
			for (int i = 0; i < 256; i++)
			{
				J = (J + Context.S[i] + Key[i % Key.Length]) & 0xFF;
				byte T = Context.S[i];
				Context.S[i] = Context.S[J];
				Context.S[J] = T;
			}
			Context.I = 0;
			Context.J = 0;
		}

		/// <summary>
		/// XORs Size bytes of InBuf with the key stream into OutBuf; false when a buffer is short.
		/// </summary>
		public static bool Encrypt(ref TRC4Context Context, byte[] InBuf, ref byte[] OutBuf, uint Size)
		{
			if ((Size > 0) && ((InBuf == null) || (OutBuf == null) || (InBuf.Length < Size) || (OutBuf.Length < Size)))
				return false;
			byte[] S = Context.S;
			int I = Context.I, J = Context.J;
			for (int k = 0; k < Size; k++)
			{
				I = (I + 1) & 0xFF;
				J = (J + S[I]) & 0xFF;
				byte T = S[I];
				S[I] = S[J];
				S[J] = T;
				OutBuf[k] = (byte)(InBuf[k] ^ S[(S[I] + S[J]) & 0xFF]);
			}
			Context.I = (byte)I;
			Context.J = (byte)J;
			return true;
		}

		public static bool Decrypt(ref TRC4Context Context, byte[] InBuf, ref byte[] OutBuf, uint Size)
		{
			return Encrypt(ref Context, InBuf, ref OutBuf, Size);
		}
	}
}
