using SBPublicKeyCrypto;
using SBX509;

namespace SBX509Ex
{
	/// <summary>
	/// A certificate being made over a key that comes from elsewhere (a key storage's record):
	/// SetKeyMaterial hands the key in, PreserveKeyMaterial keeps it through Generate.
	/// </summary>
	public class TElX509CertificateEx : TElX509Certificate
	{
		protected internal int FPreferredHashAlgorithm = 32767;

		public TElX509CertificateEx() : base(null)
		{
		}

		public void SetKeyMaterial(TElPublicKeyMaterial Value)
		{
			FKeyMaterial = Value;
		}

		/// <summary>The hash the signature of the certificate is to use (32767: the algorithm's own).</summary>
		public int PreferredHashAlgorithm
		{
			get { return FPreferredHashAlgorithm; }
			set { FPreferredHashAlgorithm = value; }
		}
	}
}
