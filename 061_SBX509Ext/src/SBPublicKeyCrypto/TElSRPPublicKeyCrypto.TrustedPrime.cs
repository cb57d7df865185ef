namespace SBPublicKeyCrypto
{
	public partial class TElSRPPublicKeyCrypto
	{
		public new partial class MetaClass
		{
			/// <summary>
			/// Whether N may serve as an SRP group prime: at least 1024 bits and a safe prime
			/// (N and (N-1)/2 both prime, RFC 5054 3.1).
			/// </summary>
			public bool IsTrustedPrime(byte[] N)
			{
				if (N == null || N.Length < 128)
					return false;
				Org.BouncyCastle.Math.BigInteger p = new Org.BouncyCastle.Math.BigInteger(1, N);
				return p.IsProbablePrime(40) && p.ShiftRight(1).IsProbablePrime(40);
			}
		}
	}
}
