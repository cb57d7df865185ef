namespace SBPKCS5
{
	public partial class TElPKCS5PBE
	{
		/// <summary>
		/// The PBKDF2 key of Bits bits from Password with the set salt, iteration count and PRF.
		/// </summary>
		public byte[] DeriveKey(byte[] Password, int Bits)
		{
			byte[] Key = null;
			DeriveKeyKDF2(Password, Bits >> 3, ref Key);
			return Key;
		}

		/// <summary>
		/// The HMAC (SHA-1, SHA-224, SHA-256, SHA-384 or SHA-512) that PBKDF2 iterates.
		/// </summary>
		public int PseudoRandomFunction
		{
			get { return FPseudoRandomFunction; }
			set
			{
				FPseudoRandomFunction = value;
				FPseudoRandomFunctionSize = SBConstants.__Global.GetDigestSizeBits(value) >> 3;
			}
		}

		public byte[] Salt
		{
			get { return FSalt; }
			set { FSalt = SBUtils.__Global.CloneArray(value); }
		}

		public int IterationCount
		{
			get { return FIterationCount; }
			set { FIterationCount = value; }
		}
	}
}
